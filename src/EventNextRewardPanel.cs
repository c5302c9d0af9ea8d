/*
 * Lists a milestone's rewards in a row of views cloned from the first one, each view with an icon
 * and an amount, and labels the row by the milestone's state. Ordinary resources take an icon
 * named icon_ plus the resource name from the sprite library; iso items are loaded as a sprite
 * pair in a coroutine. An optional index picks which arrow is lit and which milestone state the
 * event service is asked for.
 */
using System.Collections;
using System.Collections.Generic;
using Shared.Scripts.UI;
using PearlsPeril.Events;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

public class EventNextRewardPanel : ContextBehaviour
{
    [Inject] public ILocalizationService localizationService;
    [Inject] public EventService eventService;
    [Inject] public IIsoLoaderService isoLoaderService;

    [SerializeField] List<GameObject> arrows;
    [SerializeField] List<GameObject> rewardViews;
    [SerializeField] NamedSpriteLibrary spriteLibrary;
    [SerializeField] TextMeshProUGUI rewardLabel;

    void Awake() {
        Context.Inject(this);
    }
    
    /// <summary>
    /// An index of -1 lights no arrow and keeps the CURRENT label.
    /// </summary>
    public void ShowRewards(Reward<Resource>[] rewards,  int index = -1) {
        for (var i = 0; i < arrows.Count; i++) {
            arrows[i].SetActive(i == index);
        }

        // The first view is a template that is reused; every extra view left from an earlier call
        // is destroyed, so the row is rebuilt from scratch. With an empty rewards array the
        // template keeps its old content.
        var rewardView = rewardViews[0];
        var parent = rewardView.transform.parent;

        rewardViews.GetRange(1, rewardViews.Count - 1).ForEach(Destroy);
        rewardViews.RemoveRange(1, rewardViews.Count - 1);

        for (var i = 0; i < rewards.Length; i++) {
            if (i > 0) {
                // Clones the view just filled, so each copy starts as its predecessor and then has
                // its sprite and amount overwritten. The scale is reset because SetParent keeps
                // the world scale by default.
                rewardView = Instantiate(rewardView);
                rewardView.transform.SetParent(parent);
                rewardView.transform.localScale = Vector3.one;
                rewardViews.Add(rewardView);
            }

            var reward = rewards[i];
            var res = reward.Item;
            var images = rewardView.GetComponentsInChildren<Image>(true);
            
            // The second Image is hidden by default, and only the sprite-pair load fills it, so
            // iso items need that second Image.
            if (images.Length > 1) {
                images[1].gameObject.SetActive(false);
            }

            if (res.Type == ResourceType.IsoItem) {
                images[0].gameObject.SetActive(false);
                StartCoroutine(LoadSpriteRoutine(res.Name, images));
            } else {
                var iconName = string.Format("icon_{0}", res.Name);
                images[0].gameObject.SetActive(true);
                images[0].SetSprite(spriteLibrary[iconName]);
            }

            var levelStates = new Dictionary<EventService.MilestoneState, string> {
                { EventService.MilestoneState.REACHED, "events.popup.youreceived" },
                { EventService.MilestoneState.CURRENT, "events.popup.nextreward" },
                { EventService.MilestoneState.NEXT, "events.popup.rewards" },
            };

            var state = EventService.MilestoneState.CURRENT;
            if (index != -1) {
                state = eventService.CurrentStateForMilestone(index);
            }

            // Every pass writes the same text, since the state depends only on index.
            rewardLabel.text = localizationService.GetText(levelStates[state]);
            rewardView.GetComponentInChildren<TextMeshProUGUI>().text = res.Amount.ToString();
        }
    }

    IEnumerator LoadSpriteRoutine(string spriteName, Image[] images) {
        var spritesLoader = isoLoaderService.LoadSpritePair(spriteName);
        yield return spritesLoader;
        images[0].SetSpritePair(spritesLoader.ReturnValue, images[1]);
    }
}
