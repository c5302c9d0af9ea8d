/*
 * A closed set of named launch origins; the private constructor means only these static instances
 * exist, and ToString returns each one's label.
 */
namespace PearlsPeril.Tracking {
	public sealed class AppLaunchSource {
		readonly string origin;

		AppLaunchSource(string origin) {
			this.origin = origin;
		}

		/// <summary>
		/// Returns the stored label unchanged, for example "applink" for APPLINK.
		/// </summary>
		public override string ToString() {
			return origin;
		}

		public static readonly AppLaunchSource DEFAULT = new AppLaunchSource("default");
		public static readonly AppLaunchSource LOCAL_NOTIFICATION = new AppLaunchSource("local_notification");
		public static readonly AppLaunchSource APPLINK = new AppLaunchSource("applink");
		public static readonly AppLaunchSource HELPSHIFT_CAMPAIGN = new AppLaunchSource("helpshift_campaign");
	}
}
