/*
 * Shows a character on a UI rect, sized to the rect's height and placed at its position.
 * LoadCharacter either switches the mood on the instance it already holds or drops any pending
 * load and old instance. In the second case it starts a coroutine on the injected runner. That
 * coroutine fetches the character's asset bundle, loads its scene additively, clones the scene's
 * first root object, adds a PrologueCharacter, activates the mood, parents the clone here and
 * scales it. The fields loadedCharacterName, loadedMood, loadCancelled, loadCharacterRoutine and
 * loadRequest carry state between load calls, the coroutine and OnDisable/OnDestroy.
 */
namespace PearlsPeril.Shared
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Prologue;
	using Alsanor.Coroutines;
	using Alsanor.Downloads;
	using Alsanor.MinMVC;
	using Alsanor.Services.ErrorAnalytics;
	using Alsanor.UnityFramework;
	using Environment;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using SceneManager = UnityEngine.SceneManagement.SceneManager;

	public class AnimatedCharacter : ContextBehaviour
	{
		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public PPDownloadService downloadService;

		[Inject]
		public ISceneManager sceneManager;

		const string DEFAULT_CHARACTER_NAME = "pearl";
		const string DEFAULT_CHARACTER_MOOD = "normal";
		
		/// <summary>
		/// The rect gives the wanted height and world position; Start destroys any Image on it,
		/// leaving it only as a measure.
		/// </summary>
		[SerializeField] RectTransform reference;
		public RectTransform Reference { get { return reference; } }
		
		[SerializeField] Name characterName;
		[SerializeField] Mood characterMood;
		[SerializeField] bool loadCharacterOnStart;

		/// <summary>
		/// This is set only when the coroutine completes. A repeat call for the same name while
		/// loading therefore sees a different name and restarts the load.
		/// </summary>
		string loadedCharacterName;
		string loadedMood;
		bool loadCancelled;

		protected PrologueCharacter character;
		Coroutine loadCharacterRoutine;
		LoadRequest loadRequest;

		protected virtual void Awake()
		{
			// LoadCharacter injects again if wooroutineRunner is still null, which covers calls
			// made before Awake.
			Context.Inject(this);
		}

		void Start()
		{
			var originalImage = reference.GetComponent<UnityEngine.UI.Image>();
			if (originalImage)
			{
				Destroy(originalImage);
			}

			if (loadCharacterOnStart)
			{
				LoadCharacter(characterName, characterMood);
			}
		}

		void OnDisable()
		{
			// The coroutine runs on the injected runner, not on this component, so it is stopped
			// here explicitly.
			CancelLoadCharacter();
		}

		void OnDestroy()
		{
			DestroyCharacterInstance();
		}

		/// <summary>
		/// Enum members are turned into strings with ToString, so each name must match a bundle and
		/// scene name exactly.
		/// </summary>
		public Coroutine LoadCharacter(Name characterToLoad = Name.pearl, Mood moodToLoad = Mood.normal)
		{
			return LoadCharacter(characterToLoad.ToString(), moodToLoad.ToString());
		}

		public Coroutine LoadCharacter(string characterNameToLoad = DEFAULT_CHARACTER_NAME, string moodNameLoad = DEFAULT_CHARACTER_MOOD)
		{
			if (wooroutineRunner == null)
			{
				Context.Inject(this);
			}

			// A null or empty name or mood falls back to the defaults, and a warning is logged
			// instead of throwing.
			if (characterNameToLoad.IsNullOrEmpty())
			{
				characterNameToLoad = DEFAULT_CHARACTER_NAME;
				ErrorAnalytics.Log.Warning(new InvalidCharacterNameException());
			}

			if (moodNameLoad.IsNullOrEmpty())
			{
				moodNameLoad = DEFAULT_CHARACTER_MOOD;
				ErrorAnalytics.Log.Warning(new InvalidCharacterMoodException());
			}

			// A different name discards the pending load and the instance; the same name keeps the
			// instance so only the mood may change.
			if (loadedCharacterName != characterNameToLoad)
			{
				CancelLoadCharacter();
				DestroyCharacterInstance();
			}

			loadCancelled = false;
			if (character == null)
			{
				// Returns a running routine if one is stored, otherwise starts one; callers can
				// yield on the returned Coroutine.
				return loadCharacterRoutine ?? (loadCharacterRoutine = wooroutineRunner.StartCoroutine(LoadAndShowCharacter(characterNameToLoad, moodNameLoad)));
			}

			if (loadedMood != moodNameLoad)
			{
				ShowCharacterWithMood(moodNameLoad);
			}

			// Null means no loading was needed, because the instance already existed and at most
			// its mood changed.
			return null;
		}

		void CancelLoadCharacter()
		{
			loadCancelled = true;
			if (loadCharacterRoutine != null)
			{
				wooroutineRunner.StopCoroutine(loadCharacterRoutine);
				loadCharacterRoutine = null;
			}

			if (loadRequest != null)
			{
				loadRequest.Unload(false);
				loadRequest = null;
			}
		}

		void DestroyCharacterInstance()
		{
			// Unity's bool conversion is also false for an already destroyed object, so a
			// destroyed instance is skipped.
			if (character)
			{
				Destroy(character.gameObject);
				character = null;
			}

			// Clearing the name makes the next LoadCharacter treat any name as new.
			loadedCharacterName = null;
		}

		IEnumerator LoadAndShowCharacter(string characterNameToLoad, string mood)
		{
			// The coroutine runs on another object, so this component may already be destroyed
			// when it starts.
			if (!this)
			{
				yield break;
			}

			GameObject characterTemplate;
			// A scene already loaded under this name is reused, and its first root object serves
			// as the template without a download.
			if (IsCharacterLoaded(characterNameToLoad))
			{
				var scene = SceneManager.GetSceneByName(characterNameToLoad);
				characterTemplate = scene.GetRootGameObjects()[0];
			}
			else
			{
				// For example, the name "pearl" gives "characters/pearl." followed by the device
				// resolution string.
				string bundleName = $"characters/{characterNameToLoad}.{PPAdapters.Device.Resolution}";
				loadRequest = downloadService.LoadAssets(bundleName.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
				yield return loadRequest;

				// After a cancel or failure the coroutine stops without creating an instance; the
				// failure is logged as a warning.
				if (loadCancelled || loadRequest.IsFailed)
				{
					ErrorAnalytics.Log.Warning(new AnimatedCharacterLoadException(characterNameToLoad));
					yield break;
				}

				yield return SceneManager.LoadSceneAsync(characterNameToLoad, LoadSceneMode.Additive);

				// When cancelled, CancelLoadCharacter has already unloaded the request and set it
				// to null, so this runs only otherwise.
				if (!loadCancelled)
				{
					loadRequest.Unload(false);
					loadRequest = null;
				}

				// The template stays inactive in the additive scene. IsCharacterLoaded finds it on
				// later loads, and clones start inactive until ShowCharacterWithMood.
				characterTemplate = SceneManager.GetSceneByName(characterNameToLoad).GetRootGameObjects()[0];
				characterTemplate.ReplaceShadersFromAssetBundles();
				characterTemplate.SetActive(false);
			}

			InitCharacter(characterNameToLoad, mood, characterTemplate);

			loadCharacterRoutine = null;
			loadedCharacterName = characterNameToLoad;
		}

		bool IsCharacterLoaded(string characterName)
		{
			// A scene that is loaded but has no root objects is unloaded and reported as missing,
			// so the bundle path runs again.
			var scene = SceneManager.GetSceneByName(characterName);
			if (scene.isLoaded)
			{
				if (scene.rootCount > 0)
				{
					return true;
				}
				sceneManager.Unload(characterName);
			}
			return false;
		}

		void InitCharacter(string characterNameToInit, string mood, GameObject characterTemplate)
		{
			var charObj = (GameObject)Instantiate(characterTemplate);
			character = charObj.AddComponent<PrologueCharacter>();
			// The name joins the character and this object's scene path with "|".
			character.name = characterNameToInit + "|" + transform.GetScenePath();
			character.gameObject.SetLayerRecursively(LayerMask.NameToLayer("sprite_on_ui"));

			character.Init(0);

			ShowCharacterWithMood(mood);

			// Parenting happens before scaling, so SetHeight measures and places the character
			// within its final hierarchy.
			charObj.transform.SetParent(transform, false);
			UpdateCharacterPositionAndScale();
		}

		void ShowCharacterWithMood(string mood)
		{
			character.gameObject.SetActive(true);
			character.ActivateMood(mood);
			loadedMood = mood;
		}

		public void UpdateCharacterPositionAndScale()
		{
			SetHeight();
			character.transform.position = reference.position;
		}

		/// <summary>
		/// Scale is reset to one first, so the bounds are measured unscaled. The factor is the
		/// wanted height divided by the measured height: a rect 4 units tall and sprites 2 tall
		/// give scale 2. With zero sprite height the scale stays 1.
		/// </summary>
		void SetHeight()
		{
			character.transform.localScale = Vector3.one;
			Vector3[] corners = new Vector3[4];
			reference.GetWorldCorners(corners);
			var charBounds = CalculateCharacterBounds();
			// GetWorldCorners fills bottom-left at index 0 and top-right at index 2, so the y
			// difference is the rect's world height.
			float wantedHeight = (corners[2] - corners[0]).y;
			if (charBounds.size.y > 0)
			{
				var scaleFactor = wantedHeight/charBounds.size.y;
				character.transform.localScale = Vector3.one * scaleFactor;
			}
		}

		//This calculates the bounds of the characters Sprites of the active mood
		Bounds CalculateCharacterBounds()
		{
			// Only the sprites of the active mood are measured, in world space.
			var charChild = character.ActiveMoodGameObject;
			var characterSprites = charChild.GetComponentsInChildren<SpriteRenderer>();
			// Starts from the first sprite's bounds, or zero size at the origin when there are none.
			Bounds bounds = characterSprites.Length > 0 ? characterSprites[0].bounds : new Bounds();
			foreach (var sprite in characterSprites)
			{
				// Encapsulating the first sprite again leaves its bounds unchanged.
				bounds.Encapsulate(sprite.bounds);
			}
			return bounds;
		}

		#region Enums
		/// <summary>
		/// Mood names are passed as strings to ActivateMood.
		/// </summary>
		public enum Mood
		{
			normal,
			happy,
			sad,
			thinking,
			angry,
			cocky,
			annoyed,
			shocked,
			amused,
			concerned
		}

		public enum Name
		{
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
			vogel,
		}

		public enum ScreenPosition
		{
			left,
			right
		}
		#endregion

		#region Exception Classes
		/// <summary>
		/// These exceptions are only logged as warnings through ErrorAnalytics; none is thrown.
		/// </summary>
		class InvalidCharacterNameException: Exception
		{
			public InvalidCharacterNameException() : base("Character name is null or empty") {}
		}

		class InvalidCharacterMoodException: Exception
		{
			public InvalidCharacterMoodException() : base("Character mood is null or empty") {}
		}

		class AnimatedCharacterLoadException: Exception
		{
			public AnimatedCharacterLoadException(string characterName) : base("Character failed to load: \"" + (characterName ?? "(null)") + "\"") {}
		}
		#endregion
	}
}
