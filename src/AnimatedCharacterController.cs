/*
 * Shows an animated character sprite sized and placed over a UI reference rectangle. The named
 * character's content is loaded as an additive scene, downloading its asset bundle first unless
 * that scene is already open. The scene's first root object is kept inactive as a template and
 * cloned under this object. The clone is scaled so its sprite bounds match the reference height,
 * then moved onto the reference. A single load coroutine is shared by overlapping calls, and
 * DestroyCharacterInstance tears down the clone, any pending download and any running load.
 */
using UnityEngine;
using System.Collections;
using Alsanor.UnityFramework;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using PearlsPeril.Shared;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Alsanor.Lambda.Control.Concurrent;
using System.Linq;

public class AnimatedCharacterController : ContextBehaviour {
    const string DEFAULT_CHARACTER = "pearl";
    public RectTransform reference;
    public Character CharacterEnum;
    public Mood MoodEnum;
    public bool AutoLoadCharacter = false;

    /// <summary>
    /// Name of the character that is loaded or loading; set at the start of the load and cleared on
    /// destroy, so a call for the same name is not treated as a switch.
    /// </summary>
    string characterName;
    PrologueCharacter character;
    /// <summary>
    /// Non-null only while LoadAndShowCharacter is running; LoadAndShowCharacter clears it on
    /// success.
    /// </summary>
    Coroutine loadCharacterRoutine;
    /// <summary>
    /// Held only between the start of the download and the scene load, so DestroyCharacterInstance
    /// can release it mid-load.
    /// </summary>
    LoadRequest loadRequest;

    #region monobehaviour
    void Start() {
        // Removing the reference's Image stops its graphic from drawing; the RectTransform is
        // still used for corners and position.
        var backgroundImage = reference.GetComponent<UnityEngine.UI.Image>();
        if (backgroundImage) {
            Destroy(backgroundImage);
        }

        if (AutoLoadCharacter) {
            // Enum member names are used as the character and mood strings, so they must match
            // scene, bundle and mood names exactly.
            LoadCharacter(CharacterEnum.ToString(), MoodEnum.ToString());
        }
    }

    /// <summary>
    /// The clone is a child of this object, but its active state is toggled explicitly to mirror
    /// this component.
    /// </summary>
    void OnDisable() {
        if (character) {
            character.gameObject.SetActive(false);
        }
    }

    void OnEnable() {
        if (character) {
            character.gameObject.SetActive(true);
            // Re-placed and re-scaled on each enable because the reference may have moved or
            // resized while disabled.
            character.transform.position = reference.position;
            SetHeight();
        }
    }

    void OnDestroy() {
        DestroyCharacterInstance();
    }
    #endregion

    /// <summary>
    /// Returns the load coroutine when a load is needed, otherwise null after switching mood. A
    /// call made while a load is still running gets the same coroutine back, and its mood argument
    /// is not used.
    /// </summary>
    public Coroutine LoadCharacter(string characterName, string mood = "normal") {
        if (characterName == null) characterName = DEFAULT_CHARACTER;

        // A different name discards the current clone and any load in progress, so the branch
        // below starts a fresh load.
        if (this.characterName != characterName) {
            DestroyCharacterInstance();
        }

        if (character == null) {
            return loadCharacterRoutine ?? (loadCharacterRoutine = WooroutineRunner.StartCoroutine(LoadAndShowCharacter(characterName, mood)));
        } else {
            ShowCharacterWithMood(mood);
        }
        return null;
    }

    public void DestroyCharacterInstance() {
        if (character) {
            Destroy(character.gameObject);
            character = null;
        }

        if (loadRequest != null) {
            loadRequest.Unload();
            loadRequest = null;
        }

        if (loadCharacterRoutine != null) {
            WooroutineRunner.StopCoroutine(loadCharacterRoutine);
            loadCharacterRoutine = null;
        }

        characterName = null;
    }

