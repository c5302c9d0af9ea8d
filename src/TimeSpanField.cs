/// <summary>
/// This can be extended to implement more types of time fields as required, eg. year and month
/// would need to be implemented.
/// </summary>
public enum TimeSpanField { Day, Hour, Minute, Second, Millisecond };
