/*
 * Shows an event reward popup that fills a row of reward cards, grants the rewards, and fades
 * itself out when the player claims them or presses back. Show starts ShowRoutine. That routine
 * applies the active event bundle's art and fills the cards, waiting on sprite loads for iso
 * items. It then reveals the canvas, enables the animator and hands every reward to the reward
 * service. The animator's enabled flag is the shared state that tells HandleBackButton whether the
 * popup has finished appearing. Closing fades the canvas alpha to zero before CloseView runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PearlsPeril.Events;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using Animator = UnityEngine.Animator;

namespace PearlsPeril.HOScene
{
    public class HOSceneEventRewardUIRoot : ABaseSceneRoot
    {
        /// <summary>
        /// Maps resource names to sprite names in iconLib, and both booster ids use the same icon.
        /// A non-iso reward can only be drawn if its Name is one of these keys, because any other
        /// name makes the indexer in ShowRoutine throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> ResourceMapping = new Dictionary<string, string>
        {
            {CurrencyId.IdToName(1), "SHARED-cash"},
            {CurrencyId.IdToName(0), "SHARED-coin"},
            {CurrencyId.IdToName(4), "SHARED-energy"},
            {BoosterTokenId.IdToName(1), "SHARED-unlimited-energy"},
            {BoosterTokenId.IdToName(99), "SHARED-unlimited-energy"}
        };

        public HOSceneEventRewardUIRoot()
        {
        }

        [UnityEngine.SerializeField]
        private EventNextRewardPanel nextRewardPanel = default(EventNextRewardPanel);

        [UnityEngine.SerializeField]
        private HOSceneEventRewardItemController[] rewardCards = default(HOSceneEventRewardItemController[]);

        [UnityEngine.SerializeField]
        private Image frame = default(Image);

        [UnityEngine.SerializeField]
        private Image character = default(Image);

        [UnityEngine.SerializeField]
        private Animator animator = default(Animator);

        [UnityEngine.SerializeField]
        private global::Alsanor.UguiExtensions.SpriteLibrary.NamedSpriteLibrary iconLib = default(Alsanor.UguiExtensions.SpriteLibrary.NamedSpriteLibrary);

        [UnityEngine.SerializeField]
        private CanvasGroup canvasGroup = default(CanvasGroup);

        [UnityEngine.SerializeField]
        private Button claimButton = default(Button);

        [global::Alsanor.MinMVC.Inject]
        public global::PearlsPeril.Localization.ILocalizationService localization;

        [global::Alsanor.MinMVC.Inject]
        public global::PearlsPeril.Events.EventService eventService;

        [global::Alsanor.MinMVC.Inject]
        public global::PearlsPeril.Island.IIsoLoaderService isoLoader;

        [global::Alsanor.MinMVC.Inject]
        public global::PearlsPeril.Shared.RewardService rewardService;

        protected override void Awake()
        {
            // The popup starts invisible with its animator off, so nothing shows while the cards
            // are filled. HandleBackButton also reads animator.enabled to ignore presses made
            // before the popup appears.
            this.canvasGroup.alpha = 0f;
            this.animator.enabled = false;
            base.Awake();
        }

        private void Start()
        {
            // The claim routine removes this listener, so a second click cannot start another
            // fade.
            this.claimButton.onClick.AddListener(this.ClaimAndClosePopup);
        }

        public void Show(Reward<Resource>[] rewards, Reward<Resource>[] nextRewards)
        {
            this.StartCoroutine(this.ShowRoutine(rewards, nextRewards));
        }

        private IEnumerator ShowRoutine(Reward<Resource>[] rewards, Reward<Resource>[] nextRewards)
        {
            EventBundle bundle = this.eventService.ActiveEventBundle;
            this.frame.SetSprite(bundle.GetSprite("ev-reward-popup-frame.png"));
            this.character.SetSprite(bundle.GetSprite("ev-character.png"));
            // Cards and rewards are paired by index. With 3 cards and 2 rewards, card 2 is hidden.
            // With 3 cards and 4 rewards, reward 3 gets no card but ApplyRewards still grants it.
            for (int i = 0; i < this.rewardCards.Count<HOSceneEventRewardItemController>(); i++)
            {
                HOSceneEventRewardItemController card = this.rewardCards[i];
                if (i <= rewards.Length - 1)
                {
                    Resource resource = rewards[i].Item;
                    if (resource.Type == ResourceType.IsoItem)
                    {
                        card.SetName(this.localization.GetIsoItemName(resource.Name));
                        // Each iso-item load is awaited before the next card, so sprite pairs load
                        // one at a time and the popup stays hidden until all of them finish.
                        yield return this.StartCoroutine(this.LoadSpriteRoutine(resource.Name, card));
                    }
                    else
                    {
                        card.SetName(this.localization.GetTextForResource(resource.Type, resource.Id));
                        card.SetSprite(this.iconLib.FindSprite(HOSceneEventRewardUIRoot.ResourceMapping[resource.Name]));
                    }
                    card.SetAmount(resource.Amount);
                }
                else
                {
                    card.gameObject.SetActive(false);
                }
            }
            // A null or empty nextRewards array hides the next-reward panel instead of showing an
            // empty one.
            bool showNextRewards = nextRewards != null && nextRewards.Length > 0;
            if (showNextRewards)
            {
                this.nextRewardPanel.ShowRewards(nextRewards, -1);
                this.nextRewardPanel.gameObject.SetActive(true);
            }
            else
            {
                this.nextRewardPanel.gameObject.SetActive(false);
            }
            this.canvasGroup.alpha = 1f;
            // Enabling the animator plays the reveal animation and also marks the popup as shown
            // for HandleBackButton.
            this.animator.enabled = true;
            // Rewards are granted as soon as the popup appears, so claiming or pressing back only
            // closes the view and grants nothing more.
            this.ApplyRewards(rewards);
            yield break;
        }

        private IEnumerator LoadSpriteRoutine(string spriteName, HOSceneEventRewardItemController card)
        {
            Wooroutine<SpritePair> spritesLoader = this.isoLoader.LoadSpritePair(spriteName, 0);
            yield return spritesLoader;
            card.SetSpritePair(spritesLoader.ReturnValue);
            yield break;
        }

        private void ClaimAndClosePopup()
        {
            this.StartCoroutine(this.ClaimAndClosePopupRoutine());
        }

        private IEnumerator ClaimAndClosePopupRoutine()
        {
            this.claimButton.onClick.RemoveListener(this.ClaimAndClosePopup);
            // Tweens alpha from 1 to 0 over 0.5 seconds, and the routine waits for the tween to
            // complete before CloseView runs.
            yield return DOTween.To(delegate(float a)
            {
                this.canvasGroup.alpha = a;
            }, 1f, 0f, 0.5f).WaitForCompletion();
            this.CloseView();
            yield break;
        }

        private void ApplyRewards(Reward<Resource>[] rewards)
        {
            foreach (Reward<Resource> reward in rewards)
            {
                // Each reward is passed to the reward service one by one, in array order.
                this.rewardService.GiveRewardLocally(reward);
            }
        }

        protected override void OnEnable()
        {
            // Back-button handling is only subscribed while this object is enabled.
            this.onBackButtonSignal.AddListener(new Action(this.HandleBackButton));
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            this.onBackButtonSignal.RemoveListener(new Action(this.HandleBackButton));
            base.OnDisable();
        }

        private void HandleBackButton()
        {
            // Back presses are ignored until ShowRoutine has finished and turned the animator on.
            if (!this.animator.enabled)
            {
                return;
            }
            this.StartCoroutine(this.ClaimAndClosePopupRoutine());
        }
    }
}
