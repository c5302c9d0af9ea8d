/*
 * A preview config whose type is whatever the caller passes in, with no further data.
 */
namespace PearlsPeril.Island
{
	public class PreviewIsoItemConfig : IPreviewIsoItemConfig
	{
		public PreviewIsoItemConfig(PreviewType previewType)
		{
			PreviewType = previewType;
		}

		public PreviewType PreviewType { get; private set; }
	}
}
