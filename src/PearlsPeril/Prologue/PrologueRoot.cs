/*
 * Runs a dialogue prologue. It waits for the PrologueUIRoot scene, then downloads the prologue
 * bundle, which holds a JSON map and a background sprite, plus one bundle for each named
 * character. It loads each character's scene additively, places the characters in four
 * screen-width slots and steps through dialogue parts when asked. PrologueUIRoot calls back into
 * DisplayNextDialoguePart and ClosePrologue, and this class sends speech bubbles to it through
 * DisplaySpeechText. The map's chars array is the shared reference: a character's index in it
 * decides its slot, side and flip, and its names are the keys of prologueCharacters.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;
using Alsanor.Signals;
using PearlsPeril.Shared;

namespace PearlsPeril.Prologue
{
    public class PrologueRoot : ABaseSceneRoot
    {
        /// <summary>
        /// Converts character positions between world and screen space when they are snapped to
        /// their slots.
        /// </summary>
        public Camera characterCamera;
        public string sceneIdToLoad;
        /// <summary>
        /// When this is left null, LoadLocalization downloads and fills it; when it is already set,
        /// the download is skipped.
        /// </summary>
        public LocalizedDictionary localizationDict;

        [Inject]
        public PPDownloadService ppDownloadService;

        protected PrologueMap prologueMap;
        protected Sprite backgroundSprite;
        private PrologueUIRoot uiRoot;
        /// <summary>
        /// Starts at -1 because DisplayNextDialoguePart increments before reading, so its first
        /// call shows part 0.
        /// </summary>
        private int currentPartIndex = -1;
        private List<string> loadedCharactersScenes;
        /// <summary>
        /// Keyed by the exact name in prologueMap.chars with the default case-sensitive comparer,
        /// so dialogue lines must spell names the same way.
        /// </summary>
        private readonly Dictionary<string, PrologueCharacter> prologueCharacters = new Dictionary<string, PrologueCharacter>();
        /// <summary>
        /// Holds four horizontal pixel positions, one for each slot index.
        /// </summary>
        private float[] characterPositions;

        public event Action PrologueStarted = () => { };
        public event Action PrologueFinished = () => { };

        [Inject]
        public Localization.ILocalizationService localization;

        #region View logic

        /// <summary>
        /// The UI scene must be initialized first, because LoadPrologueRoutine fetches
        /// PrologueUIRoot from the scene manager immediately.
        /// </summary>
        [UsedImplicitly] private IEnumerator Start()
        {
            yield return sceneManager.LoadSceneAndAwaitInitialization<PrologueUIRoot>();
            StartCoroutine(LoadPrologueRoutine());
        }

        private IEnumerator LoadPrologueRoutine()
        {
            uiRoot = sceneManager.Get<PrologueUIRoot>();
            yield return LoadPrologueData();

            // Empty slots are skipped, and each remaining name becomes a path of the form
            // characters/<name>.<resolution>. The query is lazy and is enumerated again by the
            // loop below.
            var characters = prologueMap.chars.Where(c => !c.IsNullOrEmpty()).Select(GetCharacterBundlePath);
            var characterLoadRequest = ppDownloadService.LoadAssets(characters, true, false, AssetVersionMode.UseServerVersionPrimarily);
            yield return characterLoadRequest;
            // On failure, only the first failure is passed on, through
            // DispatchExceptionAndYieldForever.
            if (characterLoadRequest.IsFailed)
            {
                var failedLoad = characterLoadRequest.Failures.First();
                yield return failedLoad.wooroutine.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
            }

            loadedCharactersScenes = new List<string>();
            foreach (var character in characters)
            {
                // Stripping the directory and extension turns characters/<name>.<resolution> into
                // <name>, so each bundle's scene must be named after its character.
                var characterName = Path.GetFileNameWithoutExtension(character);
                yield return SceneManager.LoadSceneAsync(characterName, LoadSceneMode.Additive);
                loadedCharactersScenes.Add(characterName);
            }
            // The request is unloaded only after every character scene has finished loading.
            characterLoadRequest.Unload(false);

            // Must run before SetupPrologueStage, which reads characterPositions.
            CreateCharacterPosition();

            yield return LoadLocalization();

            uiRoot.Init(this, backgroundSprite, localizationDict);
            
            SetupPrologueStage();

            DisplayNextDialoguePart();

            // Registers a low framerate modifier under this instance's id; ClosePrologue removes
            // it with the same id.
            Alsanor.Common.Framerate.ActivateModifier(Alsanor.Common.Framerate.Setting.Low, GetInstanceID());

            PrologueStarted();
        }

        /// <summary>
        /// Subclasses may override this, but whatever runs must set prologueMap and
        /// backgroundSprite, because the rest of the routine reads them.
        /// </summary>
        protected virtual IEnumerator LoadPrologueData()
        {
            var prologueFile = GetPrologueBundlePath(sceneIdToLoad);
            var prologueLoadRequest = ppDownloadService.LoadAssets(prologueFile.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
            yield return prologueLoadRequest;
            if (prologueLoadRequest.IsFailed)
            {
                var failedLoad = prologueLoadRequest.Failures.First();
                yield return failedLoad.wooroutine.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
            }

            // The bundle must contain a TextAsset named map.json and a Sprite named
            // background.jpg.
            var bundle = prologueLoadRequest.GetAssetBundle(prologueFile);
            var mapJsonRequest = bundle.LoadAssetAsync<TextAsset>("map.json");
            yield return mapJsonRequest;
            var mapJson = (mapJsonRequest.asset as TextAsset).text;
            prologueMap = PPAdapters.Json.ToObject<PrologueMap>(mapJson);

            var backgroundSpriteRequest = bundle.LoadAssetAsync<Sprite>("background.jpg");
            yield return backgroundSpriteRequest;
            backgroundSprite = backgroundSpriteRequest.asset as Sprite;
            prologueLoadRequest.Unload(false);
        }

        protected virtual IEnumerator LoadLocalization()
        {
            if (localizationDict == null)
            {
                string localizationFile = GameSceneLoader.SceneLocalization(sceneIdToLoad);
                var locaLoadRequest = ppDownloadService.LoadAssets(localizationFile.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
                yield return locaLoadRequest;
                if (locaLoadRequest.IsFailed)
                {
                    var failedLoad = locaLoadRequest.Failures.First();
                    yield return failedLoad.wooroutine.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
                }

                var assetBundle = locaLoadRequest.GetAssetBundle(localizationFile);
                // The current language's two-letter ISO code selects the language, and only the
                // prologue section of the scene localization is kept.
                var isoCode = localization.Language.ToTwoLetterIsoCode();
                localizationDict = GameSceneLocalization.CreateWithAssetBundle(assetBundle, sceneIdToLoad, isoCode).prologue;
            }
        }

        public static string GetPrologueBundlePath(string sceneIdToLoad) => $"chapters/{SceneService.GetChapterString(sceneIdToLoad)}/prologue/{sceneIdToLoad}_prologue.{PPAdapters.Device.Resolution}";

        public static string GetCharacterBundlePath(string characterName) => $"characters/{characterName}.{PPAdapters.Device.Resolution}";

        private void SetupPrologueStage()
        {
            for (var i = 0; i < prologueMap.chars.Length; i++)
            {
                var characterName = prologueMap.chars[i];
                if (!characterName.IsNullOrEmpty())
                {
                    // Takes the first root object of the scene named after the character as the
                    // character itself.
                    var chartacter = SceneManager.GetSceneByName(characterName).GetRootGameObjects()[0];
                    chartacter.ReplaceShadersFromAssetBundles();
                    chartacter.transform.position = GetCharacterPosition(i, chartacter.transform.position);
                    FlippCharacter(i, chartacter.transform);
                    var prologueCharacter = chartacter.AddComponent<PrologueCharacter>();
                    prologueCharacters[characterName] = prologueCharacter;
                    // The index is looked up again by name. If a name appears in two slots, both
                    // get the first slot's index, and the dictionary keeps only the later
                    // character.
                    prologueCharacter.Init(GetCharacterIndex(characterName));
                }
            }
        }

        /// <summary>
        /// Slots are fixed percentages of screen width: on a 1000-pixel-wide screen they are 154.8,
        /// 309.7, 701.3 and 856.1 pixels, two on each half.
        /// </summary>
        private void CreateCharacterPosition()
        {
            var screenWidth = Screen.width;
            characterPositions = new float[]
            {
                screenWidth / 100f * 15.48f,
                screenWidth / 100f * 30.97f,
                screenWidth / 100f * 70.13f,
                screenWidth / 100f * 85.61f
            };
        }

        /// <summary>
        /// Projects to screen space, swaps in the slot's x while keeping screen y and depth, then
        /// projects back, so only the horizontal placement changes. characterIndex must be 0 to 3.
        /// </summary>
        private Vector3 GetCharacterPosition(int characterIndex, Vector3 currentPosition)
        {
            var screenPosition = characterCamera.WorldToScreenPoint(currentPosition);
            var newPositionRight = new Vector3(characterPositions[characterIndex], screenPosition.y, screenPosition.z);
            var worldPosition = characterCamera.ScreenToWorldPoint(newPositionRight);
            return worldPosition;
        }

        private void FlippCharacter(int characterIndex, Transform characterTransform)
        {
            // Slots 2 and 3 are mirrored by replacing the whole local scale, which also resets any
            // other scaling.
            if (!IsLeftCharacter(characterIndex)) characterTransform.localScale = new Vector3(-1, 1, 1);
        }

        /// <summary>
        /// Returns false once every part has been shown. The index keeps rising on later calls, so
        /// the result stays false. Lines are applied in order, then focus goes to the character of
        /// the part's first "speech" line.
        /// </summary>
        public bool DisplayNextDialoguePart()
        {
            currentPartIndex++;
            if (currentPartIndex >= prologueMap.parts.Count)
                return false;
            
            var dialoguePartLines = prologueMap.parts[currentPartIndex];
            foreach (var characterLine in dialoguePartLines)
                ApplyAction(characterLine);

            var lineWithSpeechAction = dialoguePartLines.FirstOrDefault(p => p.action.Equals("speech")).character;
            var speakingCharacterIndex = GetCharacterIndex(lineWithSpeechAction);

            foreach (var characterName in prologueMap.chars)
                if (!characterName.IsNullOrEmpty()) prologueCharacters[characterName].SetFocus(speakingCharacterIndex);

            return true;
        }


        /// <summary>
        /// silent and appear only set the mood animation, speech also shows a bubble, disappear
        /// hides the character, and any other action only logs a warning.
        /// </summary>
        private void ApplyAction(PrologueCharacterLine line)
        {
            switch (line.action)
            {
                case "silent":
                case "appear":
                    prologueCharacters[line.character].ActivateMood(line.animation);
                    break;
                case "speech":
                    prologueCharacters[line.character].ActivateMood(line.animation);
                    DisplaySpeechText(line.character, line.speech,
                        prologueCharacters[line.character].GetMoodTransform(line.animation));
                    break;
                case "disappear":
                    prologueCharacters[line.character].Disappear();
                    break;
                default:
                    Debug.LogWarningFormat("Action not mapped: [{0}] in Scene: {1}", line.action, sceneIdToLoad);
                    break;
            }
        }

        private void DisplaySpeechText(string characterName, string speech, Transform moodTransform)
        {
            var characterIndex = GetCharacterIndex(characterName);
            // Snaps the mood transform's position to the speaker's slot x; for example, slot 2 on
            // a 1000-pixel screen gives x = 701.3 pixels.
            Vector3 characterCurrentPosition = GetCharacterPosition(characterIndex, moodTransform.position);
            uiRoot.DisplaySpeechText(characterName, speech, characterCurrentPosition, IsLeftCharacter(characterIndex));
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first match and throws when the name is
        /// absent.
        /// </summary>
        private int GetCharacterIndex(string characterName)
        {
            for (var i = 0; i < prologueMap.chars.Length; i++)
                if (prologueMap.chars[i].EqualsIgnoreCase(characterName))
                    return i;

            throw new Exception("Character index not found: " + characterName);
        }

        /// <summary>
        /// Slots 0 and 1 form the left side; the UI uses this to choose the left or right bubble.
        /// </summary>
        public static bool IsLeftCharacter(int characterIndex) => characterIndex == 0 || characterIndex == 1;

        /// <summary>
        /// Removes the framerate modifier, raises PrologueFinished and unloads the character
        /// scenes, then closes the UI view and this view.
        /// </summary>
        public void ClosePrologue()
        {
            Alsanor.Common.Framerate.DeactivateModifier(GetInstanceID());
            PrologueFinished();
            foreach (var loadedSceneName in loadedCharactersScenes)
                sceneManager.Unload(loadedSceneName);
            
            this.CloseView<PrologueUIRoot>();
            this.CloseView<PrologueRoot>();
        }

        #endregion
    }

    /// <summary>
    /// Parsed from map.json. chars lists names by slot, with empty entries for unused slots, and
    /// parts holds the dialogue parts in order, each a list of lines.
    /// </summary>
    public class PrologueMap
    {
        public string[] chars;
        public List<List<PrologueCharacterLine>> parts;
    }

    public class PrologueCharacterLine
    {
        public string character;
        public string animation;
        public string action;
        /// <summary>
        /// A localization key that the UI looks up in its LocalizedDictionary.
        /// </summary>
        public string speech;
    }
}
