/*
 * Highlights UI elements during tutorials by cloning them onto the overlay's blocking panel, with
 * an arrow and an optional character speech bubble. ShowElement places each clone at its
 * original's position converted into this canvas and maps the clone to the original. A click on a
 * clone's Button or Toggle is forwarded to the original. Then ReleaseElements destroys all clones,
 * hides the arrow and dialogue, and dispatches elementReleasedSignal, which also ends any
 * per-frame position tracking. While the overlay is enabled, the back button opens the quit-game
 * scene.
 */
using Alsanor.Signals;
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tutorial = PearlsPeril.Tutorial;

public class TutorialOverlayRoot : BaseTutorialOverlayRoot
{
    /// <summary>
    /// Dispatched by ReleaseElements; AdjustToPositionChangeRoutine waits on it to stop tracking.
    /// </summary>
    public readonly PPSignal elementReleasedSignal = new PPSignal();
    public GameObject collectionsButton;

	[SerializeField]
	private BubbleLayout bubbleLayout;

	[SerializeField]
	private Button darkLayerButton;

	[SerializeField]
    private Image characterImage;

    [SerializeField]
    private Alsanor.UguiExtensions.SpriteLibrary.NamedSpriteLibrary characterSpriteLibrary;

    [SerializeField]
    private RectTransform dialogTransform;

    /// <summary>
    /// Maps each clone to the original element it copies; clicks are forwarded through this map.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> elementMap = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Every clone shown since the last release, destroyed together in ReleaseElements.
    /// </summary>
    private readonly List<GameObject> fakeElements = new List<GameObject>();
    #region Initialization
    /// <summary>
    /// The dark layer button stays hidden until a dialogue with activateCloseBehaviour turns it on.
    /// </summary>
    protected override void Awake()
	{
		HideDialogue();
        darkLayerButton.onClick.AddListener(CloseTutorial);
        darkLayerButton.gameObject.SetActive(false);
        collectionsButton.SetActive(false);
		base.Awake();
	}
    #endregion

    #region Tutorial stuff
    /// <summary>
    /// FindGameObjectWithTag finds an active tagged object; if none exists, nothing is shown and
    /// the overlay state is unchanged.
    /// </summary>
    public void ShowElementWithTag(string objectTag, Tutorial.TutorialDialogueInstruction bubbleInstruction = null,  Tutorial.TutorialArrowInstruction arrowInstruction = null, bool adjustToPositionChange = false)
    {
        GameObject element = GameObject.FindGameObjectWithTag(objectTag);
        if (element)
        {
            ShowElement(element, bubbleInstruction, arrowInstruction, adjustToPositionChange);
        }
    }

    public void ShowElement(GameObject element, Tutorial.TutorialDialogueInstruction dialogueInstruction = null, Tutorial.TutorialArrowInstruction arrowInstruction = null, bool adjustToPositionChange = false)
    {
        // The clone is activated even if the original is inactive, and it is placed first among
        // panelBlocker's children so later siblings draw over it.
        GameObject fakeElement = Instantiate(element);
        fakeElement.gameObject.SetActive(true);
        fakeElement.transform.SetParent(panelBlocker.transform, false);
        fakeElement.transform.SetAsFirstSibling();
        // The element must sit under a Canvas; the first one found in its parents supplies the
        // camera for converting its position into this canvas.
        Canvas parentCanvas = element.GetComponentsInParent<Canvas>(true)[0];
        Vector3 positionOnCanvas = canvas.WorldToCanvasWorldSpace(element.transform.position, parentCanvas.worldCamera);
        // The depth is forced to this canvas's plane so only the screen-space position comes from
        // the original.
        positionOnCanvas.z = canvas.transform.position.z;
        fakeElement.GetComponent<RectTransform>().position = positionOnCanvas;
        fakeElement.GetComponent<RectTransform>().sizeDelta = element.GetComponent<RectTransform>().sizeDelta;
        Button fakeElementButton = fakeElement.GetComponent<Button>();
        Toggle fakeElementToggle = fakeElement.GetComponent<Toggle>();

        // Only clones with a Button or Toggle forward input and trigger ReleaseElements; clicks on
        // other clones release nothing.
        if (fakeElementButton != null)
        {
            fakeElementButton.onClick.AddListener(delegate { HandleButtonClicked(fakeElementButton); });
        }

        if (fakeElementToggle != null)
        {
            fakeElementToggle.onValueChanged.AddListener(delegate (bool value) { HandleToggleClicked(value, fakeElementToggle); });
        }

        fakeElements.Add(fakeElement.gameObject);
        elementMap[fakeElement.gameObject] = element;

        IsBlocking = true;
        canvas.enabled = true;
        // A null arrow instruction falls back to a shown left-to-right arrow.
        arrowInstruction = arrowInstruction ?? Tutorial.TutorialArrowInstruction.LeftToRight;
        arrowManager.ShowArrow(arrowInstruction.show, fakeElement.GetComponent<RectTransform>(), arrowInstruction.orientation, arrowInstruction.pointToCenter);

        // Needed when the original can move, for example in a scrolling list; the clone and arrow
        // then follow it each frame.
        if (adjustToPositionChange)
        {
            StartCoroutine(AdjustToPositionChangeRoutine(element, fakeElement, arrowInstruction));
        }

        if (dialogueInstruction != null)
        {
            ShowDialogue(dialogueInstruction);
        }
        else
        {
            // Without a dialogue instruction, any bubble left from an earlier call is hidden.
            HideDialogue();
        }
    }

