/*
 * A do-nothing IRatingFilterService: all three boolean members always return false, and
 * PostponeRating and UpdateRatingFilterInfo are empty.
 */
namespace PearlsPeril.RatingFilter
{
    public class DummyRatingFilterService : IRatingFilterService
    {
        public bool IsPending
        {
            get { return false; }
        }

        public bool UsePostponedRating()
        {
            return false;
        }

        public void PostponeRating()
        {
        }

        public bool HandlePostponedRating()
        {
            return false;
        }

        public void UpdateRatingFilterInfo(bool remindMe)
        {
        }
    }
}
