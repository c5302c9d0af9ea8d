/*
 * Gathers the string keys for tracking calls as public constants in one static class, so callers
 * pick a named field instead of typing the text. Each value has the form category__event, with a
 * double underscore between the two parts; category and event names themselves use only single
 * underscores. Keys that end right after the separator carry a category with an empty event part.
 * Every value matches its field name, except five whose letter case differs, and no two values are
 * the same. The class holds no state and no methods, so nothing here depends on call order.
 */
namespace PearlsPeril.Tracking
{
    /// <summary>
    /// Because these fields are const, their text is compiled into every place that uses them; code
    /// in another assembly keeps the old text until it is rebuilt, so changing a value means
    /// recompiling all users. Events sent after such a change also carry the new text, not the old
    /// one, so the two never match.
    /// </summary>
    public static class TrackingCallKeys {
        /// <summary>
        /// A bare category: the value stops at the separator, and the field name keeps the same two
        /// trailing underscores.
        /// </summary>
        public const string achievements__ = "achievements__";

        /// <summary>
        /// Ad keys are all full category and event pairs: the video ad steps (requested, started,
        /// finished, finished_unexpected, unavailable), watch_ad, interstitial open and close, and
        /// two failure keys for request and native errors.
        /// </summary>
        public const string ads__videoad_started = "ads__videoad_started";
        public const string ads__videoad_finished = "ads__videoad_finished";
        public const string ads__videoad_finished_unexpected = "ads__videoad_finished_unexpected";
        public const string ads__watch_ad = "ads__watch_ad"; 
        public const string ads__interstitial_open = "ads__interstitial_open";
        public const string ads__request_failure = "ads__request_failure";
        public const string ads__native_error = "ads__native_error";
        public const string ads__interstitial_close = "ads__interstitial_close";
        public const string ads__videoad_requested = "ads__videoad_requested";
        public const string ads__videoad_unavailable = "ads__videoad_unavailable";

        /// <summary>
        /// Three separate outcomes of the rating prompt (yes, close, no); each is its own value, so
        /// a count for one says nothing about the others.
        /// </summary>
        public const string app_rating__yes = "app_rating__yes";
        public const string app_rating__close = "app_rating__close";
        public const string app_rating__no = "app_rating__no";

        /// <summary>
        /// Most keys from here to fb_login__ are bare categories; events__ and events_m__ are
        /// different categories, because the whole text before the double underscore differs.
        /// </summary>
        public const string badge_earned__ = "badge_earned__";
        public const string building_step__ = "building_step__";
        public const string chapter_unlock__ = "chapter_unlock__";
        public const string collection_completed__ = "collection_completed__";
        /// <summary>
        /// Unlike its neighbours, daily_puzzle has full pairs for its two end states, aborted and
        /// finished.
        /// </summary>
        public const string daily_puzzle__aborted = "daily_puzzle__aborted";
        public const string daily_puzzle__finished = "daily_puzzle__finished";
        public const string err__ = "err__";
        public const string events__ = "events__";
        public const string events_m__ = "events_m__";
        public const string fb_login__ = "fb_login__";

