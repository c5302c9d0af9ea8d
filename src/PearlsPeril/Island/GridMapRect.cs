/*
 * Integer grid rectangle whose Contains includes x and y but excludes x + width and y + height, so
 * (0,0,2,2) holds (1,1) but not (2,1).
 */
namespace PearlsPeril.Island
{
	public struct GridMapRect
	{
		public readonly int x;
		public readonly int y;
		public readonly int width;
		public readonly int height;

		public GridMapRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public bool Contains(IntVector2 point)
		{
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}
	}
}
