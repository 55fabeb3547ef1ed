/*
 * Data-contract shape for the peak-shift JSON: a weekly schedule holding a start/stop string pair
 * per day, plus a ShiftToACPower string. The fields are internal, but DataMember still includes
 * them, under their own field names.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PowerManagerProvider
{
    [DataContract]
    public class PeakPower
    {
        [DataMember]
        internal PeakShiftTimeSpans PeakShiftTimeSpans;

        [DataMember]
        internal string ShiftToACPower;
    }

    [DataContract]
    public class PeakShiftTimeSpans
    {
        /// <summary>
        /// Order makes the days come out Sunday through Saturday; members without Order elsewhere
        /// are written alphabetically.
        /// </summary>
        [DataMember(Order = 0)]
        internal Day Sunday;

        [DataMember(Order = 1)]
        internal Day Monday;

        [DataMember(Order = 2)]
        internal Day Tuesday;

        [DataMember(Order = 3)]
        internal Day Wednesday;

        [DataMember(Order = 4)]
        internal Day Thursday;

        [DataMember(Order = 5)]
        internal Day Friday;

        [DataMember(Order = 6)]
        internal Day Saturday;
    }

    [DataContract]
    public class Day
    {
        [DataMember]
        internal string StartTime;

        [DataMember]
        internal string StopTime;
    }
}