        /// <summary>
        /// Declaration order has no meaning to the compiler; each funnel key is reached only
        /// through its field name, so moving lines around changes nothing at runtime.
        /// </summary>
        public const string funnel__show_login_screen = "funnel__show_login_screen";
        public const string funnel__loginscreen_fb = "funnel__loginscreen_fb";
        public const string funnel__loginscreen_non_fb = "funnel__loginscreen_non_fb";
        public const string funnel__preloading_done = "funnel__preloading_done";
        public const string funnel__chapter_zero_intro_start = "funnel__chapter_zero_intro_start";
        public const string funnel__chapter_zero_intro_end = "funnel__chapter_zero_intro_end";
        /// <summary>
        /// click_on_the_telegram and click_the_telegram are two distinct values, so an event sent
        /// under one is never counted under the other.
        /// </summary>
        public const string funnel__click_on_the_telegram = "funnel__click_on_the_telegram";
        public const string funnel__click_the_telegram = "funnel__click_the_telegram";
        /// <summary>
        /// The two letter opener pieces are numbered 1 and 2 in the text itself; the digit is part
        /// of the key.
        /// </summary>
        public const string funnel__letter_opener_piece_1 = "funnel__letter_opener_piece_1";
        public const string funnel__letter_opener_piece_2 = "funnel__letter_opener_piece_2";
        public const string funnel__click_letter_opener = "funnel__click_letter_opener";
        public const string funnel__click_envelope = "funnel__click_envelope";
        public const string funnel__click_to_close_envelope = "funnel__click_to_close_envelope";
        public const string funnel__click_on_the_phone = "funnel__click_on_the_phone";
        /// <summary>
        /// The four phone dialog keys differ only in the trailing digit, 1 to 4; no key for a fifth
        /// step exists.
        /// </summary>
        public const string funnel__phone_call_dialog_1 = "funnel__phone_call_dialog_1";
        public const string funnel__phone_call_dialog_2 = "funnel__phone_call_dialog_2";
        public const string funnel__phone_call_dialog_3 = "funnel__phone_call_dialog_3";
        public const string funnel__phone_call_dialog_4 = "funnel__phone_call_dialog_4";
        public const string funnel__click_on_journal_continue_1 = "funnel__click_on_journal_continue_1";
        public const string funnel__click_on_journal_continue_2 = "funnel__click_on_journal_continue_2";
        /// <summary>
        /// The value keeps capitals (Start_Southport_Dialog) that the lowercase field name lacks;
        /// C# string equality is case-sensitive by default, so this text does not equal
        /// funnel__start_southport_dialog.
        /// </summary>
        public const string funnel__start_southport_dialog = "funnel__Start_Southport_Dialog";
        public const string funnel__end_movie = "funnel__end_movie";
        public const string funnel__play_the_beach = "funnel__play_the_beach";
        public const string funnel__use_hint = "funnel__use_hint";
        /// <summary>
        /// The beach set runs item_found 1 to 8, then clue_found, journal_continue_clicked and
        /// scene_complete; the entrance set below follows the same shape.
        /// </summary>
        public const string funnel__beach_item_found_1 = "funnel__beach_item_found_1";
        public const string funnel__beach_item_found_2 = "funnel__beach_item_found_2";
        public const string funnel__beach_item_found_3 = "funnel__beach_item_found_3";
        public const string funnel__beach_item_found_4 = "funnel__beach_item_found_4";
        public const string funnel__beach_item_found_5 = "funnel__beach_item_found_5";
        public const string funnel__beach_item_found_6 = "funnel__beach_item_found_6";
        public const string funnel__beach_item_found_7 = "funnel__beach_item_found_7";
        public const string funnel__beach_item_found_8 = "funnel__beach_item_found_8";
        public const string funnel__beach_clue_found = "funnel__beach_clue_found";
        public const string funnel__beach_journal_continue_clicked = "funnel__beach_journal_continue_clicked";
        public const string funnel__beach_scene_complete = "funnel__beach_scene_complete";
        public const string funnel__play_the_entrance = "funnel__play_the_entrance";
        /// <summary>
        /// Entrance item keys use the short ent_ form, while the clue, journal and completion keys
        /// after them spell out entrance_, so the two groups share no text start beyond funnel__.
        /// </summary>
        public const string funnel__ent_item_found_1 = "funnel__ent_item_found_1";
        public const string funnel__ent_item_found_2 = "funnel__ent_item_found_2";
        public const string funnel__ent_item_found_3 = "funnel__ent_item_found_3";
        public const string funnel__ent_item_found_4 = "funnel__ent_item_found_4";
        public const string funnel__ent_item_found_5 = "funnel__ent_item_found_5";
        public const string funnel__ent_item_found_6 = "funnel__ent_item_found_6";
        public const string funnel__ent_item_found_7 = "funnel__ent_item_found_7";
        public const string funnel__ent_item_found_8 = "funnel__ent_item_found_8";
        public const string funnel__entrance_clue_found = "funnel__entrance_clue_found";
        public const string funnel__entrance_journal_continue_clicked = "funnel__entrance_journal_continue_clicked";
        public const string funnel__entrance_scene_complete = "funnel__entrance_scene_complete";
        /// <summary>
        /// Several keys end in the digit 2 (close_highscore_screen2, open_the_shop2,
        /// open_scenebrowser2); the digit is part of the text, and no unnumbered funnel version of
        /// these keys exists in this class.
        /// </summary>
        public const string funnel__close_highscore_screen2 = "funnel__close_highscore_screen2";
        public const string funnel__unlock_scene_popup_close = "funnel__unlock_scene_popup_close";
        public const string funnel__open_the_shop2 = "funnel__open_the_shop2";
        public const string funnel__buy_building = "funnel__buy_building";
        public const string funnel__place_building = "funnel__place_building";
        public const string funnel__open_building_materials = "funnel__open_building_materials";
        public const string funnel__complete_building = "funnel__complete_building";
        public const string funnel__speed_up_building = "funnel__speed_up_building";
        public const string funnel__open_scenebrowser2 = "funnel__open_scenebrowser2";
        public const string funnel__boostrap_start = "funnel__boostrap_start";
        public const string funnel__bootstrap_done = "funnel__bootstrap_done";
        public const string funnel__island_loading_done = "funnel__island_loading_done";
        public const string funnel__adjust_sdk_initialised = "funnel__adjust_sdk_initialised";

