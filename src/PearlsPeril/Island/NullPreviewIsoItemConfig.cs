/*
 * A preview config with no preview kind: its type is always Undefined.
 */
namespace PearlsPeril.Island
{
	public class NullPreviewIsoItemConfig : IPreviewIsoItemConfig
	{
		public NullPreviewIsoItemConfig()
		{
			PreviewType = PreviewType.Undefined;
		}

		public PreviewType PreviewType { get; private set; }
	}
}
