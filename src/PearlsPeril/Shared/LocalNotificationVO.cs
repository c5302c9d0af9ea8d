/*
 * Holds one local notification: its type, fire time, body text and a string dictionary that
 * travels with it as JSON user data. Callers hand in fireAt as UTC, and ToString converts it to
 * device-local time for the debug listing.
 */
using System;
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
	public class LocalNotificationVO
	{
		public enum Type
		{
			DailPuzzle_1,
			DailPuzzle_2,
			DailPuzzle_3,
			BuildingComplete,
			AllContractractsFinished,
			OneDayRetention,
			RefillEnergy,
			UnlimitedEnergy,
			UnlimitedEnergyOffer,
			Collections,
			TournamentEndsSoon,
			TournamentStarted,
			ThreeDayRetention,
			SevenDayRetention,
			/// <summary>
			/// From here on the values start at 15. The integer value becomes the platform
			/// notification id, so inserting or reordering members changes the id each type uses.
			/// </summary>
			EventStart = 15,
			EventPostStart,
			EventAlmostDone,
			EventPreEnd,
            NextEventStart,
            NextEventPostStart,
            NextEventAlmostDone,
            NextEventPreEnd,
            Test
        }

		public Type type;
		public DateTime fireAt;
		public string body;

        public Dictionary<string, string> data  = new Dictionary<string, string>();

        public LocalNotificationVO(Type type, DateTime fireAt)
		{
			this.type = type;
			this.fireAt = fireAt;
		}

		public override string ToString()
		{
			// Duration makes the span positive, so a notification already in the past prints as a
			// positive time too.
			var inDeviceTimeSpan = (fireAt.ToLocalTime() - DateTime.Now).Duration();
			return String.Format("{0} will fire in {1:g} at {2} local time. \n<i>\"{3}\"</i>", type, inDeviceTimeSpan, fireAt.ToLocalTime(), body);
		}
	}
}
