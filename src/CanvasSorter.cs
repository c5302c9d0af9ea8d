/*
 * Gives each UI canvas a fixed sorting order chosen by where its GameObject sits in the scene
 * hierarchy. When a CanvasSorter wakes, it builds a path from the root object's name down to its
 * own name, joined by "->". It looks that path up in one static table shared by every instance and
 * writes the value into the Canvas on the same GameObject. A path missing from the table stops the
 * setup with an exception, so the canvas keeps whatever order it had.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanvasSorter : MonoBehaviour
{
    /// <summary>
    /// Keys are full hierarchy paths as built by GetFullName and must match exactly and
    /// case-sensitively, including spaces such as in "UIRoot - Settings". Values go into
    /// Canvas.sortingOrder, where a higher number draws above a lower one. Many screens share a
    /// number, for example 50, and then this table alone does not decide which of them is on top. A
    /// new screen needs its own entry here before it can wake.
    /// </summary>
    static readonly Dictionary<string, int> sortingOrders = new Dictionary<string, int>
    {
        { "IslandIsoUI->Canvas", 10 },
        { "AdvSceneUI->Canvas", 20 },
        { "HOSceneUI->Canvas", 20 },
        { "IslandUI->Canvas", 20 },
        { "FriendIslandUI->Canvas", 20 },
        { "SpeedUpConstructionUI->Canvas", 20 },
        { "IslandShop->Canvas", 30 },
        { "FeatureImparityUI->Canvas", 30 },
        { "IslandInventory->Canvas", 30 },
        { "HOScenePauseUI->Canvas", 30 },
        { "GenericConfirmDialog->Canvas", 30 },
        { "AdvSceneSkipUI->Canvas", 30 },
        { "BuildingUpgrade->Canvas", 30 },
        { "RegionUnlock->Canvas", 30 },
        { "HOSceneScoreUI->Canvas", 30 },
        { "HowToPlayPopup->Canvas", 30 },
        { "HOSceneEndScoreUI->Canvas", 35 },
        { "HOSceneEndScoreUI->CanvasBackground", 33 },
        { "SceneUnlockUI->Canvas", 40 },
        { "InventoryTutorialUI->Canvas", 40 },
        { "BuildingInventoryTutorialUI->Canvas", 40 },
        { "TapToStartPopup->Canvas", 40 },
        { "RatingUI->Canvas", 45 },
        { "HOSceneLoading->Canvas", 45 },
        { "CollectionsUI->Canvas", 45 },
        { "CollectionsRequestItemPopup->Canvas", 45 },
        { "CollectionsUnlockUI->Canvas", 50 },
        { "DailyPuzzlePopup->Canvas", 50 },
        { "CurrencyShopUI->Canvas", 50 },
        { "EnergyShopUI->Canvas", 50 },
        { "SceneBrowserInventory->Canvas", 50 },
        { "TicketShopUI->Canvas", 45 },
        { "SalesUI->Canvas", 50 },
        { "SeasonalItemsUI->Canvas", 50 },
        { "PurchaseSuccessUI->Canvas", 55 },
        { "TLOPurchaseSuccessUI->Canvas", 50 },
        { "OutOfCurrencyUI->Canvas", 50 },
        { "PurposePackUI->Canvas", 50 },
        { "MissionsUI->Canvas", 50 },
        { "VideoAdsUI->Canvas", 50 },
        { "AchievementsUI->Canvas", 50 },
        { "MultiFriendSelectorUI->Canvas", 60 },
        { "ResetUI->Canvas", 60 },
        { "PuzzleRewardUI->Canvas", 60 },
        { "PuzzleSpecialRewardUI->Canvas", 60 },
        { "UIRoot - Settings->Canvas", 60 },
        { "FbLoginUI->Canvas", 60 },
        { "PaymentError->Canvas", 70 },
        { "SettingsUI->Canvas", 70 },
        { "RewardableIsoItemUI->Canvas", 80 },
        { "SelectGameStatePopup->Canvas", 80 },
        { "FriendsVisitingPopup->Canvas", 80 },
        { "LoaderSceneUI->Canvas", 85 },
        { "FriendsVisitingAnimation->Canvas", 90 },
        { "Login->Canvas",90 },
        { "TutorialOverlay->Canvas", 90 },
        { "DebugMenu->Canvas", 150 },
        { "UIRoot - QuitGame->Canvas", 190 },
        { "ForceUpdateUI->Canvas", 197 },
        { "Maintenance->Canvas", 198 },
        { "DevOverlay->DownloadIndicator", 200 },
        { "DevOverlay->VersionNumber", 200 },

        { "EventsMainPopup->Canvas", 1000 },
        { "SimpleTutorialOverlay->Canvas", 1001 },
        { "HOSceneEventFoundUI->Canvas", 1002 },
        { "HOSceneEventRewardUI->Canvas", 1003 },
        { "EventOverPopup->Canvas", 80 },
     
        { "QuitGameUI->Canvas", 2000 },
        { "GenericNotificationPopup->Canvas", 2000 },
        { "ErrorUI->Canvas", 2001 },

        { "TournamentUI->Canvas", 40 },
        { "TournamentHOSceneUI->Canvas", 20 },
        { "TournamentUnlockUI->Canvas", 50 },
        { "TournamentRewardsUI->Canvas", 50 },
        { "TournamentHOScene->Canvas", 50 },

        { "MobileGiftingPopup->Canvas", 50 },

        { "AdventureClubsUI->Canvas", 45 },
        { "AdventureClubsUnlockUI->Canvas", 50 },
        { "AdventureClubsWelcomeUI->Canvas", 70 },
        { "AdventureClubsFacebookConnectUI->Canvas", 60 },
        { "AdventureClubsClubStartedPopupUnlockUI->Canvas", 60 },
        { "AdventureClubsProfilePopupUI->Canvas", 60},
        { "AdventureClubsGenericDialoguePopupUI->Canvas", 70 },
        { "AdventureClubsRequestDialoguePopupUI->Canvas", 70 },
        { "AdventureClubsMFSUI->Canvas", 60 },
        { "AdventureClubsInboxUI->Canvas", 60 },
        { "AdventureClubsClubSettingsPopupUI->Canvas", 70 },
        { "AdventureClubsNewQuestAvailablePopup->Canvas", 50 },
        { "AdventureClubsWeeklyRewardPopup->Canvas", 50 },
        { "AdventureClubsWeeklyQuestUnlockedPopup->Canvas", 50 },
        { "AdventureClubsMysteryGiftUI->Canvas", 60 },
        { "AdventureClubsProgressionBarTooltipsUI->Canvas", 60 },
        { "AdventureClubsISORewardUI->Canvas", 60 },
        { "AdventureClubsProgressionRewardUI->Canvas", 60 },
        { "TeaserPopup->Canvas", 50},
        { "WhatsNewPopup->Canvas", 2000},
        { "DecorationTutorialVideoPopup->Canvas", 2000},
        { "NewSettingsUI->Canvas", 30},
        { "InvalidGiftReceiptPopup->Canvas", 50},
        { "VideoAdsPlayer->Canvas", 1000},
        { "NotificationsInboxPopup->Canvas", 50},
        { "XPromoPopup->Canvas", 100},
        { "DailyDealPurchaseSuccessUI->Canvas", 100},
        { "DialogueCutScene->Canvas", 1004},
        { "IslandExpansionPopupUI->Canvas", 1004 },
        { "LoaderVideoAd->Canvas",  2000 },
        { "BoosterTokenVideoAdsPopup->Canvas", 60}
    };


    /// <summary>
    /// Runs once, when the object is first activated, so the names of the object and all its
    /// ancestors must be final by then; renaming or reparenting afterwards does not change the
    /// order.
    /// </summary>
    void Awake()
    {
        string fullName = GetFullName();

        // The exception text quotes a ready table line for the missing path with the order 1000
        // filled in, and it ends Awake before the canvas is touched.
        if (!sortingOrders.ContainsKey(fullName))
        {
            throw new System.NotImplementedException("CanvasSorter doesn't have a definition for: { \"" + fullName + "\", 1000 },");
        }

        Canvas canvas = GetComponent<Canvas>();
        // Needs a Canvas on this same GameObject. The order is written first, then the canvas is
        // disabled and enabled again straight away, which leaves it enabled whatever its earlier
        // state was.
        canvas.sortingOrder = sortingOrders[fullName];
        canvas.enabled = false;
        canvas.enabled = true;
    }

    /// <summary>
    /// Walks up the parent chain, putting each ancestor's name in front. Example: an object
    /// "Canvas" whose parent "IslandShop" has no parent gives "IslandShop-&gt;Canvas", which looks
    /// up 30; under a further root "Root" it would be "Root-&gt;IslandShop-&gt;Canvas", which needs
    /// its own entry.
    /// </summary>
    string GetFullName()
    {
        string result = name;
        Transform currentTransform = transform;

        // The assignment inside the test moves one level up before each check, so the loop ends
        // once the root's name is added; a root object returns just its own name.
        while ((currentTransform = currentTransform.parent) != null)
        {
            result = currentTransform.name + "->" + result;
        }

        return result;
    }
}
