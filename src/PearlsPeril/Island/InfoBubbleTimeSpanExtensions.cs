/*
 * Formats a duration using its two largest units and the supplied localized unit suffixes.
 */
using System;
using PearlsPeril.GameState;
using System.Collections.Generic;

namespace PearlsPeril.Island {
    public static class InfoBubbleTimeSpanExtensions {
        private const string FORMAT = "00";

        /// <summary>
        /// Examples: 1 day 5 h gives "1&lt;day&gt; 05&lt;hour&gt;", 1 h 5 m gives
        /// "01:05&lt;hour&gt;", 2 m 7 s gives "02:07&lt;minute&gt;", 45 s gives "45&lt;second&gt;".
        /// Days are not zero-padded. The dictionary needs the key for the chosen branch, otherwise
        /// a KeyNotFoundException is thrown.
        /// </summary>
        public static string ToInfoBubbleString(this TimeSpan time, Dictionary<TimeSpanField, string> localizedUnits) {
            if (time.TotalDays >= 1) {
                return string.Format("{0}{1} {2}{3}", ((int) time.TotalDays).ToString(), localizedUnits[TimeSpanField.Day], time.Hours.ToString(FORMAT), localizedUnits[TimeSpanField.Hour] );
            } 

            // Below one day, Hours is the full hour count.
            if (time.TotalHours >= 1) {
                return string.Format("{0}:{1}{2}" , time.Hours.ToString(FORMAT), time.Minutes.ToString(FORMAT), localizedUnits[TimeSpanField.Hour]);
            } 

            if (time.Minutes > 0) {
                return string.Format("{0}:{1}{2}", time.Minutes.ToString(FORMAT), time.Seconds.ToString(FORMAT), localizedUnits[TimeSpanField.Minute]);
            }
            
            return string.Format("{0}{1}", time.Seconds.ToString(FORMAT), localizedUnits[TimeSpanField.Second]);
        }
    }
}
