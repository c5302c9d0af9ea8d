/*
 * Collects error reports into ParsedException objects. Unhandled exceptions arrive through Unity's
 * log callback once Init subscribes it, and handled ones arrive through the Log class. Both go to
 * Report, which lets the updater edit the report, then stamps breadcrumbs and user IDs onto it.
 * Only unhandled reports whose final severity is not None reach the exception callback. All state
 * is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics.Internal;

namespace Alsanor.Services.ErrorAnalytics
{
	public interface IParsedExceptionUpdater
	{
		void UpdateParsedException(ParsedException pex);
	}

	/// <summary>
	/// Turns unhandled exceptions and Log calls into reports: the updater rewrites each report,
	/// then unhandled ones that keep a severity go to the exception callback.
	/// </summary>
	public static class ErrorAnalytics
	{
		public enum LogSeverity
		{
			None,
			Info,
			Warning,
			Error,
			Fatal
		}

		public class Log : global::Alsanor.Services.ErrorAnalytics.Log
		{
		}

		static readonly Queue<string> breadcrumbs = new Queue<string>();
		static int maxBreadcrumbs;
		static IParsedExceptionUpdater updater;
		static Action<ParsedException> exceptionCallback;
		static string customUserId;
		static string sbsDeviceId;
		static string sbsUserId;

		public static bool isInitialized { get; private set; }

		public static void Init(string sbsId, int breadcrumbLimit, bool upload, MonoBehaviour host, bool catchUnhandledExceptions)
		{
			maxBreadcrumbs = breadcrumbLimit;
			// The flag keeps the handler from being subscribed twice, so a later Init cannot turn
			// catching on; the limit is updated on every call.
			if (catchUnhandledExceptions && !isInitialized)
			{
				Application.logMessageReceived += HandleLogMessage;
			}
			isInitialized = true;
		}

		public static void AddBreadcrumb(string breadcrumb)
		{
			breadcrumbs.Enqueue(breadcrumb);
			// Capacity is at least one. With a limit of 3, a fourth crumb drops the oldest, and a
			// lowered limit trims only on the next add.
			while (breadcrumbs.Count > Math.Max(maxBreadcrumbs, 1))
			{
				breadcrumbs.Dequeue();
			}
		}

		public static void SetParsedExceptionUpdater(IParsedExceptionUpdater parsedExceptionUpdater)
		{
			updater = parsedExceptionUpdater;
		}

		public static void SetExceptionCallback(Action<ParsedException> callback)
		{
			exceptionCallback = callback;
		}

		public static void UpdateCustomUserId(string userId)
		{
			customUserId = userId;
		}

		public static void UpdateSbsInfo(string deviceId, string userId)
		{
			sbsDeviceId = deviceId;
			sbsUserId = userId;
		}

		static void HandleLogMessage(string condition, string stackTrace, LogType type)
		{
			// Only exceptions are reported; errors, warnings and asserts logged through Unity are
			// ignored.
			if (type != LogType.Exception)
			{
				return;
			}
			// Example: "ArgumentException: bad id" gives the class "ArgumentException" and the
			// message "bad id". Without ": ", the whole text becomes the class and the message is
			// empty.
			int separator = condition.IndexOf(": ", StringComparison.Ordinal);
			var pex = new ParsedException
			{
				errorClass = separator < 0 ? condition : condition.Substring(0, separator),
				errorMessage = separator < 0 ? string.Empty : condition.Substring(separator + 2),
				stackTrace = stackTrace,
				severity = LogSeverity.Fatal
			};
			if (Report(pex) != LogSeverity.None && exceptionCallback != null)
			{
				exceptionCallback(pex);
			}
		}

		internal static LogSeverity Report(ParsedException pex)
		{
			// Meta is ensured before the updater runs so it can add entries; breadcrumbs are
			// captured after it, so crumbs it adds are included.
			pex.meta = pex.meta ?? new Dictionary<string, object>();
			if (updater != null)
			{
				updater.UpdateParsedException(pex);
			}
			pex.breadcrumbs = breadcrumbs.ToArray();
			pex.customUserId = customUserId;
			pex.sbsDeviceId = sbsDeviceId;
			pex.sbsUserId = sbsUserId;
			return pex.severity;
		}
	}

	/// <summary>
	/// Reports handled problems; a title and details, or an exception, with optional metadata.
	/// </summary>
	public class Log
	{
		public static void InfoBreadcrumb(string breadcrumb)
		{
			ErrorAnalytics.AddBreadcrumb(breadcrumb);
		}

		public static void Warning(string title, string details = null, Dictionary<string, object> meta = null)
		{
			Send(ErrorAnalytics.LogSeverity.Warning, title, details, null, meta);
		}

		public static void Warning(Exception exception, string details = null, Dictionary<string, object> meta = null)
		{
			// The title becomes the exception's short type name, such as "IOException", and null
			// details fall back to the exception's message.
			Send(ErrorAnalytics.LogSeverity.Warning, exception.GetType().Name, details ?? exception.Message, exception, meta);
		}

		public static void Error(string title, string details = null, Dictionary<string, object> meta = null)
		{
			Send(ErrorAnalytics.LogSeverity.Error, title, details, null, meta);
		}

		public static void Error(Exception exception, string details = null, Dictionary<string, object> meta = null)
		{
			Send(ErrorAnalytics.LogSeverity.Error, exception.GetType().Name, details ?? exception.Message, exception, meta);
		}

		static void Send(ErrorAnalytics.LogSeverity severity, string title, string details, Exception exception, Dictionary<string, object> meta)
		{
			// Send ignores the returned severity, so handled reports never reach the exception
			// callback.
			ErrorAnalytics.Report(new ParsedException
			{
				errorClass = title ?? string.Empty,
				errorMessage = details ?? string.Empty,
				exception = exception,
				stackTrace = exception == null ? Environment.StackTrace : exception.StackTrace,
				severity = severity,
				meta = meta == null ? null : new Dictionary<string, object>(meta)
			});
		}
	}

	public class Information
	{
		public class Sbs
		{
		}

		public class App
		{
		}
	}
}

namespace Alsanor.Services.ErrorAnalytics.Internal
{
	public class ParsedException
	{
		public string errorClass;
		public string errorMessage;
		public string stackTrace;
		public Exception exception;
		public ErrorAnalytics.LogSeverity severity;
		public Dictionary<string, object> meta;
		public string[] breadcrumbs;
		public string customUserId;
		public string sbsDeviceId;
		public string sbsUserId;
	}
}