        /// <summary>
        /// inbox__ stands alone as a bare category while inbox__push_message adds an event to the
        /// same category, so both values start with the same text.
        /// </summary>
        public const string gifting__ = "gifting__";
        public const string inbox__ = "inbox__";
        public const string inbox__push_message = "inbox__push_message";
        /// <summary>
        /// Two outcomes under the inr category, accept and reject, each a full pair.
        /// </summary>
        public const string inr__accept = "inr__accept";
        public const string inr__reject = "inr__reject";
        public const string ins__ = "ins__";
        public const string loading_error__ = "loading_error__";
        public const string notifications__clicked = "notifications__clicked";
        /// <summary>
        /// og_create and og_response both have played and found events; only og_response also has
        /// unlock.
        /// </summary>
        public const string og_create__played = "og_create__played";
        public const string og_create__found = "og_create__found";
        public const string og_response__played = "og_response__played";
        public const string og_response__found = "og_response__found";
        public const string og_response__unlock = "og_response__unlock";
        public const string open_achievements__ = "open_achievements__";
        public const string pay__ = "pay__";
        /// <summary>
        /// payment_details holds open and close pairs for the cash, coins, energy and dd screens,
        /// the purchase steps click_on_buy and initiated_payment, the cancel, fail and success
        /// outcomes, plus a bare payment_details__ key further down.
        /// </summary>
        public const string payment_details__open_shop_cash = "payment_details__open_shop_cash";
        public const string payment_details__close_shop_cash = "payment_details__close_shop_cash";
        public const string payment_details__open_shop_coins = "payment_details__open_shop_coins";
        public const string payment_details__close_shop_coins = "payment_details__close_shop_coins";
        public const string payment_details__open_energy_popup = "payment_details__open_energy_popup";
        public const string payment_details__close_energy_popup = "payment_details__close_energy_popup";
        public const string payment_details__click_on_buy = "payment_details__click_on_buy";
        public const string payment_details__cancel_payment = "payment_details__cancel_payment";
        public const string payment_details__fail_payment = "payment_details__fail_payment";
        public const string payment_details__success_payment = "payment_details__success_payment";
        public const string payment_details__store_init_failed = "payment_details__store_init_failed";
        public const string payment_details__ = "payment_details__";
        public const string payment_details__initiated_payment = "payment_details__initiated_payment";
        public const string payment_details__open_shop_dd = "payment_details__open_shop_dd";
        public const string payment_details__close_shop_dd = "payment_details__close_shop_dd";
        public const string payment_details__from_gazette = "payment_details__from_gazette";

        public const string pgr__ = "pgr__";
        public const string purchases__ = "purchases__";
        /// <summary>
        /// The puzzle keys cover three steps in one category: unlock, start and finish.
        /// </summary>
        public const string puzzle__unlock_puzzle = "puzzle__unlock_puzzle";
        public const string puzzle__start_puzzle = "puzzle__start_puzzle";
        public const string puzzle__finish_puzzle = "puzzle__finish_puzzle";
        /// <summary>
        /// scene_start__, scene_end__ and scene_unlock__ are bare categories, as is
        /// tournament_scene_end__ further down; that one is a separate category from scene_end__
        /// because its whole text before the separator differs.
        /// </summary>
        public const string region_unlock__ = "region_unlock__";
        public const string report_family__ = "report_family__";
        public const string scene_end__ = "scene_end__";
        public const string scene_start__ = "scene_start__";
        public const string scene_unlock__ = "scene_unlock__";

        /// <summary>
        /// sessions__ sits beside session_start and session_end in the same category; the three
        /// values are distinct.
        /// </summary>
        public const string sessions__session_end = "sessions__session_end";
        public const string sessions__session_start = "sessions__session_start";
        public const string sessions__ = "sessions__";

        /// <summary>
        /// Three merge outcomes under state_merge: merge_d, merge_fb and merge_cancel.
        /// </summary>
        public const string state_merge__merge_d = "state_merge__merge_d";
        public const string state_merge__merge_fb = "state_merge__merge_fb";
        public const string state_merge__merge_cancel = "state_merge__merge_cancel";
        public const string tournament__ = "tournament__";
        public const string tournament_scene_end__ = "tournament_scene_end__";

