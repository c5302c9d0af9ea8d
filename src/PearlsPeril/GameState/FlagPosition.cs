/*
 * Lists named flag positions with fixed values 0 to 12; the enum has no access modifier, so it is
 * internal to its assembly.
 */
namespace PearlsPeril.GameState
{
    enum FlagPosition
    {
        none = 0,
        tournament = 1,
        taken = 2,
        js_cross_promo = 3,
        inventory_tutorial_done = 4,
        vip = 5,
        tournament_unlock = 6,
        families_tutorial_done = 7,
        blocked_from_families = 8,
        teo_free_refill_received = 9,
        new_island_regions_done = 10,
        building_inventory_tutorial = 11,
        deco_lite_tutorial_done = 12
    }
}
