/*
 * Computes the Modbus CRC-16 over bytes. The register starts at 0xFFFF, and each byte is XORed
 * into its low end. The register is then shifted right eight times, XORing 0xA001 whenever a 1 bit
 * drops out. The three ToModbus overloads repeat that loop over the whole array, over its first
 * byteLength bytes, or over byteLength bytes from offset. ToMsbLsb swaps the two result bytes of
 * the whole-array form.
 */
using System;

public class CRC16
{
    /// <summary>
    /// CRC16校验，支持Modbus标准  
    /// </summary>
    /// <param name="byteData"></param>
    /// <returns></returns>
    public static byte[] ToModbus(byte[] byteData)
    {
        byte[] byteCRC = new byte[2];
        ushort crc = 0xFFFF;//起始值
        for (int i = 0, n = byteData.Length; i < n; i++)
        {
            crc ^= Convert.ToUInt16(byteData[i]);//异或bytes[i]

            for (int j = 0; j < 8; j++)
            {
                if ((crc & 1) == 1)
                {
                    crc >>= 1; 
                    crc ^= 0xA001;
                }
                else
                {
                    crc >>= 1;
                }
            }
        }
        // The result has the low byte at index 0 and the high byte at index 1, the order Modbus
        // appends to a frame. With no input the register keeps its start value, so {0xFF, 0xFF} is
        // returned.
        byteCRC[1] = (byte)((crc & 0xff00) >> 8);//高位置
        byteCRC[0] = (byte)(crc & 0x00ff); //低位置
        return byteCRC;
    }
    /// <summary>
    /// CRC16校验，支持Modbus标准  
    /// </summary>
    /// <param name="byteData"></param>
    /// <returns></returns>
    public static byte[] ToModbus(byte[] byteData, int byteLength)
    { 
        byte[] byteCRC = new byte[2];
        ushort crc = 0xFFFF;//起始值
        // byteLength is not checked against the array, so a count past its end throws
        // IndexOutOfRangeException when the loop reaches that index.
        for (int i = 0; i < byteLength; i++)
        {
            crc ^= Convert.ToUInt16(byteData[i]);//异或bytes[i]

            for (int j = 0; j < 8; j++)
            {
                if ((crc & 1) == 1)
                {
                    crc >>= 1;
                    crc ^= 0xA001;
                }
                else
                {
                    crc >>= 1;
                }
            }
        }
        byteCRC[1] = (byte)((crc & 0xff00) >> 8);//高位置
        byteCRC[0] = (byte)(crc & 0x00ff); //低位置
        return byteCRC;
    }
    public static byte[] ToModbus(byte[] byteData, int offset, int byteLength)
    {
        byte[] byteCRC = new byte[2];
        ushort crc = 0xFFFF;//起始值
        // Covers indexes offset through offset + byteLength - 1; for example, offset 3 and
        // byteLength 4 read bytes 3, 4, 5 and 6.
        for (int i = offset; i < offset + byteLength; i++)
        {
            crc ^= Convert.ToUInt16(byteData[i]);//异或bytes[i]

            for (int j = 0; j < 8; j++)
            {
                if ((crc & 1) == 1)
                {
                    crc >>= 1;
                    crc ^= 0xA001;
                }
                else
                {
                    crc >>= 1;
                }
            }
        }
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
        byte[] byteCRC = new byte[2];
        byte[] byteCRCTemp = ToModbus(byteData);
        // Index 0 now holds the high byte, so the CRC reads most significant byte first.
        byteCRC[0] = byteCRCTemp[1];
        byteCRC[1] = byteCRCTemp[0];
        return byteCRC;
    } 
}
