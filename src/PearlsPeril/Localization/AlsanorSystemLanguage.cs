/// <summary>
/// The languages the game knows, numbered like the engine's system language list.
/// </summary>
public enum AlsanorSystemLanguage
{
	Danish = 7,
	Dutch = 8,
	English = 10,
	French = 14,
	German = 15,
	Italian = 21,
	Japanese = 22,
	Korean = 23,
	Norwegian = 25,
	Polish = 26,
	Portuguese = 27,
	Russian = 30,
	Spanish = 34,
	Swedish = 35,
	Turkish = 37
}
