namespace PearlsPeril.VideoAds
{
	/// <summary>
	/// The video ads that earn free tournament tickets.
	/// </summary>
	public interface ITournamentVideoAdsService : IFeatureVideoAdsService
	{
	}
}
