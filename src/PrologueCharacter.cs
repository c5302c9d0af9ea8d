/*
 * Manages one prologue character whose child objects are its moods, each keyed by child name. Init
 * records the character's index and sorting layer. ActivateMood swaps the visible mood and starts
 * its animation at a random point, and SetFocus tints and re-layers the active mood relative to
 * the focused character. Unknown mood names fall back to normal, and destruction is announced
 * through onDestroyedSignal.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Prologue;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Signals;
using PPAdapters = PearlsPeril.Shared.PPAdapters;

public class PrologueCharacter : MonoBehaviour {
	private const string PEARL_NAME = "pearl";
	
	private const string DEFAULT_MOOD = "normal";
	private const string ANGRY_MOOD = "angry";
	
	private const string ANNOYED_MOOD = "annoyed";  //annoyed mood is only exists for pearl
	
	private const string BACKGROUND_LAYER = "character_background";
	private const string FOREGROUND_LAYER = "character_foreground";
	
	private int charIndex;
	private string lastSortingLayer;

	private GameObject activeMood;
	private readonly Dictionary<string, GameObject> moods = new Dictionary<string, GameObject>();

	public readonly Signal<PrologueCharacter> onDestroyedSignal = new Signal<PrologueCharacter>();

	public GameObject ActiveMoodGameObject { get { return activeMood; } }

	public void Init(int charIndex) {
		this.charIndex = charIndex;
		for(var i = 0; i < transform.childCount; i++) {
			var moodRoot = transform.GetChild(i).gameObject;
			moods[moodRoot.name] = moodRoot;

			SetInitialSortingLayer(moodRoot.gameObject);
		}
	}
	
	private void SetInitialSortingLayer(GameObject moodRoot) {
		//per design: background characters: 0,3,4;   foreground characters: 1,2
		moodRoot.SetActive(true);

		var sortingLayer = BACKGROUND_LAYER;
		if(charIndex == 1 || charIndex == 2) {
			sortingLayer = FOREGROUND_LAYER;
		}
		lastSortingLayer = sortingLayer;
		// This works because the root was activated above: GetComponentsInChildren skips inactive
		// objects by default, and the root is hidden again afterwards.
		var spriteRenderers = moodRoot.GetComponentsInChildren<SpriteRenderer>();
		foreach(var spriteRenderer in spriteRenderers) {
			spriteRenderer.sortingLayerName = sortingLayer;
		}
		
		moodRoot.SetActive(false);
	}

	public Transform GetMoodTransform(string moodName) {
		moodName = GetParsedMoodName(moodName);		
		// Throws KeyNotFoundException when the fallback mood "normal" has no child.
		return moods[moodName].transform;
	}

	public void ActivateMood(string moodName) {
		if(activeMood) { //shut down all other running moods
			activeMood.SetActive(false);
		}

		moodName = GetParsedMoodName(moodName);
		moods[moodName].SetActive(true);
		
		RandomizeAnimationStartPoint(moods[moodName]);
		activeMood = moods[moodName];
	}
	
	private void RandomizeAnimationStartPoint(GameObject moodRoot) {
		var anim = moodRoot.GetComponent<Animation>();
		// The Animation state must share the mood root's name. The time is drawn between zero and
		// the clip length, and Sample applies that pose at once.
		anim[moodRoot.name].time = PPAdapters.Random.Next(0.0f, anim.clip.length);
		anim.Sample();
	}
	
	/// <summary>
	/// Unknown names map to "normal", except that "annoyed" on the object named "pearl" becomes
	/// "angry"; for example, "sad" gives "normal".
	/// </summary>
	private string GetParsedMoodName(string rawMoodName) {
		if(!moods.ContainsKey(rawMoodName)) {
			if(name.Equals(PEARL_NAME) && rawMoodName.Equals(ANNOYED_MOOD)) {
				return ANGRY_MOOD;
			}
			return DEFAULT_MOOD;
		}
		return rawMoodName;
	}

	//these colors and layer settings are dependent on the scene specific layout!
	public void SetFocus(int focusCharIndex) {
		if(!activeMood) {	//no mood for this character => falling through
			return;
		}

		var color = Color.white;
		// Starts from the last layer, so an unfocused character whose IsLeftCharacter result
		// differs from the focused one keeps its current layer, while a matching one goes to the
		// background.
		var sortingLayer = lastSortingLayer;

		if(charIndex == focusCharIndex) {	//this character is in focus
			color = Color.white;
			sortingLayer = FOREGROUND_LAYER;
		} else {	//other characters are not in focus
			color = Color.gray;

			//only switch other character's layer if it is on the same floor as the focus character
			if(PrologueRoot.IsLeftCharacter(charIndex) == PrologueRoot.IsLeftCharacter(focusCharIndex)) {
				sortingLayer = BACKGROUND_LAYER;
			}
		}

		var spriteRenderers = activeMood.GetComponentsInChildren<SpriteRenderer>();
		for(int i = 0; i < spriteRenderers.Length; i++) {
			spriteRenderers[i].color = color;
			spriteRenderers[i].sortingLayerName = sortingLayer;
		}
		lastSortingLayer = sortingLayer;
	}

	public void Disappear() {
		// Only hides the mood; activeMood stays set, so SetFocus still recolours it.
		if(activeMood) {
			activeMood.SetActive(false);
		}
	}

	private void OnDestroy() {
		onDestroyedSignal.Dispatch(this);
	}
}
