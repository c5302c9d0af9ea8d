/*
 * Ensures an object named NPBinding exists when this component awakes. If none is found, it
 * creates one from the prefab and adds a NotificationController.
 */
using UnityEngine;

namespace PearlsPeril.Shared
{
    public class NPBindingCreator : MonoBehaviour
    {
        [SerializeField]
        GameObject npBindingPrefab;

        public NPBindingCreator()
        {
        }
        void Awake()
        {
            CreateNPBindingObject();
        }

        void CreateNPBindingObject()
        {
            var native = GameObject.Find("NPBinding");

            if (!native)
            {
                native = Instantiate(npBindingPrefab);
                native.AddComponent<NotificationController>();
                // Naming it lets later Find calls detect it and skip creating another.
                native.name = "NPBinding";
            }
        }

    }
}
