/*
 * Holds island data parsed from JSON: an access map stored as one numeric string per tile row, and
 * item entries that convert into save data. AccessMap tests single bits of a row, while
 * IsoConfigItemData parses its type id into an integer.
 */
using System;
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public class AccessMap
    {
        private readonly string[] strings;

        public AccessMap(string[] strings)
        {
            this.strings = strings;
        }

        public bool IsTileAccessible(IntVector2 gridPos)
        {
            // Each row string is parsed as a 64-bit number whose bit x marks column x. For
            // example, row "5" (binary 101) makes columns 0 and 2 accessible. A non-numeric row,
            // or a y outside the array, throws.
            var line = long.Parse(strings[gridPos.y]);
            return (line >> gridPos.x & 1) != 0;
        }
    }

    public class IsoConfig
    {
        public string[] access_map;
        public IsoConfigItemData[] iso_items;
        public string active_season;
        public int seasonal_items_end_date;
    }

    /// <summary>
    /// Json representation of an IsoItemSaveData
    /// </summary>
    public class IsoConfigItemData
    {
        public string type_id;
        public int x;
        public int y;
        public int level;
        public int finished_at = -1;
        public int contract_finished_at = -1;


        /// <summary>
        /// Only type, position and level are carried over; the two finish timestamps are not
        /// copied. type_id must be a numeric string or Int32.Parse throws.
        /// </summary>
        public IsoItemSaveData ToSaveData()
        {
            return new IsoItemSaveData
            {
                type_id = Int32.Parse(type_id),
                x = x,
                y = y,
                level = level
            };
        }
    }
}
