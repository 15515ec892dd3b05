/*
 * Checks that UpdatePropotol turns a file into a YMODEM header frame plus 1024-byte data frames.
 * The header carries the file name and size, and each data frame is followed by a CRC-16.
 */
using System.Text;
using YmodemUpdate;

namespace StrandTest.Tests
{
    public class UpdatePropotolTests
    {
        [Fact]
        public void FileIsSplitIntoYmodemFrames()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "app.bin");
            // Multiplying by 7 and truncating to a byte gives varied content, so a misplaced slice
            // would be caught.
            byte[] data = Enumerable.Range(0, 1100).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, data);

            var ymodem = new UpdatePropotol(path);

            byte[] start = ymodem.YmodemStart;
            // SOH, block number 0 and its complement 0xFF.
            Assert.Equal(new byte[] { 0x01, 0x00, 0xFF }, start[..3]);
            // The name and the decimal size are each ended by a NUL.
            Assert.Equal("app.bin\0" + "1100" + "\0", Encoding.ASCII.GetString(start, 3, 13));
            // CRC-16/XMODEM, high byte first
            Assert.Equal(new byte[] { 0x1D, 0x67 }, start[131..]);
            // 1100 bytes split into one full 1024-byte frame and 76 leftover bytes.
            Assert.Equal(2, ymodem.YmodemData.Count);
            byte[] first = ymodem.YmodemData[0], second = ymodem.YmodemData[1];
            Assert.Equal(new byte[] { 0x02, 0x01, 0xFE }, first[..3]);
            Assert.Equal(data[..1024], first[3..1027]);
            Assert.Equal(new byte[] { 0x0C, 0x7B }, first[1027..]);
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFD }, second[..3]);
            // The 76 leftover bytes are padded with 52 bytes of 0x1A to fill a 128-byte SOH block.
            Assert.Equal(data[1024..].Concat(Enumerable.Repeat((byte)0x1A, 52)), second[3..131]);
            Assert.Equal(new byte[] { 0xFF, 0x23 }, second[131..]);
        }
    }
}
