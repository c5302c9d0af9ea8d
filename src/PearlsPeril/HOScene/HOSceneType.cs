/*
 * Lists the HO scene modes, Default at 0, Adventure at 1 and Tournament at 2.
 */
namespace PearlsPeril.HOScene
{
    public enum HOSceneType
    {
        Default,
        Adventure,
        Tournament
    }
}
