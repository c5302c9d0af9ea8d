/*
 * Answers spatial queries about a loaded adventure scene. It finds which objects lie under a touch
 * point, whether another object's sprite or hit collider covers them, which mini-scene an object
 * belongs to, and which complete item or hide object goes with a part. Mini-scenes are the objects
 * of type scene, collected once in the constructor. An object belongs to the first mini-scene
 * whose transform contains it, or to none, given as null. Blocking and hit tests compare only
 * objects in the same mini-scene. The query methods enable hit colliders only for the duration of
 * a test and disable them afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Core.Utilities;

namespace PearlsPeril.AdvScene
{
    public class AdvSceneHelper
    {
        public AssetBundleAdvScene scene { get; private set; }
        public List<AssetBundleAdvObject> miniScenes { get; private set; }

        public AdvSceneHelper(AssetBundleAdvScene scene)
        {
            this.scene = scene;
            // A snapshot taken at construction; objects added to the scene later are not included.
            miniScenes = scene.objects.Where(advObject => advObject.type == AdvObjectType.scene).ToList();
        }

        /// <summary>
        /// Casts a circle at the position and returns all adventure objects with hit collider from least blocked to most blocked
        /// </summary>
        public List<AssetBundleAdvObject> AdventureObjectsWithHitColliderAt(float x, float y, AssetBundleAdvObject miniScene, out float hitX, out float hitY)
        {
            var result = new List<AssetBundleAdvObject>();
            hitX = x;
            hitY = y;

            // The touch radius comes from a setting in DebugScenesView.
            float dragRadius = DebugScenesView.AdvItemDragHitRadius;

            // Keeps active objects that have a collider and belong to the given mini-scene; a null
            // miniScene matches objects outside every mini-scene.
            var objectsWithCollider = scene.objects.Where(a => a.gameObject.activeInHierarchy && a.hitCollider != null && MiniSceneForObject(a) == miniScene).ToArray();
            //Set all to active to calculate the correct hits
            foreach (var advObject in objectsWithCollider)
            {
                advObject.hitCollider.enabled = true;
            }

            // A zero direction makes the cast a pure overlap test around the point; hits are
            // sorted by ascending z of each collider's transform.
            var hits = Physics2D.CircleCastAll(new Vector2(x, y), dragRadius, Vector2.zero).OrderBy(hit => hit.collider.transform.position.z);

            foreach (var hit in hits)
            {
                // Hits on colliders outside the filtered set, such as those in other mini-scenes
                // or inactive objects, are skipped.
                var foundObject = objectsWithCollider.FirstOrDefault(a => a.hitCollider == hit.collider);
                if (foundObject != null)
                {
                    // hitX and hitY end at the point of the last matching hit, the one with the
                    // greatest z; with no match they stay at x and y.
                    hitX = hit.point.x;
                    hitY = hit.point.y;
                    result.Add(foundObject);
                }
            }

            foreach (var advObject in objectsWithCollider)
            {
                // All candidate colliders end disabled, whatever their state before the call.
                advObject.hitCollider.enabled = false;
            }
            return result;
        }

        public bool HasBlockerInFrontOf(AssetBundleAdvObject foundObject, float x, float y, AssetBundleAdvObject miniScene)
        {
            // Blocking is judged at the x and y of the found object's collider transform.
            var position = foundObject.hitCollider.transform.position;
            foreach (var blockingObj in scene.objects)
            {
                // Inactive objects, the object itself and objects in another mini-scene cannot
                // block.
                if (!blockingObj.gameObject.activeInHierarchy || blockingObj == foundObject || MiniSceneForObject(blockingObj) != miniScene)
                {
                    continue;
                }
                // The sprite test runs first; either test alone is enough to report a blocker.
                if (HasBlockerSpriteInFrontOf(position, blockingObj))
                {
                    return true;
                }
                if (HasBlockerHitColliderInFrontOf(position, blockingObj))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasBlockerSpriteInFrontOf(Vector3 objectPosition, AssetBundleAdvObject blockingObj)
        {
            // Other types block only through blockerSprites; blocker-type objects also block with
            // their item sprites.
            IEnumerable<SpriteRenderer> sprites = blockingObj.blockerSprites;
            if (blockingObj.type == AdvObjectType.blocker)
            {
                sprites = blockingObj.blockerSprites.Concat(blockingObj.itemSprites);
            }

            foreach (var sprite in sprites)
            {
                var bounds = sprite.bounds;
                // SqrDistance is 0 only when the point lies inside the bounds, and taking z from
                // the bounds centre makes only x and y count.
                var dist = bounds.SqrDistance(new Vector3(objectPosition.x, objectPosition.y, bounds.center.z));
                if (dist <= 0.0f)
                {
                    var position = sprite.transform.position;
                    // The first sprite that contains the point decides, and later sprites are not
                    // checked; for example, a sprite at z 2 over an object at z 5 blocks it.
                    return position.z <= objectPosition.z;
                }
            }

            return false;
        }

        public bool HasBlockerHitColliderInFrontOf(Vector3 objectPosition, AssetBundleAdvObject blockingObj)
        {
            // Only blocker-type objects that have a hit collider can block with a collider.
            if (blockingObj.type != AdvObjectType.blocker || blockingObj.hitCollider == null)
            {
                return false;
            }

            // A disabled collider reports empty bounds, so the collider is switched on for the
            // test and off again before returning.
            blockingObj.hitCollider.enabled = true;

            float dist;
            var bounds = blockingObj.hitCollider.bounds;
            dist = bounds.SqrDistance(new Vector3(objectPosition.x, objectPosition.y, blockingObj.hitCollider.bounds.center.z));
            
            // For example, with the object at z 5 and the blocker collider at z 2 covering the
            // point, the answer is true.
            var answer = dist <= 0.0f && blockingObj.hitCollider.transform.position.z <= objectPosition.z;
            blockingObj.hitCollider.enabled = false;
            return answer;
        }

        public bool IsTriggerableObjectAt(AssetBundleAdvObject advObject, float hitX, float hitY, AssetBundleAdvObject miniScene)
        {
            // Null, inactive, collider-less objects and objects in another mini-scene are never
            // triggerable.
            if (advObject == null || !advObject.gameObject.activeInHierarchy || advObject.hitCollider == null || MiniSceneForObject(advObject) != miniScene)
            {
                return false;
            }
            return !HasBlockerInFrontOf(advObject, hitX, hitY, miniScene);
        }

        public List<AssetBundleAdvObject> TriggerableObjectsAt(float x, float y, AssetBundleAdvObject miniScene)
        {
            float hitX;
            float hitY;

            // Where is lazy and runs during ToList, after the hit colliders have already been
            // disabled again.
            var triggerableObjects = AdventureObjectsWithHitColliderAt(x, y, miniScene, out hitX, out hitY).Where(a => IsTriggerableObjectAt(a, hitX, hitY, miniScene));

            return triggerableObjects.ToList();
        }

        public AssetBundleAdvObject GetObjectWithName(string itemName)
        {
            // Null or empty names return null without searching.
            if (string.IsNullOrEmpty(itemName))
            {
                return null;
            }
            else
            {
                // With duplicate item names, the first object in scene order wins.
                return scene.objects.FirstOrDefault(o => o.itemName == itemName);
            }
        }

        public AssetBundleAdvObject MiniSceneForObject(AssetBundleAdvObject advObject)
        {
            foreach (var miniScene in miniScenes)
            {
                // IsChildOf is also true for the transform itself, so a mini-scene object maps to
                // itself.
                if (advObject.transform.IsChildOf(miniScene.transform))
                {
                    return miniScene;
                }
            }
            return null;
        }

        public AssetBundleAdvSceneCompleteItem GetCompleteItemForPart(AssetBundleAdvObject part)
        {
            foreach (var completeItem in scene.completeItems)
            {
                if (completeItem.parts.Contains(part))
                {
                    return completeItem;
                }
            }

            // Every part passed in must belong to a complete item, or this exception is thrown.
            throw new UnityException("No complete item for part " + part.itemName);
        }

        public AssetBundleAdvObject GetHideItemForPart(AssetBundleAdvObject part)
        {
            // For example, part "key" looks for a hide-type object named "hide_key", compared with
            // EqualsIgnoreCase; Find returns null when there is none.
            string hidename = $"hide_{part.itemName}";

            return scene.objects.Find(advObj => advObj.type==AdvObjectType.hide && advObj.itemName.EqualsIgnoreCase(hidename));
        }
    }
}
