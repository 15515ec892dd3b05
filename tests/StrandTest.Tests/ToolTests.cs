/*
 * Unit tests that pin down the byte helpers from Eldedex.SerialCommon: Modbus-style CRC-16 with
 * offset and length overloads, a byte-swapped CRC form, 0xEB padding, array joining, byte-order
 * reversal and single-bit get/set. All CRC checks share the six-byte request array, so one known
 * checksum, C5 CD, anchors every overload.
 */
using Eldedex.SerialCommon;
using System.Collections;

namespace StrandTest.Tests
{
    public class ToolTests
    {
        static readonly byte[] request = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A };

        [Fact]
        public void Crc16GivesModbusCrcLowByteFirst()
        {
            byte[] longer = { 0x55, 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0x55 };

            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC16.ToModbus(request));
            // Appending one byte and passing length 6 must still cover only the original six
            // bytes, so the CRC is unchanged.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC16.ToModbus(request.AddBytes(new byte[] { 0x55 }), 6));
            // Offset 1 and length 6 skip the 0x55 at each end of longer and select exactly the
            // request bytes.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC16.ToModbus(longer, 1, 6));
            // ToMsbLsb returns the same checksum with its two bytes swapped.
            Assert.Equal(new byte[] { 0xCD, 0xC5 }, CRC16.ToMsbLsb(request));
        }

        [Fact]
        public void YmodemCrc16AgreesWithModbusCrc()
        {
            Assert.Equal(CRC16.ToModbus(request), YmodemUpdate.CRC16.ToModbus(request));
            // The length-limited overload is compared as well, here over the first four bytes.
            Assert.Equal(CRC16.ToModbus(request, 4), YmodemUpdate.CRC16.ToModbus(request, 4));
            Assert.Equal(CRC16.ToMsbLsb(request), YmodemUpdate.CRC16.ToMsbLsb(request));
        }

        [Fact]
        public void AddZeroFollowsLaterEbWithZero()
        {
            // Only the second and third 0xEB each gain a following 0x00; the leading 0xEB is left
            // as is.
            Assert.Equal(new byte[] { 0xEB, 0x01, 0xEB, 0x00, 0x02, 0xEB, 0x00 }, new byte[] { 0xEB, 0x01, 0xEB, 0x02, 0xEB }.AddZero());
        }

        [Fact]
        public void AddBytesAndHighEndian()
        {
            Assert.Equal(new byte[] { 1, 2, 3 }, new byte[] { 1 }.AddBytes(new byte[] { 2, 3 }));
            // On a little-endian host GetBytes yields 34 12, and HighEndian reverses it to 12 34.
            Assert.Equal(new byte[] { 0x12, 0x34 }, BitConverter.GetBytes((ushort)0x1234).HighEndian());
        }

        [Fact]
        public void BitsGetSetAndToInt()
        {
            var bits = new ByteValueGetOrSet();

            Assert.True(bits.GetBit(0b100, 2));
            Assert.False(bits.GetBit(0b100, 1));
            // SetBit counts positions from 1, so position 1 is the lowest bit, while GetBit above
            // uses index 2 for 0b100.
            Assert.Equal(0b0000_0011, bits.SetBit(0b0000_0010, 1, true));
            Assert.Equal(0b0111_1111, bits.SetBit(0b1111_1111, 8, false));
            // Positions 0 and 9 fall outside the accepted range 1 to 8.
            Assert.Throws<ArgumentException>(() => bits.SetBit(0, 0, true));
            Assert.Throws<ArgumentException>(() => bits.SetBit(0, 9, true));
            // BitArray index 0 is the least significant bit, so true, false, true gives 1 + 4 = 5.
            Assert.Equal(5, bits.BitToIntOne(new BitArray(new[] { true, false, true })));
        }
    }
}