        /// <summary>
        /// Many ui_usage keys come in open and close or show and close pairs, for example
        /// open_ooc_popup with close_ooc_popup and daily_ads_open with daily_ads_close;
        /// iso_open_ads pairs with close_ads, which has no iso_ part.
        /// </summary>
        public const string ui_usage__iso_open_scenebrowser = "ui_usage__iso_open_scenebrowser";
        public const string ui_usage__open_shop_ui = "ui_usage__open_shop_ui";
        public const string ui_usage__open_store = "ui_usage__open_store";
        public const string ui_usage__iso_open_friendsbar = "ui_usage__iso_open_friendsbar";
        public const string ui_usage__achievements_opened = "ui_usage__achievements_opened";
        public const string ui_usage__iso_open_mfs = "ui_usage__iso_open_mfs";
        public const string ui_usage__inbox_closed = "ui_usage__inbox_closed";
        public const string ui_usage__iso_open_daily_puzzle = "ui_usage__iso_open_daily_puzzle";
        public const string ui_usage__iso_open_journal = "ui_usage__iso_open_journal";
        public const string ui_usage__show_inventory = "ui_usage__show_inventory";
        public const string ui_usage__start_daily_puzzle = "ui_usage__start_daily_puzzle";
        public const string ui_usage__iso_open_settings = "ui_usage__iso_open_settings";
        public const string ui_usage__open_missions = "ui_usage__open_missions";
        public const string ui_usage__iso_open_ads = "ui_usage__iso_open_ads";
        public const string ui_usage__close_ads = "ui_usage__close_ads";
        /// <summary>
        /// The reset keys cover opening the reset screen, then a close or a reset choice on both
        /// the main and the confirmation step, four outcomes in all.
        /// </summary>
        public const string ui_usage__iso_open_reset = "ui_usage__iso_open_reset";
        public const string ui_usage__reset_main_close = "ui_usage__reset_main_close";
        public const string ui_usage__reset_main_reset = "ui_usage__reset_main_reset";
        public const string ui_usage__reset_conf_close = "ui_usage__reset_conf_close";
        public const string ui_usage__reset_conf_reset = "ui_usage__reset_conf_reset";
        public const string ui_usage__achievements_count = "ui_usage__achievements_count";
        public const string ui_usage__visit_friends_fb = "ui_usage__visit_friends_fb";
        public const string ui_usage__show_ppp_start = "ui_usage__show_ppp_start";
        /// <summary>
        /// Collections keys split the screen openings (normal, delivery, unlock) from the actions
        /// inside it (get item open and close, delivery, ask friends).
        /// </summary>
        public const string ui_usage__collections_open_normal = "ui_usage__collections_open_normal";
        public const string ui_usage__collections_open_delivery = "ui_usage__collections_open_delivery";
        public const string ui_usage__collections_open_unlock = "ui_usage__collections_open_unlock";
        public const string ui_usage__collections_get_item_open = "ui_usage__collections_get_item_open";
        public const string ui_usage__collections_get_item_close = "ui_usage__collections_get_item_close";
        public const string ui_usage__collections_delivery = "ui_usage__collections_delivery";
        public const string ui_usage__collections_ask_friends = "ui_usage__collections_ask_friends";
        /// <summary>
        /// These four values keep mixed-case event text (EventHasEllaRixButton, EventShowEllaRix,
        /// EventButtonBack, EventApplicationClosed) while the field names are lowercase, so the
        /// exact text cannot be read off the field name.
        /// </summary>
        public const string ui_usage__eventhasellarixbutton = "ui_usage__EventHasEllaRixButton";
        public const string ui_usage__eventshowellarix = "ui_usage__EventShowEllaRix";
        public const string ui_usage__eventbuttonback = "ui_usage__EventButtonBack";
        public const string ui_usage__eventapplicationclosed = "ui_usage__EventApplicationClosed";
        public const string ui_usage__sell = "ui_usage__sell";
        public const string ui_usage__bundle_open = "ui_usage__bundle_open";
        public const string ui_usage__fb_switch_user = "ui_usage__fb_switch_user";
        public const string ui_usage__iso_open_achievement = "ui_usage__iso_open_achievement";
        /// <summary>
        /// loginscreen_fb and loginscreen_non_fb also exist under funnel; the category makes these
        /// two different values from those.
        /// </summary>
        public const string ui_usage__loginscreen_fb = "ui_usage__loginscreen_fb";
        public const string ui_usage__loginscreen_non_fb = "ui_usage__loginscreen_non_fb";
        /// <summary>
        /// The families screen keys open a tab or detail view, and the tlq_forward keys record a
        /// jump from there to collections, scene browser, shop, tournament or mfs.
        /// </summary>
        public const string ui_usage__events_open_hs = "ui_usage__events_open_hs";
        public const string ui_usage__events_open_iso = "ui_usage__events_open_iso";
        public const string ui_usage__families_open_unlock = "ui_usage__families_open_unlock";
        public const string ui_usage__families_open_community = "ui_usage__families_open_community";
        public const string ui_usage__families_open_challenges = "ui_usage__families_open_challenges";
        public const string ui_usage__families_open_chat = "ui_usage__families_open_chat";
        public const string ui_usage__families_open_details_other = "ui_usage__families_open_details_other";
        public const string ui_usage__families_open_details_own = "ui_usage__families_open_details_own";
        public const string ui_usage__families_tlq_forward_to_collections = "ui_usage__families_tlq_forward_to_collections";
        public const string ui_usage__families_tlq_forward_to_scene_browser = "ui_usage__families_tlq_forward_to_scene_browser";
        public const string ui_usage__families_tlq_forward_to_shop = "ui_usage__families_tlq_forward_to_shop";
        public const string ui_usage__families_tlq_forward_to_tournament = "ui_usage__families_tlq_forward_to_tournament";
        public const string ui_usage__families_tlq_forward_to_mfs = "ui_usage__families_tlq_forward_to_mfs";
        public const string ui_usage__show_news = "ui_usage__show_news";
        public const string ui_usage__open_inbox_messages = "ui_usage__open_inbox_messages";
        public const string ui_usage__show_requests = "ui_usage__show_requests";
        public const string ui_usage__show_inbox_mfs = "ui_usage__show_inbox_mfs";
        public const string ui_usage__open_woogagame = "ui_usage__open_woogagame";
        public const string ui_usage__open_ooc_popup = "ui_usage__open_ooc_popup";
        public const string ui_usage__close_ooc_popup = "ui_usage__close_ooc_popup";
        public const string ui_usage__show_deco_tutorial = "ui_usage__show_deco_tutorial";
        public const string ui_usage__close_deco_tutorial = "ui_usage__close_deco_tutorial";
        /// <summary>
        /// Promo keys have two opening events, open_promo and open_promo_call, alongside
        /// close_promo and play_promo.
        /// </summary>
        public const string ui_usage__iso_open_promo = "ui_usage__iso_open_promo";
        public const string ui_usage__iso_open_promo_call = "ui_usage__iso_open_promo_call";
        public const string ui_usage__iso_close_promo = "ui_usage__iso_close_promo";
        public const string ui_usage__iso_play_promo = "ui_usage__iso_play_promo";
        public const string ui_usage__open_dd = "ui_usage__open_dd";
        public const string ui_usage__close_dd = "ui_usage__close_dd";
        /// <summary>
        /// The daily ads keys record an error as well as the open and close of that screen.
        /// </summary>
        public const string ui_usage__daily_ads_error = "ui_usage__daily_ads_error";
        public const string ui_usage__daily_ads_open = "ui_usage__daily_ads_open";
        public const string ui_usage__daily_ads_close = "ui_usage__daily_ads_close";
        
        /// <summary>
        /// challenge_complete__ and task_complete__ are bare categories, with nothing after the
        /// separator.
        /// </summary>
        public const string challenge_complete__ = "challenge_complete__";
        public const string task_complete__ = "task_complete__";
        /// <summary>
        /// The families keys are full pairs covering joining (request, success, failure, reject,
        /// joins), leaving as head or member, creation, disowning, head acceptance, invite
        /// rejection and new quests.
        /// </summary>
        public const string families__join_success = "families__join_success";
        public const string families__join_failure = "families__join_failure";
        public const string families__join_request = "families__join_request";
        public const string families__joins = "families__joins";
        public const string families__leave_head = "families__leave_head";
        public const string families__head_accepts = "families__head_accepts";
        public const string families__join_reject = "families__join_reject";
        public const string families__create = "families__create";
        public const string families__disowned = "families__disowned";
        public const string families__new_quest = "families__new_quest";
        public const string families__invite_reject = "families__invite_reject";
        public const string families__leave_member = "families__leave_member";
        /// <summary>
        /// The last key is again a bare category, ending right after the separator.
        /// </summary>
        public const string booster_activation__ = "booster_activation__";
    }
}
