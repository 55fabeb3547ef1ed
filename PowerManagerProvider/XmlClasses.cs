/*
 * XmlSerializer shapes for peak-shift schedules: SetPeakShiftTimesInput wraps Input and
 * GetPeakShiftTimesOutput wraps Output, and both hold the same Data with one class per weekday,
 * each containing a single Timespan of Start and Stop strings. The nesting gives paths such as
 * SetPeakShiftTimesInput/Input/Data/Monday/Timespan/Start. Times stay unparsed strings, so neither
 * their format nor the order of Start and Stop is checked here.
 */
namespace PowerManagerProvider
{
    [System.Xml.Serialization.XmlRoot(ElementName = "SetPeakShiftTimesInput")]
    public class SetPeakShiftTimesInput
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Input")]
        public Input Input { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "GetPeakShiftTimesOutput")]
    public class GetPeakShiftTimesOutput
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Output")]
        public Output Output { get; set; }
    }

    /// <summary>
    /// XmlRoot on a nested type only takes effect when that type is serialized on its own; as a
    /// property, the XmlElement name on the property sets the element name.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Output")]
    public class Output
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Data")]
        public Data Data { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Input")]
    public class Input
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Data")]
        public Data Data { get; set; }
    }

    /// <summary>
    /// A weekday element missing from the XML leaves its property null after deserializing, and
    /// null properties are left out when serializing.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Data")]
    public class Data
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Sunday")]
        public Sunday Sunday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Monday")]
        public Monday Monday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Tuesday")]
        public Tuesday Tuesday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Wednesday")]
        public Wednesday Wednesday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Thursday")]
        public Thursday Thursday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Friday")]
        public Friday Friday { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Saturday")]
        public Saturday Saturday { get; set; }
    }

    /// <summary>
    /// Each weekday is its own class with the same single Timespan property, so a day holds at most
    /// one start/stop pair.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Sunday")]
    public class Sunday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Monday")]
    public class Monday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Tuesday")]
    public class Tuesday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Wednesday")]
    public class Wednesday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Thursday")]
    public class Thursday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Friday")]
    public class Friday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Saturday")]
    public class Saturday
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Timespan")]
        public Timespan Timespan { get; set; }
    }

    /// <summary>
    /// Start and Stop are named differently from StartTime and StopTime in the JSON Day class, so
    /// data moved between the two shapes has to be mapped field by field.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Timespan")]
    public class Timespan
    {

        [System.Xml.Serialization.XmlElement(ElementName = "Start")]
        public string Start { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Stop")]
        public string Stop { get; set; }
    }
}
