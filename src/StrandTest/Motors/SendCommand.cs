/*
 * Builds Modbus RTU frames that read and write holding registers, and turns the reply to a read
 * into numbered values. Frame lays out the address, the function code, the register and the count
 * (two bytes each, high byte first), then the data and the Modbus CRC. ReadRegisterFrame marks the
 * read as pending in WaitAnswer.Name and empties the buffer. Receive then collects chunks until
 * the reply is whole. All of this state is static, so starting a new read discards any partial
 * reply to the previous one.
 */
using Eldedex.SerialCommon;
using MetV6.Tool;

namespace StrandTest.Motors
{
    /// <summary>
    /// 保持寄存器地址
    /// </summary>
    public enum Register : ushort
    {
        /// <summary>
        /// 40001，序号起的六个设置值
        /// </summary>
        地址位 = 0
    }

    /// <summary>
    /// Modbus RTU 读写寄存器命令，回复经主窗口的串口接收事件交给 Receive
    /// </summary>
    public static class SendCommand
    {
        /// <summary>
        /// 等待回复的读命令，没有时为 null
        /// </summary>
        public static class WaitAnswer
        {
            /// <summary>
            /// Cleared only after a whole reply passes the CRC check, so after a CRC error later
            /// bytes are still collected.
            /// </summary>
            public static string? Name;
        }

        /// <summary>
        /// 回复中各值的字节数，与写入时的打包一致：序号、条码号、年月日、电角度数、码盘步数、脉冲个数
        /// </summary>
        static readonly int[] valueSizes = { 1, 4, 4, 1, 1, 2 };
        static byte[] received = new byte[] { };

        public static void SendWriteRegister(SerialCommon serial, byte address, Register register, byte[] values, int count)
        {
            serial.Write(WriteRegisterFrame(address, register, values, count));
        }

        public static Task SendReadRegister(SerialCommon serial, byte address, Register register, int count)
        {
            // Building the frame sets WaitAnswer.Name on the caller's thread before the write is
            // queued, so the reply cannot be dropped for arriving first.
            byte[] frame = ReadRegisterFrame(address, register, count);
            return Task.Run(() => serial.Write(frame));
        }

        /// <summary>
        /// 写多个寄存器(0x10)：地址、功能码、寄存器、个数、字节数、数据、CRC
        /// </summary>
        public static byte[] WriteRegisterFrame(byte address, Register register, byte[] values, int count)
        {
            return Frame(address, 0x10, register, count, new byte[] { (byte)values.Length }.AddBytes(values));
        }

        /// <summary>
        /// 读保持寄存器(0x03)，并记下等待回复的寄存器
        /// </summary>
        public static byte[] ReadRegisterFrame(byte address, Register register, int count)
        {
            WaitAnswer.Name = register.ToString();
            received = new byte[] { };
            return Frame(address, 0x03, register, count, new byte[] { });
        }

        /// <summary>
        /// 地址、功能码、寄存器、个数(高位在前)、其后的数据、CRC
        /// </summary>
        static byte[] Frame(byte address, byte function, Register register, int count, byte[] data)
        {
            byte[] frame = new byte[] { address, function }
                .AddBytes(BitConverter.GetBytes((ushort)register).HighEndian())
                .AddBytes(BitConverter.GetBytes((ushort)count).HighEndian())
                .AddBytes(data);
            return frame.AddBytes(CRC16.ToModbus(frame));
        }

        /// <summary>
        /// 收集读命令的回复；收齐且 CRC 正确时按 40001.. 给出各值，否则为 null
        /// </summary>
        public static Dictionary<int, long?>? Receive(byte[] data)
        {
            if (WaitAnswer.Name == null)
            {
                received = new byte[] { };
                return null;
            }
            received = received.AddBytes(data);
            // A reply is the address, the function, a byte count n, n data bytes and two CRC
            // bytes. With n = 13 it is whole at 18 bytes, and anything shorter waits for the next
            // chunk.
            if (received.Length < 3 || received.Length < 3 + received[2] + 2)
                return null;
            // Bytes beyond the first frame are discarded along with the buffer.
            byte[] frame = received.Take(3 + received[2] + 2).ToArray();
            received = new byte[] { };
            if (!CRC16.ToModbus(frame, frame.Length - 2).SequenceEqual(frame[^2..]))
            {
                LoggerHelper._.Warn("Modbus reply CRC error: " + BitConverter.ToString(frame));
                return null;
            }
            var registers = new Dictionary<int, long?>();
            int offset = 3;
            for (int i = 0; i < valueSizes.Length; i++)
            {
                // Values are read high byte first. 2-byte values are signed, so FF FE gives -2,
                // and 4-byte values are unsigned, so B2 D0 5E 00 gives 3000000000.
                byte[] value = frame.Skip(offset).Take(valueSizes[i]).ToArray().HighEndian();
                registers[40001 + i] = valueSizes[i] switch
                {
                    1 => value[0],
                    2 => BitConverter.ToInt16(value),
                    _ => BitConverter.ToUInt32(value)
                };
                offset += valueSizes[i];
            }
            WaitAnswer.Name = null;
            return registers;
        }
    }
}
