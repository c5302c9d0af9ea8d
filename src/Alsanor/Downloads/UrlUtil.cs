/*
 * Joins a base URL and path segments with one slash between them; for example, ("a/", "/b", "c")
 * gives "a/b/c".
 */
namespace Alsanor.Downloads
{
	public static class UrlUtil
	{
		public static string Combine (string baseUrl, params string[] pathSegements)
		{
			string url = baseUrl ?? string.Empty;

			if (pathSegements != null) {
				for (int i = 0; i < pathSegements.Length; i++) {
					if (!url.EndsWith ("/")) {
						url += "/";
					}

					// A null segment adds nothing, but the slash before it has already been
					// appended.
					if (pathSegements [i] != null) {
						url += pathSegements [i].TrimStart ('/');
					}
				}
			}

			return url;
		}
	}
}
