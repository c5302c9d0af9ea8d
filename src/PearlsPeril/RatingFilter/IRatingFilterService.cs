/*
 * Declares rating-prompt control: checking, postponing and handling a postponed rating, and
 * recording the remind-me choice.
 */
namespace PearlsPeril.RatingFilter
{
    public interface IRatingFilterService
    {
        bool IsPending { get; }
        bool UsePostponedRating();
        void PostponeRating();
        bool HandlePostponedRating();
        void UpdateRatingFilterInfo(bool remindMe);
    }
}