    private IEnumerator AdjustToPositionChangeRoutine(GameObject element, GameObject fakeElement, Tutorial.TutorialArrowInstruction arrowInstruction)
    {
        AwaitSignal awaitSignal = new AwaitSignal(elementReleasedSignal);
        // Stops once elementReleasedSignal fires or the clone has been destroyed, which Unity's
        // object truth test reports as false.
        while (!awaitSignal.WasDispatched && fakeElement)
        {
            AdjustToPositionChange(element, fakeElement, arrowInstruction);
            yield return null;
        }
    }

    private void AdjustToPositionChange(GameObject element, GameObject fakeElement, Tutorial.TutorialArrowInstruction arrowInstruction)
    {
        Canvas parentCanvas = element.GetComponentsInParent<Canvas>(true)[0];
        Vector3 positionOnCanvas = canvas.WorldToCanvasWorldSpace(element.transform.position, parentCanvas.worldCamera);
        positionOnCanvas.z = canvas.transform.position.z;
        // The arrow is redrawn only when the position actually changed, not every frame.
        if (fakeElement.transform.position != positionOnCanvas)
        {
            fakeElement.transform.position = positionOnCanvas;
            arrowManager.ShowArrow(arrowInstruction.show, fakeElement.GetComponent<RectTransform>(), arrowInstruction.orientation, arrowInstruction.pointToCenter);
        }
    }

    public void ShowDialogue(Tutorial.TutorialDialogueInstruction instruction)
    {
        // The dark layer appears only when the instruction asks for it; clicking it closes the
        // whole view through CloseTutorial.
        darkLayerButton.gameObject.SetActive(instruction.activateCloseBehaviour);
        characterImage.SetSprite(GetCharacterSprite(instruction.character.ToString(), instruction.characterMood.ToString()));
        characterImage.rectTransform.Move(instruction.offset, true);

        // The bubble sits at bubblePosition plus the same offset used to move the character image.
        bubbleLayout.GetComponent<RectTransform>().anchoredPosition = instruction.bubblePosition + instruction.offset;
        bubbleLayout.SetText(instruction.text);
        bubbleLayout.generalAlignment = instruction.generalAlignment;
        bubbleLayout.edgeAlignment = instruction.edgeAlignment;
		// A negative width keeps the bubble's current width; VideoAdsIntroTrigger, for example,
		// passes 750.
		if(instruction.width >= 0)
		{
			bubbleLayout.bubbleWidth = instruction.width;
		}

		// Flip inverts the current scales, so two flipped dialogues in a row bring the layout back
		// to unflipped.
		if (instruction.flipCharacter)
        {
            Flip();
        }

        characterImage.gameObject.SetActive(true);
		bubbleLayout.gameObject.SetActive(true);
        darkLayerButton.interactable = true;
    }

    private Sprite GetCharacterSprite(string characterName, string characterMood)
    {
        // Built from the enum names; for example, character leon with mood normal gives the key
        // "leon_normal".
        string key = string.Format("{0}_{1}", characterName, characterMood).ToLower();
        return characterSpriteLibrary.FindSprite(key);
    }

    public void HideDialogue()
    {
        characterImage.gameObject.SetActive(false);
		bubbleLayout.gameObject.SetActive(false);
    }

    /// <summary>
    /// The signal is dispatched last, so listeners see the clones destroyed, blocking off and both
    /// collections empty.
    /// </summary>
    private void ReleaseElements()
    {
        foreach (var element in fakeElements)
        {
            Destroy(element);
        }

        IsBlocking = false;

        // Hides the arrow by calling ShowArrow with show set to false on the ArrowManager
        // component attached to this object.
        GetComponent<Tutorial.ArrowManager>().ShowArrow(false, null, Tutorial.ArrowManager.ArrowOrientation.TopToBottom, true);
        HideDialogue();
        elementMap.Clear();
        fakeElements.Clear();
        elementReleasedSignal.Dispatch();
    }

    private void HandleButtonClicked(Button button)
    {
        var originalElement = elementMap[button.gameObject].GetComponent<Button>();
        if (originalElement != null)
        {
            // Invoking onClick runs the original button's listeners as if the player had clicked
            // it.
            originalElement.onClick.Invoke();
        }

        ReleaseElements();
    }

    private void HandleToggleClicked(bool value, Toggle toggle)
    {
        var originalElement = elementMap[toggle.gameObject].GetComponent<Toggle>();
        // The toggle's new value is copied to the original, which raises the original's own
        // onValueChanged.
        originalElement.isOn = value;

        ReleaseElements();
    }

    private void Flip()
    {
        // The dialog is mirrored horizontally while its label is mirrored back, so the text still
        // reads left to right.
        var baseScale = dialogTransform.localScale;
        dialogTransform.localScale =  new Vector3(baseScale.x * -1, baseScale.y, baseScale.z);
        var textScale = bubbleLayout.LabelText.transform.localScale;
        bubbleLayout.LabelText.transform.localScale = new Vector3(textScale.x * -1, textScale.y, textScale.z);

        // Since the bubble arrows are not children of the main dialog transform, we need to flip then manually
        bubbleLayout.Arrow.transform.localScale *= -1;
    }

    #endregion

    #region Events
    /// <summary>
    /// The back-button listener lives only while the overlay is enabled and is removed again in
    /// OnDisable.
    /// </summary>
    protected override void OnEnable()
    {
        onBackButtonSignal.AddListener(HandleBackButton);
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        onBackButtonSignal.RemoveListener(HandleBackButton);
        base.OnDisable();
    }

    private void HandleBackButton()
    {
        sceneManager.LoadScene<QuitGameUIRoot>(true);
    }

    private void CloseTutorial()
    {
        CloseView();
    }
    #endregion
}
