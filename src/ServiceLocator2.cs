/// <summary>
/// Declares no members; all behaviour comes from Alsanor.UnityFramework.ServiceLocator2.
/// </summary>
public class ServiceLocator2 : Alsanor.UnityFramework.ServiceLocator2
{
}
