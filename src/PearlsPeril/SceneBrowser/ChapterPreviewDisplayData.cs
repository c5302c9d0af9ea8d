/*
 * Plain data for a chapter preview: a few numbers and a last-chapter flag.
 */
namespace PearlsPeril.SceneBrowser {
	public class ChapterPreviewDisplayData
	{       
		public int number;
		public int prevChapterPlayedScenes;
		public int relativePlayerPrestige;
		public int relativePrestigeToUnlock;
		public bool isLastChapter;
	}
}
