/*
 * A plain data holder with one public array of chapter integers.
 */
namespace PearlsPeril.Config
{
    public class RatingFilterConfig
    {
        public int[] chapters;
    }
}
