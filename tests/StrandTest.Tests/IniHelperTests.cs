/*
 * Checks that IniHelper writes typed values and reads them back, and that it gives defaults for
 * missing keys and sections. It also checks listing of sections and their pairs, parsing of a raw
 * file, and replacing a value. Each helper gets a name made unique by a GUID, so tests do not
 * share a file.
 */
using Met2023.Tool;

namespace StrandTest.Tests
{
    public class IniHelperTests
    {
        readonly IniHelper ini = new IniHelper("Test" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void WrittenValuesReadBack()
        {
            ini.WriteValue("General", "CurrentLanguage", "en-US");
            ini.WriteValue("General", "DeviceType", 50);
            ini.WriteValue("General", "AutoOpen", "1");
            ini.WriteValue("General", "AutoClose", "0");

            Assert.Equal("en-US", ini.ReadValue("General", "CurrentLanguage", "zh-CN"));
            Assert.Equal(50, ini.ReadValue("General", "DeviceType", 600));
            // "1" reads as true and "0" as false.
            Assert.True(ini.ReadValue("General", "AutoOpen", false));
            Assert.False(ini.ReadValue("General", "AutoClose", true));
        }

        [Fact]
        public void MissingKeyGivesDefault()
        {
            ini.WriteValue("General", "DeviceType", 50);

            Assert.Equal("1,1502024001,20240705,30,0,0", ini.ReadValue("General", "Fac4T150", "1,1502024001,20240705,30,0,0"));
            Assert.Equal(600, ini.ReadValue("Other", "DeviceType", 600));
        }

        [Fact]
        public void SectionsAndTheirPairsAreListed()
        {
            ini.WriteValue("General", "DeviceType", 50);
            ini.WriteValue("General", "Fac4T050", "1,0502024001,20240705,10,0,0");
            ini.WriteValue("Port", "Name", "COM4");

            Assert.Equal(new Dictionary<string, string> { ["DeviceType"] = "50", ["Fac4T050"] = "1,0502024001,20240705,10,0,0" }, ini.ReadSection("General"));
            // Section names come back in the order they were written.
            Assert.Equal(new[] { "General", "Port" }, ini.ReadSectionNames());
        }

        [Fact]
        public void SectionValueKeepsEqualsSignsAndLineWithoutOneIsSkipped()
        {
            string name = "Test" + Guid.NewGuid().ToString("N");
            var raw = new IniHelper(name);
            // The file is written where the test expects IniHelper to read it. The line without
            // '=' is skipped, and the value is split at the first '='.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Config", name + ".ini"), "[General]\nNote\nKey=YWJj==\nDeviceType=50\n");

            Assert.Equal(new Dictionary<string, string> { ["Key"] = "YWJj==", ["DeviceType"] = "50" }, raw.ReadSection("General"));
        }

        [Fact]
        public void WritingAgainReplacesValue()
        {
            ini.WriteValue("General", "DeviceType", 50);
            ini.WriteValue("Port", "Name", "COM4");
            ini.WriteValue("General", "DeviceType", 20);

            Assert.Equal(20, ini.ReadValue("General", "DeviceType", 600));
            // Writing the same key again leaves one key, not two.
            Assert.Equal(new[] { "DeviceType" }, ini.ReadSection("General").Keys);
        }
    }
}
