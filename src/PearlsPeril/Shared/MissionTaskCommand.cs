/*
 * Base for commands that perform one UI action; subclasses get the scene manager and context
 * injected and do their work in Execute.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.MinMVC;
	using Alsanor.UnityFramework;

	public abstract class MissionTaskCommand
	{
		[Inject]
		public ISceneManager sceneManager;
		
		[Inject]
		public IContext context; 
		
		public abstract void Execute();
	}
}
