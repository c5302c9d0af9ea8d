/*
 * Hint logic for default hidden-object scenes. Init stores the model and subscribes to automated
 * hints, and it runs again on every replay. A hinted item stays selected until found; otherwise
 * the first findable item after a shuffle is chosen, or the clue once no items remain. Manual
 * hints draw a trail and automated ones a circle, and each use is recorded on the model. It can
 * also pulse a shininess highlight over all findable items.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using PearlsPeril.GameScenes;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.HOScene
{
  public class HoSceneHintController : AGameSceneHintController
  {
    [SerializeField]
    private Material _highlightMaterial;

    private HOSceneModel model;
    private AssetBundleHOItem hintItem;

    private const string HIGHLIGHT_SHADER_PROPERTY = "_Shininess";
    private const float BASE_SHININESS = 0.01f;
    private const float HALF_HIGHLIGHT_DURATION = 0.5f;
    private const float HIGHLIGHT_INTENSITY = 0.3f;
    public override HOSceneType GameType { get { return HOSceneType.Default; } }

    public override void OnGameStart(HOSceneType gameType, HOSceneModel sceneModel)
    {
      IHOSceneUIRoot uiRoot;
      AGameSceneRoot root;

      // Tournament games take their UI and game roots from the tournament scenes, and other games
      // from the default ones. The hint effect then starts from the hint button as seen by that
      // game's scene camera.
      if (gameType == HOSceneType.Tournament)
      {
        uiRoot = sceneManager.Get<Tournament.Game.TournamentHOSceneUIRoot>();
        root = sceneManager.Get<Tournament.Game.TournamentHOSceneGameRoot>();
      }
      else
      {
        uiRoot = sceneManager.Get<HOSceneUIRoot>();
        root = sceneManager.Get<HOSceneGameRoot>();
      }

      AGameSceneController controller = root.GetComponent<AGameSceneController>();
      effectsController.SetStartTarget(uiRoot.UIView.HintButtonTransform, controller.sceneCamera);

      if(!hintsService.IsAutomatedHintsEnabled)
      {
        // The model is told that automated hints are off before the base start logic runs.
        model.RegisterAutomatedHintsDisabled();
      }

      base.OnGameStart(gameType, sceneModel);
    }

    public void Init(HOSceneModel sceneModel)
    {
      hintItem = null;
      model = sceneModel;
      // Init runs again on each replay, so the listener is removed before it is added.
      hintsService.ShowAutomatedHint.RemoveListener(OnShowAutomatedHint);
      hintsService.ShowAutomatedHint.AddListener(OnShowAutomatedHint);
    }

    public override void OnItemFound(AssetBundleHOItem item)
    {
      hintsService.OnFoundItem(item);
      // The effect is cleared only when the found item is the one being hinted.
      if (item == hintItem)
      {
        hintItem = null;
        effectsController.ClearHintEffect();
      }
    }

    private void OnShowAutomatedHint()
    {
      hintItem = SelectItemForHint();
      if(hintItem != null)
      {
        ShowHintEffect(hintItem.itemSprite.transform, HOHintEffect.Circle);
        model.RegisterAutomatedHintUsed();
      } 
    }

    public override void ShowHint()
    {
      hintItem = SelectItemForHint();
      if(hintItem != null)
      {
        ShowHintEffect(hintItem.itemSprite.transform, HOHintEffect.Trail);
        model.RegisterHintUsed();
      }
    }

    private AssetBundleHOItem SelectItemForHint()
    {
      // A hint still showing is reused, so repeated presses point at the same item, yet each use
      // is recorded again.
      if (hintItem != null)
      {
        return hintItem;
      }
      List<AssetBundleHOItem> items = model.GetCurrentlyFindableItems();
      if (items.Count > 0)
      {
        items.Shuffle();
        return items[0];
      }
      // The clue is offered only once no findable items remain and the model still needs the clue.
      if (model.hasToFindClue)
      {
        return model.clueItem;
      }
      log.Warn("Cannot display hint. No items remain.");
      return null;
    }

    public void HighlightAllCurrentlyFindableItems()
    {
      StartCoroutine(HighlightAllCurrentlyFindableItemsRoutine());
    }

    private IEnumerator HighlightAllCurrentlyFindableItemsRoutine()
    {
      List<AssetBundleHOItem> items = model.GetCurrentlyFindableItems();
      foreach (AssetBundleHOItem item in items)
      {
        // Each item gets its own material copy, so its tween leaves the shared material and the
        // other items untouched. Waiting half a pulse before the next item makes consecutive
        // pulses overlap.
        Material newMaterial = new Material(_highlightMaterial);
        item.itemSprite.material = newMaterial;
        TweenMaterial(newMaterial);
        yield return new WaitForSeconds(HALF_HIGHLIGHT_DURATION);
      }
    }

    private void TweenMaterial(Material newMaterial)
    {
      DOSetter<float> setter = (float x) =>
      {
        newMaterial.SetFloat(HIGHLIGHT_SHADER_PROPERTY, x);
      };
      DOGetter<float> getter = () =>
      {
        return newMaterial.GetFloat(HIGHLIGHT_SHADER_PROPERTY);
      };

      // Each pulse starts at 0.01, rises to 0.3 over 0.5 s, then falls back over 0.5 s, for one
      // second in total.
      setter(BASE_SHININESS);
      Sequence seq = DOTween.Sequence();
      seq.Append(DOTween.To(getter, setter, HIGHLIGHT_INTENSITY, HALF_HIGHLIGHT_DURATION));
      seq.Append(DOTween.To(getter, setter, BASE_SHININESS, HALF_HIGHLIGHT_DURATION));
      seq.Play();
    }
  }
}
