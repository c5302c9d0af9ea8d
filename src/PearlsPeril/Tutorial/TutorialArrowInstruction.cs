namespace PearlsPeril.Tutorial
{
	/// <summary>
	/// Whether and how the overlay's arrow points at a highlighted element.
	/// </summary>
	public class TutorialArrowInstruction
	{
		public static readonly TutorialArrowInstruction LeftToRight = new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.LeftToRight);

		public readonly bool show;
		public readonly ArrowManager.ArrowOrientation orientation;
		public readonly bool pointToCenter;

		public TutorialArrowInstruction(bool show, ArrowManager.ArrowOrientation orientation, bool pointToCenter = true)
		{
			this.show = show;
			this.orientation = orientation;
			this.pointToCenter = pointToCenter;
		}
	}
}
