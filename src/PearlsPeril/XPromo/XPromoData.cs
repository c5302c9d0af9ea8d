using UnityEngine;

namespace PearlsPeril.XPromo
{
	/// <summary>
	/// One cross promotion: whether its island button shows, where it sits and the store link its
	/// popup opens. A missing entry is an inactive one.
	/// </summary>
	public class XPromoData
	{
		public bool active;
		public float offset_x;
		public float offset_y;
		public string store_url;

		public bool IsActive
		{
			get { return active && !string.IsNullOrEmpty(store_url); }
		}

		public Vector2 Offset
		{
			get { return new Vector2(offset_x, offset_y); }
		}
	}
}
