/*
 * Matches when the scene named by the criteria's custom value has already been played; any value
 * type works because ToString is used.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Shared.Matcher
{
    public class GameScenePlayedStrategy : IMatcherStrategy
    {
        public const string KEY = "game_scene_played";

        [Inject]
        public ISceneService sceneService;

        public bool IsMatch(MatcherCriteria criteria)
        {
            string sceneName = criteria.custom.value.ToString();
            return sceneService.HasPlayedScene(sceneName);
        }
    }
}
