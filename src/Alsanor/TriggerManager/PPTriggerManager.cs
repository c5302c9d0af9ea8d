/*
 * Orders and runs the popup triggers attached to this game object on the island. Init injects the
 * manager, then a coroutine waits for the island UI root to finish initialising, injects every
 * trigger and hands over to the base manager's Run. The popups config decides which triggers take
 * part and in what order: each config id is looked up in MAPPING to find a trigger type. The
 * session's islandSeen flag chooses both the situation that config entries are matched against and
 * the popup limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using JetBrains.Annotations;
using Config = PearlsPeril.Config;

namespace Alsanor.TriggerManager
{
	public class PPTriggerManager : TriggerManager
	{
		[Inject, UsedImplicitly]
		public SessionService sessionService;

		[Inject, UsedImplicitly]
		public Config.IConfigService configService;

		/// <summary>
		/// The popup limit is max_popups_return once the island has been seen in this session, and
		/// max_popups_start before that.
		/// </summary>
		public override int MaxPopups
		{
			get
			{
				return sessionService.islandSeen ? GetPopupsConfig().max_popups_return : GetPopupsConfig().max_popups_start;
			}
		}

		protected Config.PopupsConfig GetPopupsConfig()
		{
			return configService.Get<Config.PopupsConfig>();
		}

		protected override ATrigger[] Triggers
		{
			get
			{
				// The list is rebuilt on every read from the attached components and the current
				// config and session state, so two reads can give different results.
				ATrigger[] triggers = GetComponents<ATrigger>();

				var config = GetPopupsConfig();
				var orderedTriggerIds = config.OrderedTriggers();
				List<ATrigger> orderedTriggers = new List<ATrigger>();
				List<ATrigger> untriggers = new List<ATrigger>();
				// Once the island has been seen, entries are matched against RETURN_TO_ISLAND,
				// otherwise against APP_START.
				var situation = sessionService.islandSeen ? Config.PopupsConfig.Situation.RETURN_TO_ISLAND : Config.PopupsConfig.Situation.APP_START;

				foreach (var triggerConfig in orderedTriggerIds)
				{
					// Config ids with no entry in MAPPING are skipped, and so are entries whose
					// type has no attached component.
					if (!MAPPING.ContainsKey(triggerConfig.id))
					{
						continue;
					}
					Type matchingTriggerType = MAPPING[triggerConfig.id];
					// Only the first component of exactly that runtime type matches, so subclasses
					// do not count. Both sales and welcome_offer map to TLOTrigger, so both ids
					// resolve to the same component.
					ATrigger matchingTrigger = triggers.FirstOrDefault(t => t.GetType() == matchingTriggerType);
					if (matchingTrigger != null)
					{
						if (triggerConfig.MatchesSituation(situation))
						{
							orderedTriggers.Add(matchingTrigger);
						}
						else
						{
							// Triggers that the config lists for another situation are collected
							// here so they can be removed from the result entirely.
							untriggers.Add(matchingTrigger);
						}
					}
				}

				// keep the triggers that are not mentioned in the config json
				ATrigger[] unorderedTriggers = triggers.Except(orderedTriggers).Except(untriggers).ToArray();

				// Triggers the config does not list come first in component order, followed by the
				// listed ones in config order. For example, components A, B and C, with C listed
				// for the current situation and B listed for another one, give [A, C].
				var allTriggers = unorderedTriggers.Concat(orderedTriggers).ToArray();

				return allTriggers;
			}
		}

#region MAPPING

		static Dictionary<string, Type> MAPPING = new Dictionary<string, Type>()
		{
			{ "merge_state",                        typeof(SelectGameStatePopupTrigger) },
			{ "purchase_success",                   typeof(PearlsPeril.Shop.Scripts.ResolvedTransactionToShowTrigger) },
			{ "iso_shop",                           typeof(IsoShopPopupTrigger) },
			{ "sales",                              typeof(PearlsPeril.Shop.TLOTrigger) },
			{ "welcome_offer",                      typeof(PearlsPeril.Shop.TLOTrigger) },
			{ "seasonal_items",                     typeof(SeasonalPopupTrigger) },
			{ "daily_puzzle",                       typeof(PearlsPeril.DailyPuzzle.DailyPuzzleTrigger) },
			{ "rating_filter",                      typeof(PearlsPeril.RatingFilter.RatingFilterTrigger) },
			{ "tutorial_inventory",                 typeof(IsoInventoryTutorialTrigger) },
			{ "iso_item_reward",                    typeof(RewardableIsoItemTrigger) },
			{ "reset_user",                         typeof(ResetPopupTrigger) },
			{ "tutorial_island",                    typeof(PearlsPeril.Tutorial.IslandTutorialTrigger) },
			{ "facebook_login",                     typeof(FacebookLoginTrigger) },
			{ "energy_purpose_pack",                typeof(PearlsPeril.Shop.EnergyPurposePackTrigger) },
			{ "notifications",                      typeof(NotificationsTrigger) },
			{ "tutorial_tournament",                typeof(PearlsPeril.Tournament.Tutorial.TournamentTutorialTrigger) },
			{ "event_started",                      typeof(EventsPopupTrigger) },
			{ "event_ended",                        typeof(EventOverPopupTrigger) },
			{ "video_intro",                        typeof(VideoAdsIntroTrigger) },
			{ "tutorial_collections",               typeof(PearlsPeril.Collections.CollectionsTutorialTrigger) },
			{ "tutorial_adventure_clubs_unlock",    typeof(PearlsPeril.AdventureClubs.Tutorial.AdventureClubsUnlockTutorialTrigger) },
			{ "ellarix",                      typeof(PearlsPeril.EllaRix.EllaRixTrigger) },
			{ "helpshift_conversation",             typeof(HelpShiftConversationTrigger) },
			{ "mobile_gifting",                     typeof(PearlsPeril.MobileGifting.MobileGiftingTrigger) },
			{ "interstitials",                      typeof(PearlsPeril.EllaRix.InterstitialTrigger) },
			{ "building_tutorial_inventory",        typeof(BuildingInventoryPopupTrigger) },
			{ "decoration_video_tutorial",          typeof(PearlsPeril.Island.WhatsNewVideoPopup.DecorationTutorialPopupTrigger) },
			{ "whats_new_popup",                    typeof(WhatsNewPopupTrigger) },
			{ "send_tournament_tickets",            typeof(PearlsPeril.Tournament.SendTournamentTicketsTrigger) },
		};

		#endregion

		/// <summary>
		/// Injection must come before the coroutine because Triggers and MaxPopups read the
		/// injected services.
		/// </summary>
		public void Init()
		{
			ContextBehaviour.Context.Inject(this);
			StartCoroutine(InitRoutine());
		}

		IEnumerator InitRoutine()
		{
			var uiRoot = sceneManager.Get<IslandUIRoot>();
			yield return uiRoot.onInitialisedSignal.Await();

			// Each trigger is injected only after the island UI root has signalled that it is
			// initialised.
			foreach (var t in Triggers)
			{
				ContextBehaviour.Context.Inject(t);
			}
			// Control passes to the base manager's Run only once every current trigger has been
			// injected.
			yield return this.Run();
		}
	}
}
