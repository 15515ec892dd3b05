/*
 * Checks how ParmSetting converts its string Value, minimum and maximum by SType, and the default
 * spans that DeviceParms gives for empty JSON.
 */
namespace StrandTest.Tests
{
    public class ParmSettingTests
    {
        [Theory]
        [InlineData("SByte", "-5", (sbyte)-5)]
        [InlineData("Byte", "200", (short)200)]
        [InlineData("UInt16", "60000", (ushort)60000)]
        [InlineData("UInt32", "3000000000", 3000000000u)]
        [InlineData("Single", "1.5", 1.5f)]
        [InlineData("String", "abc", "abc")]
        public void TValueConvertsBySType(string type, string value, object expected)
        {
            Assert.Equal(expected, new ParmSetting { SType = type, Value = value }.TValue);
        }

        [Fact]
        public void SByteAbove127IsStoredWrapped()
        {
            var parm = new ParmSetting { SType = "SByte" };

            // 200 wraps to 200 - 256 = -56.
            parm.TValue = 200;

            Assert.Equal("-56", parm.Value);
        }

        [Fact]
        public void ValueThatDoesNotConvertGivesZero()
        {
            // -1 is out of range for UInt16, so TValue falls back to 0.
            Assert.Equal(0, new ParmSetting { SType = "UInt16", Value = "-1" }.TValue);
        }

        [Fact]
        public void MinAndMaxConvertBySType()
        {
            var parm = new ParmSetting { SType = "Byte", SMinValue = "1", SMaxValue = "255" };

            Assert.Equal((byte)1, parm.MinValue);
            Assert.Equal((byte)255, parm.MaxValue);
            Assert.Equal(0, new ParmSetting { SType = "String", SMinValue = "1", SMaxValue = "9" }.MinValue);
            Assert.Equal(0, new ParmSetting { SType = "String", SMinValue = "1", SMaxValue = "9" }.MaxValue);
        }

        [Fact]
        public void EmptyDeviceSpanJsonGivesDefaultSpans()
        {
            var span = new DeviceParms { DeviceSpanJson = "{}" }.DeviceSpan;

            Assert.Equal(new[] { 10.0, 10.0, 10.0, 10.0 }, new[] { span.PullSpan, span.TorqueSpan, span.VolSpan, span.CurrentSpan });
        }
    }
}
