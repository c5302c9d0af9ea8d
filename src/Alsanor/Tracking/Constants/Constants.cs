namespace Alsanor.Tracking.Constants {

  /// <summary>
  /// Values are short codes unlike the names, for example SESSION_END is "send" and SESSION_START
  /// is "pgr". Search by value as well as by name.
  /// </summary>
  public static class CallId {
	public const string APP_INSTALL = "apa";
	public const string SESSION_START = "pgr";
	public const string SESSION_END = "send";
	public const string ROUND_START = "sor";
	public const string ROUND_END = "eor";
	public const string EVENT = "event";
	public const string FUNNEL_STEP = "funnel";
	public const string HARD_CURRENCY_TRANSACTION = "hact";
	public const string DERIVED_ATTRIBUTION = "macd";
	public const string SDK_USAGE = "sdkuse";
  }

  /// <summary>
  /// Each host value ends in the path "/w", so it is more than a bare hostname and should be used
  /// whole.
  /// </summary>
  public static class HostId {
    ///<summary>
    ///This is the test only static host. Only use it for unit tests or test code.
    ///See usage in TestBase in Unity3DPak.
    ///</summary>
	public const string TEST = "test.tracking.example/w";

    ///<summary>
    ///This is the prototype mode static host: please do not hard code this value anywhere but in Prototype Configurator Bundles.
    ///Only our bundles should ever track against this service
    ///</summary>
	public const string PROTOTYPE = "prot.tracking.example/w";

    ///<summary>
    ///This is the universal client side host - signed with a project token only.
    ///It's appropriate for all games all over Alsanor.
    ///When you check this in, make sure to replace the {{hostid}} with a proper hostId from all existing ones,
    ///That matches your games.
    ///</summary>
	public const string CLIENT_SIDE = "sdk.tracking.example/w";
  }

}
