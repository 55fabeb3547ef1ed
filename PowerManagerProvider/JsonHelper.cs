/*
 * Converts a PeakPower to and from JSON text with DataContractJsonSerializer, passing UTF-8 bytes
 * through a MemoryStream on both paths, so text from WriteFromObject can be read back by
 * ReadToObject.
 */
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Linq;

namespace PowerManagerProvider
{
    public static class JsonHelper
    {
        public static PeakPower ReadToObject(string json)
        {
            // This instance only supplies its type to the serializer and is then replaced; if
            // ReadObject returns something other than a PeakPower, the "as" cast yields null.
            PeakPower deserializedPeakPowerOptions = new PeakPower();
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(deserializedPeakPowerOptions.GetType());
            deserializedPeakPowerOptions = serializer.ReadObject(ms) as PeakPower;
            ms.Close();
            return deserializedPeakPowerOptions;
        }

        public static string WriteFromObject(PeakPower peakPowerInstance)
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(PeakPower));
            ser.WriteObject(ms, peakPowerInstance);
            // ToArray copies the whole buffer whatever the stream position, so no rewind is needed
            // after writing.
            byte[] json = ms.ToArray();
            ms.Close();
            return Encoding.UTF8.GetString(json, 0, json.Length);
        }
    }
}
