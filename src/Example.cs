using UnityEngine;
using Alsanor.Notifications;
using UnityEngine.UI;
using System;

public class Example : MonoBehaviour
{
	// Buttons
	[SerializeField] private Button scheduleButton;
	[SerializeField] private Button cancelButton;
	[SerializeField] private Button cancelAllButton;
	[SerializeField] private Button clearAllButton;

	// Input Fields
	[SerializeField] private InputField titleField;
	[SerializeField] private InputField bodyField;
	[SerializeField] private InputField secondsField;
	[SerializeField] private InputField cancelIdField;
	[SerializeField] private InputField idField;
	
	// Text for extra user info
	[SerializeField] private Text userInfoText;
	
	/// <summary>
	/// The button and field references must be set in the Inspector, as Awake uses them without
	/// null checks.
	/// </summary>
	private void Awake() {
		// Button callbacks
		scheduleButton.onClick.AddListener(ScheduleNotification);
		cancelButton.onClick.AddListener(CancelNotification);
		cancelAllButton.onClick.AddListener(CancelAllNotifications);
		clearAllButton.onClick.AddListener(ClearAllNotifications);
		
		// Setting keyboard types.
		idField.keyboardType = TouchScreenKeyboardType.NumberPad;
		secondsField.keyboardType = TouchScreenKeyboardType.NumberPad;
		cancelIdField.keyboardType = TouchScreenKeyboardType.NumberPad;

		// Checking if any notification was used to launch the game.
		CheckForLaunchFromNotification();

		// Logging into the console.
		NotificationLogger.LogLevel = LogLevel.Debug;
		// Maps notification log levels to the Unity console; any other level is dropped.
		NotificationLogger.LogHandler += (level, s) => {
			switch (level) {
			case LogLevel.Debug:
				Debug.Log(s);
				break;
			case LogLevel.Warning:
				Debug.LogWarning(s);
				break;
			case LogLevel.Error:
				Debug.LogError(s);
				break;
			}
		};
	}

	/// <summary>
	/// int.Parse throws on empty or non-numeric text, so scheduling stops if the seconds or id
	/// field is invalid.
	/// </summary>
	private void ScheduleNotification() {
		var body = bodyField.text;
		var seconds = int.Parse (secondsField.text);
		var id = int.Parse (idField.text);
		
		// Notification creation parameters.
		var settings = new NotificationSettings()
		{
			Id = id,
			FireDate = DateTime.Now.AddSeconds (seconds),
			Body = body + " (Id:" + id + ")",
			UserInfo = "Some nice user info, put what you like"
		};

		var title = titleField.text;
		
		settings.AndroidSettings.Title = title + " (Id:" + id + ")";
		settings.AndroidSettings.TickerText = title + " Ticker (Id: " + id + ")";
		
		// Schedule a notification with this settings
		NotificationService.Schedule(settings);
	}

	private void ClearAllNotifications() {
		NotificationService.ClearAll ();
	}

	private void CancelAllNotifications() {
		NotificationService.CancelAll ();
	}

	/// <summary>
	/// Text that does not parse as an int is ignored and nothing is cancelled.
	/// </summary>
	private void CancelNotification() {
		int cancelId;

		if (int.TryParse (cancelIdField.text, out cancelId)) {
			NotificationService.Cancel (cancelId);
		}
	}

	private void CheckForLaunchFromNotification() {
		string userInfo;

		if (NotificationService.CheckForLaunchFromNotification (out userInfo)) {
			// If the game was launched from a notification, the sample will show its contents.
			userInfoText.text= "DidLaunchFromNotification: Yes! \n" + userInfo;
		} else {
			// If the game was not launched from a notification, the sample will show that instead.
			userInfoText.text= "DidLaunchFromNotification: No";
		}
	}


	/// <summary>
	/// On resume the launch check runs again, as the app may have been brought back from the
	/// background by a notification.
	/// </summary>
	private void OnApplicationPause(bool isPaused) {
		// When pausing, we check again if any notification was used to launch the game, in case it came from background.
		if(!isPaused)
		CheckForLaunchFromNotification();
	}
}
