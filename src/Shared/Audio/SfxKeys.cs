/*
 * Lists sound effect file names as string constants; each value is its field name with .mp3
 * appended. Name prefixes group the sounds: adv, browser, ch0, ho, iso, journal, scene_helper,
 * scenes and ui. As const fields their text is compiled into each place that uses them, so
 * changing one means rebuilding the users.
 */
namespace Shared.Audio
{
    public static class SfxKeys
    {
        public const string adv_find_coins = "adv_find_coins.mp3";
        public const string adv_item_complete = "adv_item_complete.mp3";
        public const string boost_bonus = "boost_bonus.mp3";
        public const string browser_scene_unlock = "browser_scene_unlock.mp3";
        public const string browser_start_scene = "browser_start_scene.mp3";
        public const string ch0_phone_ring = "ch0_phone_ring.mp3";
        public const string ho_badge_acquired = "ho_badge_acquired.mp3";
        public const string ho_badgesall_acquired = "ho_badgesall_acquired.mp3";
        /// <summary>
        /// The ho_click_chain keys run 1 to 12 but are declared in text order (1, 10, 11, 12, 2 and
        /// so on); nothing depends on that order, since each is read by name. Building the name
        /// from a number gives the same text as the field, for example 7 becomes
        /// ho_click_chain7.mp3; any number outside 1 to 12 names no listed file.
        /// </summary>
        public const string ho_click_chain1 = "ho_click_chain1.mp3";
        public const string ho_click_chain10 = "ho_click_chain10.mp3";
        public const string ho_click_chain11 = "ho_click_chain11.mp3";
        public const string ho_click_chain12 = "ho_click_chain12.mp3";
        public const string ho_click_chain2 = "ho_click_chain2.mp3";
        public const string ho_click_chain3 = "ho_click_chain3.mp3";
        public const string ho_click_chain4 = "ho_click_chain4.mp3";
        public const string ho_click_chain5 = "ho_click_chain5.mp3";
        public const string ho_click_chain6 = "ho_click_chain6.mp3";
        public const string ho_click_chain7 = "ho_click_chain7.mp3";
        public const string ho_click_chain8 = "ho_click_chain8.mp3";
        public const string ho_click_chain9 = "ho_click_chain9.mp3";
        public const string ho_clue_found = "ho_clue_found.mp3";
        /// <summary>
        /// Three highscore variants, chest, epic and normal, each a separate file.
        /// </summary>
        public const string ho_highscore_chest = "ho_highscore_chest.mp3";
        public const string ho_highscore_epic = "ho_highscore_epic.mp3";
        public const string ho_highscore_normal = "ho_highscore_normal.mp3";
        public const string iso_area_explore = "iso_area_explore.mp3";
        public const string iso_build_complete = "iso_build_complete.mp3";
        public const string iso_build_construct = "iso_build_construct.mp3";
        public const string iso_build_instant = "iso_build_instant.mp3";
        public const string iso_popup_unlock_scene = "iso_popup_unlock_scene.mp3";
        /// <summary>
        /// The iso resource sounds come in drop and get pairs, one pair for coins and one for
        /// prestige.
        /// </summary>
        public const string iso_resource_coins_drop = "iso_resource_coins_drop.mp3";
        public const string iso_resource_coins_get = "iso_resource_coins_get.mp3";
        public const string iso_resource_prestige_drop = "iso_resource_prestige_drop.mp3";
        public const string iso_resource_prestige_get = "iso_resource_prestige_get.mp3";
        public const string journal_cue_write = "journal_cue_write.mp3";
        public const string journal_open = "journal_open.mp3";
        public const string journal_page_flip = "journal_page_flip.mp3";
        /// <summary>
        /// One sound for each scene helper: booster, flashlight and magnifier.
        /// </summary>
        public const string scene_helper_booster = "scene_helper_booster.mp3";
        public const string scene_helper_flashlight = "scene_helper_flashlight.mp3";
        public const string scene_helper_magnifier = "scene_helper_magnifier.mp3";
        public const string scenes_boxopen = "scenes_boxopen.mp3";
        public const string scenes_camera = "scenes_camera.mp3";
        public const string scenes_cameraflash = "scenes_cameraflash.mp3";
        public const string scenes_chesspieces = "scenes_chesspieces.mp3";
        public const string scenes_cocktail = "scenes_cocktail.mp3";
        public const string scenes_coconut = "scenes_coconut.mp3";
        public const string scenes_curtainsopen = "scenes_curtainsopen.mp3";
        public const string scenes_mixer = "scenes_mixer.mp3";
        public const string scenes_opensmallbox = "scenes_opensmallbox.mp3";
        public const string scenes_parrotshuffle = "scenes_parrotshuffle.mp3";
        public const string scenes_turtlechestopen = "scenes_turtlechestopen.mp3";
        /// <summary>
        /// ui_confirmation_click is the only key with the ui prefix.
        /// </summary>
        public const string ui_confirmation_click = "ui_confirmation_click.mp3";
    }
}
