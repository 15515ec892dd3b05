/*
 * Checks SendCommand's write and read frames byte for byte, and checks that Receive joins a split
 * reply and rejects a bad CRC.
 */
using StrandTest.Motors;

namespace StrandTest.Tests
{
    public class SendCommandTests
    {
        [Fact]
        public void WriteFrameCarriesDeviceSettingPackingAndCrc()
        {
            // 1, 1502024001, 20240705, 30, 0, 7200 packed as btnWrite_Click does
            byte[] values = { 0x01, 0x59, 0x87, 0x11, 0x41, 0x01, 0x34, 0xD9, 0x41, 0x1E, 0x00, 0x1C, 0x20 };

            byte[] frame = SendCommand.WriteRegisterFrame(1, Register.地址位, values, 6);

            // 0x0D is the 13 data bytes, 00 06 is the register count, and C2 17 is the CRC.
            Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x00, 0x00, 0x06, 0x0D, 0x01, 0x59, 0x87, 0x11, 0x41, 0x01, 0x34, 0xD9, 0x41, 0x1E, 0x00, 0x1C, 0x20, 0xC2, 0x17 }, frame);
        }

        [Fact]
        public void ReadFrameMarksReadPending()
        {
            // WaitAnswer is static, so earlier tests may have left it set.
            SendCommand.WaitAnswer.Name = null;

            byte[] frame = SendCommand.ReadRegisterFrame(1, Register.地址位, 6);

            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x06, 0xC5, 0xC8 }, frame);
            Assert.Equal(nameof(Register.地址位), SendCommand.WaitAnswer.Name);
        }

        [Fact]
        public void ReplyInTwoPiecesDecodesSixValues()
        {
            SendCommand.ReadRegisterFrame(1, Register.地址位, 6);

            // Only 6 of the 18 bytes have arrived, so nothing is decoded yet.
            Assert.Null(SendCommand.Receive(new byte[] { 0x01, 0x03, 0x0D, 0x07, 0xB2, 0xD0 }));
            var values = SendCommand.Receive(new byte[] { 0x5E, 0x00, 0x01, 0x34, 0xD9, 0x41, 0x1E, 0x00, 0xFF, 0xFE, 0x17, 0x34 });

            Assert.NotNull(values);
            Assert.Equal(new long?[] { 7, 3000000000, 20240705, 30, 0, -2 }, Enumerable.Range(40001, 6).Select(k => values[k]));
            Assert.Null(SendCommand.WaitAnswer.Name);
        }

        [Fact]
        public void ReplyWithBadCrcDecodesToNothing()
        {
            SendCommand.ReadRegisterFrame(1, Register.地址位, 6);

            // The same reply as above, with the last CRC byte 0x35 instead of 0x34.
            var values = SendCommand.Receive(new byte[] { 0x01, 0x03, 0x0D, 0x07, 0xB2, 0xD0, 0x5E, 0x00, 0x01, 0x34, 0xD9, 0x41, 0x1E, 0x00, 0xFF, 0xFE, 0x17, 0x35 });

            Assert.Null(values);
        }
    }
}
