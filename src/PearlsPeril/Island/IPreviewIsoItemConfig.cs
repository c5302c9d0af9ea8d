/*
 * Declares config that reports which PreviewType an item preview uses.
 */
namespace PearlsPeril.Island
{
    public interface IPreviewIsoItemConfig
    {
        PreviewType PreviewType { get; }
    }
}