    /// <summary>
    /// Runs as a coroutine; the name is stored first so overlapping LoadCharacter calls for it see
    /// a load in progress.
    /// </summary>
    IEnumerator LoadAndShowCharacter(string characterNameToLoad, string mood) {
        this.characterName = characterNameToLoad;
        GameObject characterTemplate;
        // Another controller may already have this character's scene open, so its template is
        // reused without downloading.
        if (IsCharacterLoaded(characterNameToLoad)) {
            characterTemplate = SceneManager.GetSceneByName(characterNameToLoad).GetRootGameObjects()[0];
        } else {
            // Bundle path is built from name and device resolution, e.g. "characters/pearl."
            // followed by the resolution value.
            loadRequest = Context.Get<DownloadService>().LoadAssets(string.Format("characters/{0}.{1}", characterNameToLoad, PPAdapters.Device.Resolution).Yield(), true);
            yield return loadRequest;
            if (loadRequest.IsFailed) {
                // On failure the first error is dispatched and the coroutine never ends, so
                // loadCharacterRoutine stays set and later calls wait on it.
                yield return loadRequest.Failures.First().wooroutine.DispatchExceptionAndYieldForever(Async.DispatchException);
            }
            //load it additive as to replicate a scene
            yield return SceneManager.LoadSceneAsync(characterNameToLoad, LoadSceneMode.Additive);
            // Once the scene is loaded the bundle request is released and cleared.
            loadRequest.Unload();
            loadRequest = null;
            characterTemplate = SceneManager.GetSceneByName(characterNameToLoad).GetRootGameObjects()[0];
            characterTemplate.ReplaceShadersFromAssetBundles();
            // The template stays inactive so only the clones are ever visible.
            characterTemplate.SetActive(false);
        }

        InitCharacter(characterNameToLoad, mood, characterTemplate);
        loadCharacterRoutine = null;
    }

    bool IsCharacterLoaded(string characterNameToLoad) {
        var characterScene = SceneManager.GetSceneByName(characterNameToLoad);
        var sceneRootCount = characterScene.rootCount;
        // A loaded scene with no root objects is unloaded and reported as absent, so the caller
        // downloads and reloads it.
        if (characterScene.isLoaded) {
            if (sceneRootCount > 0) {
                return true;
            } else {
                //this should never happen... but does in a very few rare cases
                WooGame.SceneManager.Unload(characterNameToLoad);
                return false;
            }
        }
        return false;
    }

    void InitCharacter(string characterNameToInit, string mood, GameObject characterTemplate) {
        var characterObject = Instantiate(characterTemplate);
        // Passing false keeps local values, so the clone sits relative to this object rather than
        // keeping world placement.
        characterObject.transform.SetParent(transform, false);
        character = characterObject.AddComponent<PrologueCharacter>();
        character.name = characterNameToInit + '|' + transform.GetScenePath();

        //sprite characters reside in a previously prepared (in cg studios layer called sprite_on_ui)
        character.gameObject.SetLayerRecursively(LayerMask.NameToLayer("sprite_on_ui"));

        character.Init(0);
        ShowCharacterWithMood(mood);

        // ShowCharacterWithMood activates the clone; this line hides it again if this controller
        // is currently inactive.
        character.gameObject.SetActive(gameObject.activeInHierarchy);
    }

    void ShowCharacterWithMood(string mood) {
        character.ActivateMood(mood);
        UpdateCharacterPositionAndScale();
        character.gameObject.SetActive(true);
    }

    public void UpdateCharacterPositionAndScale() {
        // The bounds used by SetHeight always include the world origin, so the character is
        // measured while sitting there.
        character.transform.position = Vector3.zero;
        //this needs to always be done so it can be adapted to the new ui elements sizes (the DIALOG once)
        SetHeight();
        character.transform.position = reference.position;
    }

    void SetHeight() {
        // Scale is reset first so the bounds are measured at unscaled size.
        character.transform.localScale = Vector3.one;

        Vector3[] corners = new Vector3[4];
        reference.GetWorldCorners(corners);

        Bounds characterBounds = CalculateCharacterBounds();

        // Corner 0 is bottom-left and 2 is top-right; e.g. a reference 4 units tall and sprites 2
        // units tall give scale 2.
        var referenceHeight = (corners[2] - corners[0]).y;

        // With no sprite renderers the size is zero and the scale stays at one.
        if (characterBounds.size.y > 0) {
            var scaleFactor = referenceHeight / characterBounds.size.y;
            character.transform.localScale = Vector3.one * scaleFactor;
        }
    }

    Bounds CalculateCharacterBounds() {
        // A default Bounds is a zero-size box at the origin, so the result always contains it:
        // sprites spanning y 1 to 3 give height 3.
        var bounds = new Bounds();
        foreach (var bound in character.GetComponentsInChildren<SpriteRenderer>()) {
            bounds.Encapsulate(bound.bounds);
        }
        return bounds;
    }

    #region Character enum
    public enum Character {
        pearl,
        agent,
        agnes,
        akira,
        banker,
        cat,
        cyrus,
        edwin,
        francis,
        geraldine,
        germain,
        ignatius,
        informant,
        iris,
        klaus,
        leon,
        leya,
        lizzie,
        margaret,
        marina,
        martin,
        mastermind,
        mathias,
        meeker,
        ryujin,
        samuel,
        sanat,
        silas,
        tara,
        thomas,
        vincent,
        vogel
    }

    public enum Mood {
        normal,
        happy,
        sad,
        thinking,
        angry,
        cocky,
        annoyed,
        shocked,
        amused
    }
    #endregion
}
