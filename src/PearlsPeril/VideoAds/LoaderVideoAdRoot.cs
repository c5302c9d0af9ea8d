namespace PearlsPeril.VideoAds
{
	/// <summary>
	/// The overlay shown from an ad request until the ad player is up; its spinner is scene art.
	/// </summary>
	public class LoaderVideoAdRoot : ABaseSceneRoot
	{
	}
}
