/*
 * Holds the seasonal set list, where each set has an id, a theme, a start and end window, and its
 * featured item ids.
 */
using System;
using System.Collections.Generic;

namespace PearlsPeril.Config
{
    public class SeasonalIsoSetsConfig
    {
        public List<SeasonalIsoSet> sets;
    }

    public class SeasonalIsoSet
    {
        public string id;
        public string theme;
        public DateTime start;
        public DateTime end;
        public List<string> featured;
    }
}
