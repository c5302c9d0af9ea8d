/*
 * Exposes two read-only integers: a session count and total playtime in seconds.
 */
namespace Alsanor.Tracking {
  public interface ISessionTrackerData {
    int sessionCount { get;  }
    int totalPlaytimeSeconds { get;  }
  }
}
