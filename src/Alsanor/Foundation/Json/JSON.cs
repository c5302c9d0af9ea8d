/*
 * Thin Newtonsoft.Json wrapper: Deserialize uses default settings, and Serialize writes indented
 * output.
 */
using System.IO;
using Newtonsoft.Json;

namespace Alsanor.Foundation.Json
{
	public static class JSON
	{
		public static T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string Serialize(object obj, bool useTabs = true, int tabSize = 1, char tabChar = '\t')
		{
			var text = new StringWriter();
			using (var writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.Indented;
				// With useTabs the indent is one tab whatever tabSize and tabChar say; otherwise
				// tabSize 2 with ' ' gives two spaces per level.
				writer.Indentation = useTabs ? 1 : tabSize;
				writer.IndentChar = useTabs ? '\t' : tabChar;
				JsonSerializer.CreateDefault().Serialize(writer, obj);
			}
			return text.ToString();
		}
	}
}
