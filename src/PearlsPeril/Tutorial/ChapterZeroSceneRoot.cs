/*
 * Runs the chapter-zero tutorial as one scripted coroutine over a hidden-object scene. The steps
 * are: tap an envelope to open a mini-scene, find two letter-opener parts, drag the completed item
 * onto a closed envelope, read and close a telegram, then tap a ringing phone. The steps share the
 * scene helper, the UI root and the active camera, so every screen-to-world conversion follows
 * whichever camera is showing. Each step waits on an AwaitSignal. Arrows, hint circles, shakes and
 * drag-hand demos run as side coroutines or tweens that end when that same signal fires. When the
 * last step ends, onCompletedSignal is dispatched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril.AdvScene;
using PearlsPeril.GameScenes;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Random = System.Random;

#region Class member

namespace PearlsPeril.Tutorial
{
public class ChapterZeroSceneRoot : ABaseSceneRoot, IPointerClickHandler
{
    [SerializeField] private AssetBundleAdvScene adventureScene;
    [SerializeField] private AdvMiniSceneController miniSceneController;
    [SerializeField] private AdvSceneHintController hintController;
    [SerializeField] private ArrowManager arrowManager;
    [SerializeField] private RectTransform arrowReferenceRect;
    [SerializeField] private Sprite dragHandIdle;
    [SerializeField] private Sprite dragHandPick;
    [SerializeField] private RectTransform dragHand;
    [SerializeField] private RectTransform telegramm;
    [SerializeField] private Sprite sadPearl;
    [SerializeField] private Sprite normalPearl;
    [SerializeField] private Canvas canvas;

    [Inject] public TrackingService trackingService;
    [Inject] public ILocalizationService localizationService;
    [HideInInspector][Inject] public AudioController audioController;

    public PPSignal onCompletedSignal = new PPSignal();

    /// <summary>
    /// Camera for the main scene, created in InitControllers; ActiveCamera falls back to it when no
    /// mini-scene is open.
    /// </summary>
    private Camera sceneCamera;
    /// <summary>
    /// Demo clone of the slot's complete item, created on the first ShowDragHand call and reused on
    /// later drag attempts instead of being cloned again.
    /// </summary>
    private GameObject draggedItem;
    /// <summary>
    /// Parts found so far, in order; DoUpdateSlots compares it with the scene's complete items to
    /// decide which slots show progress.
    /// </summary>
    private readonly List<AssetBundleAdvObject> found = new List<AssetBundleAdvObject>();
    /// <summary>
    /// Screen size is read once, in Awake, so the spawn point is three
    /// quarters across and one quarter up the screen at that moment. For example, on a 1920x1080
    /// screen it is (1440, 270). A later resolution change does not move it.
    /// </summary>
    private Vector3 dragHandSpawnPosition;

    private AdvSceneUIRoot uiRoot;
    private AdvSceneHelper model;
    /// <summary>
    /// Stays null until ShowTelegram subscribes, so OnPointerClick does nothing in earlier steps.
    /// </summary>
    private Action<Vector2> onSceneTapped;

    protected override void Awake()
    {
        // Arrow, drag hand and telegram start hidden; each step reveals only what it needs.
        dragHandSpawnPosition = new Vector3(Screen.width * 0.75f, Screen.height * 0.25f, 0);
        arrowManager.ShowArrow(false, null);
        dragHand.gameObject.SetActive(false);
        telegramm.gameObject.SetActive(false);
        base.Awake();
    }
    #endregion

    #region Initialization

    private IEnumerator Start()
    {
        // The UI scene must be loaded, with its canvas kept transparent, before InitControllers
        // fetches AdvSceneUIRoot from the scene manager.
        yield return sceneManager.LoadScene<AdvSceneUIRoot>(true, root => { root.CanvasGroup.alpha = 0; });
        InitControllers();
        StartCoroutine(PlaySceneRoutine());
    }

    private void InitControllers()
    {
        model = new AdvSceneHelper(adventureScene);

        // A collider the size of the adventure scene, plus a camera built for the same size and
        // this object's layer.
        AGameSceneController.CreateCollider(gameObject, adventureScene.width, adventureScene.height);
        sceneCamera = AGameSceneController.CreateCamera(adventureScene.width, adventureScene.height, gameObject.layer, "HO_SCENE_CAMERA");

        miniSceneController.Init(model, sceneCamera);

        uiRoot = sceneManager.Get<AdvSceneUIRoot>();
        uiRoot.ActivateBackButton();
        // Zoom-frame changes and hide requests from the UI are forwarded to the mini-scene
        // controller, and the mini-scene show and hide signals are forwarded back, which keeps the
        // frame and the mini-scene in step.
        uiRoot.OnZoomedAreaFrameChanged += miniSceneController.HandleMiniSceneFrameRectChanged;
        uiRoot.OnHideZoomedArea += miniSceneController.HideMiniScenes;

        // The close button stays disabled until ShowTelegram turns it on, and the hint cooldown is
        // cleared.
        uiRoot.closeZoomedAreaButton.enabled = false;
        uiRoot.UpdateHintCooldown(0f, 0);

        miniSceneController.miniSceneShownSignal.AddListener(uiRoot.ShowZoomedAreaFrame);
        miniSceneController.miniSceneHiddenSignal.AddListener(uiRoot.HideZoomedAreaFrame);
    }

    #endregion

    #region Plot Routines

    /// <summary>
    /// Each yield waits for the player to finish one step before the next tracking event fires. The
    /// drag step uses completeItems[0], the first complete item the scene defines, as the item
    /// assembled from the two parts.
    /// </summary>
    private IEnumerator PlaySceneRoutine()
    {
        uiRoot.SetGameplayUiForChapterZero();

        audioController.PlayMusic("salon_ingame.mp3");

        yield return TapOnEnvelopeMiniScene();

        trackingService.Track("funnel__click_on_the_telegram");

        ShowUi(true);

        yield return FindItem(model.GetObjectWithName("letteropener1"), GetText("pearl12"));

        trackingService.Track("funnel__letter_opener_piece_1");

        yield return FindItem(model.GetObjectWithName("letteropener2"), GetText("pearl2"));

        trackingService.Track("funnel__letter_opener_piece_2");

        yield return DragCompleteItemToBlocker(model.scene.completeItems[0], model.GetObjectWithName("closedenvelope"));

        trackingService.Track("funnel__click_envelope");

        ShowUi(false);

        yield return ShowTelegram();

        trackingService.Track("funnel__click_to_close_envelope");

        yield return AnimateTelephone();

        onCompletedSignal.Dispatch();
    }

    #endregion

    #region Plot Routine Parts

    private void ShowUi(bool state)
    {
        uiRoot.ShowSlotPanel(state);
        if (state)
        {
            uiRoot.UpdateSlots(model.scene.completeItems, new List<AssetBundleAdvObject>());
        }
    }

    /// <summary>
    /// Shows the dialogue, waits for one tap on the object, then adds it to found. The object is
    /// hidden and an animation of it moving into its slot is started. The routine ends only after
    /// every slot-update coroutine has finished.
    /// </summary>
    private IEnumerator FindItem(AssetBundleAdvObject advObject, string text)
    {
        var awaitSignal = EnableItem(advObject, text);
        SpawnHint(advObject, awaitSignal);

        yield return awaitSignal.Await();
        audioController.PlaySFX("ho_click_chain12.mp3", false, 1, 1);

        found.Add(advObject);

        List<Coroutine> coroutines = uiRoot.DoUpdateSlots(model.scene.completeItems, found);
        advObject.gameObject.SetActive(false);
        uiRoot.MovePartToSlot(advObject, ActiveCamera());

        foreach (Coroutine coroutine in coroutines)
        {
            yield return coroutine;
        }
    }

    /// <summary>
    /// Returns the tap signal of a freshly added TapOnceHandler. On the first tap the object's hit
    /// collider is turned off so it cannot be hit again.
    /// </summary>
    private AwaitSignal EnableItem(AssetBundleAdvObject advObject, string text, Sprite overrideSprite = null, float moveBy = 0.0f)
    {
        uiRoot.UpdateDialogue(text, false, overrideSprite, moveBy);

        TapOnceHandler handler = advObject.gameObject.AddComponent<TapOnceHandler>();
        handler.signal.AddListener(()=>
        {
            advObject.hitCollider.enabled = false;
        });
        return handler.signal;
    }

    /// <summary>
    /// Repeats the drag demo until a drop lands on the blocker. Each pass adds a one-time drag-end
    /// listener and a new AwaitSignal, so a missed drop starts another demo once the item has
    /// returned to its slot.
    /// </summary>
    private IEnumerator DragCompleteItemToBlocker(AssetBundleAdvSceneCompleteItem completeItem, AssetBundleAdvObject blocker)
    {
        trackingService.Track("funnel__click_letter_opener");


        uiRoot.UpdateDialogue(GetText("pearl5b"));


        AdvItemSlot slot = uiRoot.SlotDisplayingItem(completeItem);
        
        bool success = false;
        while (!success)
        {
            ShowDragHand(slot, blocker, dragHandSpawnPosition);
            var awaitSignal = new AwaitSignal();

            slot.CompleteItemDragEndSignal.AddListenerOnce((c, v) =>
                success = HandleCompleteItemDragEnd(awaitSignal, slot, v, blocker)
            );
            yield return awaitSignal.Await();
        }
    }

    /// <summary>
    /// Converts the drop point from screen to world space with the active camera and collects the
    /// objects whose hit colliders lie under it in the active mini-scene. On a hit, the wait ends
    /// and the blocker is triggered as removable. On a miss, the wait ends only when the item has
    /// moved back to its slot. The return value tells the caller whether to stop retrying.
    /// </summary>
    private bool HandleCompleteItemDragEnd(AwaitSignal awaitSignal, AdvItemSlot slot, Vector2 pos, AssetBundleAdvObject blocker)
    {
        pos = ActiveCamera().ScreenToWorldPoint(pos);
        float _, __;
        List<AssetBundleAdvObject> objectsHit = model.AdventureObjectsWithHitColliderAt(pos.x, pos.y, miniSceneController.activeMiniScene, out _, out __);
        bool isOnBlocker = objectsHit.Contains(blocker);
        if (isOnBlocker)
        {
            awaitSignal.Dispatch();
            AdvSceneController.TriggerRemovable(blocker, miniSceneController, model);
        }
        else
        {
            slot.CompleteItemMovedBackSignal.AddListenerOnce(awaitSignal.Dispatch);
            slot.MoveCompleteItemBackToSlot();
        }

        return isOnBlocker;
    }

    /// <summary>
    /// Plays an endless DOTween loop in which a hand fades in, moves to the slot, picks up a copy
    /// of the item and carries it to the blocker, then fades out. The blocker's world position is
    /// turned into a screen position because the hand lives on a UI canvas.
    /// </summary>
    private void ShowDragHand(AdvItemSlot slot, AssetBundleAdvObject advObject, Vector3 dragHandStartPosition)
    {
        Vector3 slotLocation = slot.completeItem.transform.position;
        Vector3 blockerLocation = ActiveCamera().WorldToScreenPoint(advObject.hitCollider.gameObject.transform.position);
        var handParent = uiRoot.GetComponentInChildren<Canvas>();
        Sprite slotSprite = slot.CurrentItem.completeSprite;


        if (draggedItem == null)
        {
            draggedItem = Instantiate(slot.completeItem.gameObject);
            draggedItem.transform.SetParent(handParent.transform, false);
            Image draggedItemImage = draggedItem.GetComponent<Image>();
            draggedItemImage.raycastTarget = false;
            draggedItemImage.SetSprite(slotSprite);
        }
        dragHand.SetParent(handParent.transform, false);
        dragHand.position = dragHandStartPosition;
        dragHand.gameObject.SetActive(true);

        Image dragHandImageComponent = dragHand.GetComponent<Image>();
        dragHandImageComponent.SetAlpha(0);
        dragHandImageComponent.SetNativeSize();

        Transform draggedItemTransform = draggedItem.transform;
        Vector3 originalItemScale = draggedItem.transform.localScale;
        Vector3 itemDragScale = draggedItem.transform.localScale;
        // The pick-and-drop squash shrinks each axis by 0.1, so a scale of (1,1,1) pulses to
        // (0.9,0.9,0.9) and back.
        itemDragScale.Set(itemDragScale.x - 0.1f, itemDragScale.y - 0.1f, itemDragScale.z - 0.1f);

        Image dragItemImageComponent = draggedItem.GetComponent<Image>();
        dragItemImageComponent.SetAlpha(0);

        // Timing per loop: 0.25 s wait, then 1 s fade to 1.25 s, hand move to 3.25 s, two 0.25 s
        // scales to 3.75 s, and a 0.25 s wait to 4.0 s. The item then moves from 4 to 6 s, and the
        // Insert at 4 s makes the hand move over the same two seconds. Last come two scales to 6.5
        // s and the fade-out to 7.5 s.
        Sequence tweenSequence = DOTween.Sequence();
        tweenSequence
            .AppendCallback(() =>
            {
                draggedItemTransform.position = slot.completeItem.transform.position;
            })
            .AppendInterval(0.25f)
            // Fade In Hand
            .Append(dragHandImageComponent.DOFade(1, 1f))
            .AppendCallback(() =>
            {
                dragHandImageComponent.SetSprite(dragHandIdle);
            })
            .Append(dragHand.DOMove(slotLocation, 2))
            .AppendCallback(() =>
            {
                dragHandImageComponent.SetSprite(dragHandPick);
            })
            .AppendCallback(() =>
            {
                dragItemImageComponent.SetAlpha(1);
            })
            // Drag Item
            .Append(draggedItemTransform.DOScale(itemDragScale, 0.25f))
            .Append(draggedItemTransform.DOScale(originalItemScale, 0.25f))
            .AppendInterval(0.25f)
            .Append(draggedItemTransform.DOMove(blockerLocation, 2f))
            // Hand follow
            .Insert(4f, dragHand.DOMove(blockerLocation, 2))
            .Append(draggedItemTransform.DOScale(itemDragScale, 0.25f))
            .Append(draggedItemTransform.DOScale(originalItemScale, 0.25f))
            .AppendCallback(() =>
            {
                dragItemImageComponent.SetAlpha(0);
            })
            .Append(dragHandImageComponent.DOFade(0, 1f))
            .SetLoops(-1)
            .Play()
            ;

        // The first real drag by the player completes and kills the demo and hides both the hand
        // and the copied item.
        slot.CompleteItemWasDraggedSignal.AddListenerOnce((c, v) =>
        {
            tweenSequence.Kill(true);
            dragItemImageComponent.SetAlpha(0);
            dragHandImageComponent.SetAlpha(0);
        });
    }



    /// <summary>
    /// The arrow for the envelope appears with no delay and is lifted 20 units. The mini-scene
    /// opens only after the envelope has been tapped.
    /// </summary>
    private IEnumerator TapOnEnvelopeMiniScene()
    {
        ShowUi(false);
        uiRoot.gameObject.SetActive(true);


        AssetBundleAdvObject envelope = model.GetObjectWithName("envelope");
        AwaitSignal awaitSignal = EnableItem(envelope, GetText("pearl1"), null, -50);

        ShowArrowAtSceneObject(envelope, awaitSignal, 0f, true, new Vector2(0, 20f));

        yield return awaitSignal.Await();

        miniSceneController.ShowMiniScene(model.miniScenes[0]);
    }

    private IEnumerator ShowTelegram()
    {
        uiRoot.UpdateDialogue(null);
        // The telegram becomes the first child of the zoomed area, centred there and starting at
        // scale zero.
        telegramm.SetParent(uiRoot.zoomedArea);
        telegramm.gameObject.SetActive(true);
        telegramm.anchoredPosition = Vector2.zero;
        telegramm.SetAsFirstSibling();
        telegramm.localScale = Vector2.zero;
        telegramm.GetComponentInChildren<TextMeshProUGUI>().text = GetText("telegram1");

        // The scale is the smaller of the width and height ratios, so the telegram fills the
        // zoomed area without losing its aspect. For a 800x600 area and a 400x400 telegram, the
        // ratios are 2 and 1.5, so it scales to 1.5.
        Vector2 parentSizeDelta = uiRoot.zoomedArea.sizeDelta;
        var ratioX = parentSizeDelta.x / telegramm.sizeDelta.x;
        var ratioY = parentSizeDelta.y / telegramm.sizeDelta.y;

        yield return telegramm.DOScale(Math.Min(ratioX, ratioY), 1).WaitForCompletion();
        uiRoot.UpdateDialogue(GetText("pearl6"), false, sadPearl, -200);
        uiRoot.closeZoomedAreaButton.enabled = true;

        AwaitSignal awaitSignal = new AwaitSignal();
        uiRoot.closeZoomedAreaButton.onClick.AddListener(awaitSignal.Dispatch);

        // The arrow coroutine is kept so that closing stops it while it is still inside its
        // 3-second delay.
        Coroutine arrowCoroutine =
        ShowArrow(uiRoot.closeZoomedAreaButton.GetRectTransform(), ArrowManager.ArrowOrientation.BottomToTop, awaitSignal, 3.0f, true, new Vector2(-55,-55));
        awaitSignal.AddListener(()=> StopCoroutine(arrowCoroutine));

        onSceneTapped += (v) =>
        {
            Camera miniCamera = miniSceneController.miniSceneCamera;

            // A zero point means the tap's ray hit no 2D collider. Taps like that, and taps
            // outside the mini-scene camera's pixel rect, close the mini-scene and end the wait
            // the same way as the close button does.
            if (v == Vector2.zero || !miniCamera.pixelRect.Contains(miniCamera.WorldToScreenPoint(v)))
            {
                miniSceneController.HideMiniScenes();
                awaitSignal.Dispatch();
            }
        };

        yield return awaitSignal.Await();
    }

    private IEnumerator AnimateTelephone()
    {
        audioController.PlaySFX("ch0_phone_ring.mp3", true, 1, 1);
        AssetBundleAdvObject telephone = model.GetObjectWithName("phone");

        var awaitSignal = EnableItem(telephone, GetText("pearl7"), normalPearl, -50);

        // Shake, hint and arrow all listen to the phone's tap signal. The hint starts after 0.5 s
        // and plays once, and the arrow starts after 3 s.
        Shake(telephone, awaitSignal);
        SpawnHint(telephone, awaitSignal, 0.5f, loop:false);
        ShowArrowAtSceneObject(telephone, awaitSignal, 3.0f, true, new Vector2(0, 35f));

        yield return awaitSignal.Await();

        trackingService.Track("funnel__click_on_the_phone");
        uiRoot.UpdateDialogue(null);
    }
    #endregion

    #region Bubble Routines

    private void ShowArrowAtSceneObject(AssetBundleAdvObject advObject, AwaitSignal tapSignal, float delay = 0.0f, bool loop = true, Vector2? offset = null)
    {
        // Converts the object's hint anchor from the active camera's world space into this canvas,
        // then reuses ShowArrow for placement and offset.
        arrowReferenceRect.position = canvas.WorldToCanvasWorldSpace(AdvSceneHintController.GetHintAnchorTransform(advObject).position, ActiveCamera());

        ShowArrow(arrowReferenceRect, ArrowManager.ArrowOrientation.TopToBottom, tapSignal, delay, loop, offset);
    }


    private Coroutine ShowArrow(RectTransform referenceRectTransform, ArrowManager.ArrowOrientation orientation,
            AwaitSignal tapSignal, float delay = 0.0f, bool loop = true, Vector2? offset = null)
    {
        // The reference rect's position is moved from its own canvas into this canvas, and the
        // offset is then added in this canvas's units.
        arrowReferenceRect.position = referenceRectTransform.GetComponentInParent<Canvas>().CanvasWorldPositionForWorldPositionInOtherCanvas(referenceRectTransform.position, canvas);
        if (offset != null)
        {
            arrowReferenceRect.MoveX(offset.Value.x);
            arrowReferenceRect.MoveY(offset.Value.y);
        }
        
        return StartCoroutine(ShowArrowRoutine(arrowReferenceRect, orientation, tapSignal, delay, loop));
    }

    /// <summary>
    /// After the delay, the arrow is skipped entirely if the tap already happened. A non-looping
    /// clip is hidden by HideAfterAnimationFinished, and in every case the tap hides the arrow.
    /// </summary>
    private IEnumerator ShowArrowRoutine(RectTransform rect, ArrowManager.ArrowOrientation orientation, AwaitSignal tapSignal, float delay = 0, bool loop = true)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (tapSignal.WasDispatched)
        {
            yield break;
        }

        Animation arrowAnimation = arrowManager.GetComponent<Animation>();
        if (loop)
        {
            arrowAnimation.clip.wrapMode = WrapMode.Loop;
        }
        else
        {
            arrowAnimation.clip.wrapMode = WrapMode.Once;
            StartCoroutine(HideAfterAnimationFinished(arrowAnimation));
        }

        arrowManager.ShowArrow(true, rect, orientation, true);
        tapSignal.AddListener(() =>
        {
            arrowManager.ShowArrow(false, null);
        });
    }
    /// <summary>
    /// Waits first for the animation to become active, because the arrow was only just shown, and
    /// then until it stops playing.
    /// </summary>
    private IEnumerator HideAfterAnimationFinished(Animation animation)
    {
        while (!animation.isActiveAndEnabled)
        {
            yield return null;
        }
        while (animation.isPlaying)
        {
            yield return null;
        }

        arrowManager.ShowArrow(false, null);
    }


    private void SpawnHint(AssetBundleAdvObject advObject, AwaitSignal tapSignal, float delay = 0.0f, bool loop = true)
    {
        StartCoroutine(SpawnHintRoutine(advObject, tapSignal, delay, loop));
    }
    /// <summary>
    /// Each pass shows one circle hint and destroys it on tap, then waits until the hint object no
    /// longer exists, whether the tap removed it or the effect ended by itself. It repeats only
    /// while loop is set and no tap has come.
    /// </summary>
    private IEnumerator SpawnHintRoutine(AssetBundleAdvObject advObject, AwaitSignal tapSignal, float delay = 0.0f, bool loop = true)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (tapSignal.WasDispatched)
        {
            yield break;
        }

        Transform t = AdvSceneHintController.GetHintAnchorTransform(advObject);

        do
        {
            GameObject hintGo = hintController.ShowHintEffect(t, HOHintEffect.Circle);
            tapSignal.AddListener(() =>
            {
                Destroy(hintGo);
            });
            while (hintGo)
            {
                yield return null;
            }
        } while (loop && !tapSignal.WasDispatched);
    }

    private void Shake(AssetBundleAdvObject advObject, AwaitSignal tapSignal, float delay = 0.0f, bool loop = true)
    {
        StartCoroutine(ShakeRoutine(advObject, tapSignal, delay, loop));
    }
    private IEnumerator ShakeRoutine(AssetBundleAdvObject advObject, AwaitSignal tapSignal, float delay = 0.0f, bool loop = true)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (tapSignal.WasDispatched)
        {
            yield break;
        }

        // DOTween shake: 1 s long, strength 4, vibrato 80, randomness 90, no snapping, fading out.
        // Looping it endlessly keeps the phone shaking until the tap kills the tween.
        Tweener tween = advObject.transform.DOShakePosition(1f, 4f, 80, 90f, false, true);
        if (loop)
        {
            tween.SetLoops(-1);
        }
        
        tapSignal.AddListener(() => tween.Kill());
    }

    #endregion
    #region Helper

    private string GetText(string key)
    {
        // Keys are namespaced for this chapter; "pearl1" looks up
        // "__CHAPTERZERO__adventure.pearl1".
        return localizationService.GetText($"__CHAPTERZERO__adventure.{key}");
    }

    #endregion
    #region Everything to listen for Taps in the Miniscene

    public void OnPointerClick(PointerEventData eventData)
    {
        if (onSceneTapped != null)
        {
            // Casts the click through the active camera into 2D physics; when nothing is hit the
            // point is zero.
            Ray ray = ActiveCamera().ScreenPointToRay(new Vector3(eventData.position.x, eventData.position.y));
            Vector3 v = Physics2D.GetRayIntersection(ray).point;
            onSceneTapped(v);
        }
    }

    /// <summary>
    /// Returns the mini-scene camera while a mini-scene is active, and otherwise the main scene
    /// camera.
    /// </summary>
    private Camera ActiveCamera()
    {
        if (miniSceneController.activeMiniScene != null)
        {
            return miniSceneController.miniSceneCamera;
        }

        return sceneCamera;
    }

    #endregion
    #region Tap Dumsti
    /// <summary>
    /// Fires its signal on the first pointer-down, then disables itself so the event system sends
    /// it no further presses.
    /// </summary>
    private class TapOnceHandler : MonoBehaviour, IPointerDownHandler
    {
        public AwaitSignal signal = new AwaitSignal();

        public void OnPointerDown(PointerEventData eventData)
        {
            enabled = false;
            signal.Dispatch();
        }
    }

    #endregion
}
}
