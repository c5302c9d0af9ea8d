/*
 * Holds one integer constant, TUTORIAL_ITEM_ID, set to 25.
 */
namespace PearlsPeril.Tutorial
{
    public static class TutorialConsts
    {
        public const int TUTORIAL_ITEM_ID = 25;
    }
}
