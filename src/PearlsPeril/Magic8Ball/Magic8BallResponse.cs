namespace PearlsPeril.Magic8Ball
{
	/// <summary>
	/// The predictions answer: the Unix time it was made and one model per prediction name.
	/// </summary>
	public class Magic8BallResponse
	{
		public int time;
		public Magic8BallModel[] models;
	}
}
