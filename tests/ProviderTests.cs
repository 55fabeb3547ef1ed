/*
 * Tests drive the provider's static get, put and exec tasks with request documents and check the
 * item elements of each response. Call requires the task to return 0, so every failure it sees
 * shows up as an item's code attribute instead. AssertItem then checks one element's code and,
 * when asked, its text. PeakPower reads the stored schedule back through get, so puts and execs
 * are checked by reading back what they left. Later steps in a test depend on the settings that
 * earlier steps in it wrote.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using com.hp.siam.models;
using PowerManagerProvider;
using Xunit;

namespace PowerManagerTests
{
    /// <summary>
    /// One class, so that its tests never run at once: the settings device and the managed mode
    /// are shared by the whole process.
    /// </summary>
    public class ProviderTests
    {
        /// <summary>
        /// Matches the signature of get, put and exec, so all three can be passed around as one
        /// delegate type.
        /// </summary>
        private delegate int ProviderTask(string xmlDocument, out string xmlResponse);

        private static XElement[] Call(ProviderTask task, string request)
        {
            string response;
            Assert.Equal(0, task(request, out response));
            // Only the root's children are returned, and the tests index them in the order of the
            // request's directives.
            return XElement.Parse(response).Elements().ToArray();
        }

        private static void AssertItem(XElement item, ItemDispositionCode code, string value = null)
        {
            Assert.Equal((int)code, (int)item.Attribute("code"));
            // A null value skips the text check, so callers can check only the code; passing ""
            // instead asserts that the item's text is empty.
            if (value != null)
                Assert.Equal(value, item.Value);
        }

        private static string PeakPower()
        {
            XElement item = Call(SW_PeakShift.get, "<get><item name=\"PeakPower\"/></get>")[0];
            AssertItem(item, ItemDispositionCode.ItemDispositionCode_Success);
            return item.Value;
        }

        [Fact]
        public void Get_AnswersEachName()
        {
            new SW_PeakShift();
            XElement[] items = Call(SW_PeakShift.get,
                "<get rollback=\"false\"><item name=\"ID\"/><item name=\"Version\"/><item name=\"PeakShift\"/><item name=\"Volume\"/></get>");

            AssertItem(items[0], ItemDispositionCode.ItemDispositionCode_Success, "311CAF1B-D15C-4380-A0FD-1A889A29BEAC");
            AssertItem(items[1], ItemDispositionCode.ItemDispositionCode_Success, "1.0.55.0");
            AssertItem(items[2], ItemDispositionCode.ItemDispositionCode_Success);
            // The PeakShift item's text is itself an XML document, deserialized here into the
            // week's output model.
            Data week = XmlHelper.DeserializeFromXmlString<GetPeakShiftTimesOutput>(items[2].Value).Output.Data;
            Assert.NotNull(week.Saturday.Timespan);
            // An unknown name still gets its own item, with NoSuchParameter and empty text, rather
            // than failing the document.
            AssertItem(items[3], ItemDispositionCode.ItemDispositionCode_NoSuchParameter, "");
        }

        [Fact]
        public void Put_PeakPower_IsReadBackByGet()
        {
            XElement[] items = Call(SW_PeakShift.put, "<put><item name=\"PeakPower\">"
                + "{\"PeakShiftTimeSpans\":{\"Monday\":{\"StartTime\":\"17:00\",\"StopTime\":\"20:00\"},\"Friday\":{\"StartTime\":\"18:00\",\"StopTime\":\"21:00\"}},\"ShiftToACPower\":\"30\"}"
                + "</item><item name=\"Volume\">5</item></put>");

            AssertItem(items[0], ItemDispositionCode.ItemDispositionCode_Success);
            AssertItem(items[1], ItemDispositionCode.ItemDispositionCode_NoSuchParameter);
            // The readback lists all seven days, with null for each day the put did not name, so a
            // put replaces the whole week instead of merging into it.
            Assert.Equal("{\"PeakShiftTimeSpans\":{\"Sunday\":null,\"Monday\":{\"StartTime\":\"17:00\",\"StopTime\":\"20:00\"},\"Tuesday\":null,\"Wednesday\":null,"
                + "\"Thursday\":null,\"Friday\":{\"StartTime\":\"18:00\",\"StopTime\":\"21:00\"},\"Saturday\":null},\"ShiftToACPower\":\"30\"}", PeakPower());
            // The ShiftToACPower value from the put comes back as the BatterySwitchThreshold item.
            AssertItem(Call(SW_PeakShift.get, "<get><item name=\"BatterySwitchThreshold\"/></get>")[0], ItemDispositionCode.ItemDispositionCode_Success, "30");

            items = Call(SW_PeakShift.put, "<put><item name=\"PeakPower\">{\"PeakShiftTimeSpans\":{},\"ShiftToACPower\":\"thirty\"}</item></put>");
            // A ShiftToACPower that is not a number fails this item with WMIError while the
            // document still returns 0.
            AssertItem(items.Single(), ItemDispositionCode.ItemDispositionCode_WMIError);
            // Friday from the earlier put is still stored, so the failed put did not overwrite the
            // schedule.
            Assert.Contains("\"Friday\":{\"StartTime\":\"18:00\"", PeakPower());
            Assert.Contains("<Start>17:00</Start>", XmlHelper.SerializeToXmlString(new Timespan { Start = "17:00" }, Encoding.Unicode, false));
        }

        [Fact]
        public void Exec_SetComponentManagedMode_SetsIsManagedAndAppliesOrClearsTheSchedule()
        {
            string put = "<put><item name=\"PeakPower\">{\"PeakShiftTimeSpans\":{\"Tuesday\":{\"StartTime\":\"17:00\",\"StopTime\":\"19:30\"}},\"ShiftToACPower\":\"40\"}</item></put>";
            // Wrapping the put in XText escapes its angle brackets, so the exec parser reads the
            // whole put document as the parameter's text instead of as child elements.
            XElement[] items = Call(SW_PeakShift.exec, "<exec><method name=\"SetComponentManagedMode\"><parameter name=\"managed\">True</parameter>"
                + "<parameter name=\"put\">" + new XText(put) + "</parameter></method></exec>");
            AssertItem(items.Single(), ItemDispositionCode.ItemDispositionCode_Success);
            // A freshly constructed instance already reports True, so the mode set by the static
            // exec is not kept per instance.
            Assert.Equal("True", new SW_PeakShift().IsManaged);
            Assert.Contains("\"Tuesday\":{\"StartTime\":\"17:00\",\"StopTime\":\"19:30\"}", PeakPower());

            items = Call(SW_PeakShift.exec, "<exec><method name=\"SetComponentManagedMode\"><parameter name=\"managed\">False</parameter></method></exec>");
            AssertItem(items.Single(), ItemDispositionCode.ItemDispositionCode_Success);
            AssertItem(Call(SW_PeakShift.get, "<get><item name=\"IsManaged\"/></get>")[0], ItemDispositionCode.ItemDispositionCode_Success, "False");
            // Switching back to False clears the schedule that the managed put applied.
            Assert.Contains("\"Tuesday\":null", PeakPower());

            // An invalid managed value and an unknown method each answer NoSuchParameter, one item
            // per method.
            items = Call(SW_PeakShift.exec, "<exec><method name=\"SetComponentManagedMode\"><parameter name=\"managed\">Maybe</parameter></method><method name=\"Reboot\"/></exec>");
            AssertItem(items[0], ItemDispositionCode.ItemDispositionCode_NoSuchParameter);
            AssertItem(items[1], ItemDispositionCode.ItemDispositionCode_NoSuchParameter);
        }

        [Fact]
        public void RejectedDocumentsAndRollback_AnswerTheirCodeAndAnEmptyResponse()
        {
            foreach (ProviderTask task in new ProviderTask[] { SW_PeakShift.get, SW_PeakShift.put, SW_PeakShift.exec })
            {
                // The method name is "get", "put" or "exec", which is also the root name each task
                // expects.
                string type = task.Method.Name;
                string response;
                // An unclosed root such as "<get>" is rejected as malformed, code 100.
                Assert.Equal((int)DocumentDispositionCode.CommunicationDispositionCode_MalformedDocument, task("<" + type + ">", out response));
                Assert.Equal("", response);
                // A well-formed document with the other task's root gives code 101.
                Assert.Equal((int)DocumentDispositionCode.CommunicationDispositionCode_WrongDocumentType, task(type == "get" ? "<put/>" : "<get/>", out response));
                Assert.Equal("", response);
                // A rollback request is refused with an item code, 1, returned as the whole task's
                // result, and like the two document failures it leaves the response empty.
                Assert.Equal((int)ItemDispositionCode.ItemDispositionCode_RollbackDenied, task("<" + type + " rollback=\"true\"/>", out response));
                Assert.Equal("", response);
            }
        }
    }
}
