// Stand-in for the laptop's settings device. One device per process: every CaslCommand sees the
// same settings, which live in memory only.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace hputilsLib
{
    public class CaslCommand
    {
        private const string PeakShift = "PowerControl.PeakShift";
        private const string Threshold = "PowerControl.BatterySwitchThreshold";
        private static readonly string[] days = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        private static readonly Dictionary<string, XElement[]> schedule = new Dictionary<string, XElement[]>();
        private static object threshold;

        /// <summary>
        /// PeakShift takes a schedule document and keeps each day's Start and Stop; a day missing
        /// from it is cleared.
        /// </summary>
        public void Set(string name, object value)
        {
            if (name == PeakShift)
            {
                List<XElement> elements = XDocument.Parse((string)value).Descendants().ToList();
                foreach (string day in days)
                {
                    schedule[day] = elements.Where(e => e.Name.LocalName == day)
                        .Elements().Where(e => e.Name.LocalName == "Timespan").Take(1).Elements()
                        .Where(e => e.Name.LocalName == "Start" || e.Name.LocalName == "Stop")
                        .Select(e => new XElement(e.Name.LocalName, e.Value)).ToArray();
                }
            }
            else if (name == Threshold)
                threshold = value;
            else
                throw new IOException("No such setting: " + name);
        }

        /// <summary>
        /// PeakShift gives all seven days, a cleared day with an empty Timespan.
        /// </summary>
        public void Get(string name, out object value)
        {
            if (name == PeakShift)
                value = new XElement("GetPeakShiftTimesOutput", new XElement("Output", new XElement("Data",
                    days.Select(day => new XElement(day, new XElement("Timespan", schedule.ContainsKey(day) ? schedule[day] : null)))))).ToString(SaveOptions.DisableFormatting);
            else if (name == Threshold && threshold != null)
                value = threshold;
            else
                throw new IOException("Setting not available: " + name);
        }
    }
}
