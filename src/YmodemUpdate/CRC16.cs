/*
 * Checksums for the YMODEM updater. ToModbus computes CRC-16/Modbus (start 0xFFFF, reflected
 * polynomial 0xA001, low byte first). Its shorter overloads only fix the offset at 0 and the
 * length, and ToMsbLsb swaps the two result bytes. ToXmodem computes the CRC that YMODEM frames
 * carry.
 */
using System;

namespace YmodemUpdate
{
    public class CRC16
    {
        /// <summary>
        /// CRC16校验，支持Modbus标准  
        /// </summary>
        /// <param name="byteData"></param>
        /// <returns></returns>
        public static byte[] ToModbus(byte[] byteData)
        {
            return ToModbus(byteData, 0, byteData.Length);
        }
        /// <summary>
        /// CRC16校验，支持Modbus标准  
        /// </summary>
        /// <param name="byteData"></param>
        /// <param name="byteLength"></param>
        /// <returns></returns>
        public static byte[] ToModbus(byte[] byteData, int byteLength)
        {
            return ToModbus(byteData, 0, byteLength);
        }
        public static byte[] ToModbus(byte[] byteData, int offset, int byteLength)
        {
            byte[] byteCRC = new byte[2];
            ushort crc = 0xFFFF;//起始值
            int end = offset + byteLength;
            for (int i = offset; i < end; i++)
            {
                crc ^= Convert.ToUInt16(byteData[i]);//异或bytes[i]

                for (int bit = 0; bit < 8; bit++)
                {
                    // The low bit is tested before the shift because the shift discards it.
                    bool lowBitSet = (crc & 1) == 1;
                    crc >>= 1;
                    if (lowBitSet)
                    {
                        crc ^= 0xA001;
                    }
                }
            }
            // With no input the register keeps 0xFFFF, so {0xFF, 0xFF} is returned.
            byteCRC[1] = (byte)((crc & 0xff00) >> 8);//高位置
            byteCRC[0] = (byte)(crc & 0x00ff); //低位置
            return byteCRC;
        }
        /// <summary>
        /// CRC16校验，大端序，高字节在前
        /// </summary>
        /// <param name="byteData"></param>
        /// <returns></returns>
        public static byte[] ToMsbLsb(byte[] byteData)
        {
            byte[] modbusCRC = ToModbus(byteData);
            return new byte[] { modbusCRC[1], modbusCRC[0] };
        }
        /// <summary>
        /// CRC16校验，YMODEM 用的 CRC-16/XMODEM：多项式 0x1021，起始值 0，高字节在前
        /// </summary>
        public static byte[] ToXmodem(byte[] byteData, int offset, int byteLength)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + byteLength; i++)
            {
                // Each byte enters at the top of the register and bits leave from bit 15. For
                // example, {0x01} gives 0x0100; seven shifts reach 0x8000 and the eighth yields
                // 0x1021, returned as {0x10, 0x21}. All-zero data gives 0.
                crc ^= (ushort)(byteData[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return new byte[] { (byte)(crc >> 8), (byte)crc };
        }
    }
}
