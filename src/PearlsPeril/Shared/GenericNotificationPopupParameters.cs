/*
 * Plain data holder for a notification window's texts, display mode and button colors, all kept in
 * public fields.
 */
namespace PearlsPeril.Shared
{
	public class GenericNotificationPopupParameters
	{
		public enum WindowMode
		{
			Popup = 0,
			Dialog,
		}

		public enum ButtonColor
		{
			Green = 0,
			Red,
			White,
		}

		public string titleText;
		public string bodyText;
		public string leftButtonText;
		public string rightButtonText;
		public WindowMode windowMode;
		public ButtonColor leftButtonColor;
		public ButtonColor rightButtonColor;

		/// <summary>
		/// Button colors are not set here, so both stay Green, the zero value, unless assigned
		/// afterwards.
		/// </summary>
		public GenericNotificationPopupParameters(string titleText, string bodyText, string leftButtonText, string rightButtonText = null, WindowMode windowMode = WindowMode.Popup)
		{
			this.titleText = titleText;
			this.bodyText = bodyText;
			this.leftButtonText = leftButtonText;
			this.rightButtonText = rightButtonText;
			this.windowMode = windowMode;
		}
	}
}
