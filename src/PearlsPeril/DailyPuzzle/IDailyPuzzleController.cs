/*
 * Declares showing the daily puzzle as an IEnumerator coroutine and refreshing its model.
 */
namespace PearlsPeril.DailyPuzzle
{
    using System.Collections;
        
    public interface IDailyPuzzleController
    {
        IEnumerator Show();
        void UpdateModel();
    }
}
