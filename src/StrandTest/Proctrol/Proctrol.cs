using Eldedex.SerialCommon;

namespace Proctrol
{
    /// <summary>
    /// 设备命令码
    /// </summary>
    public enum CMD : byte
    {
        /// <summary>
        /// 重启进入 bootloader
        /// </summary>
        DevReboot = 0x2B,
        /// <summary>
        /// 设备 bootloader 发起的 IAP 请求
        /// </summary>
        IapRequest = 0x2C,
        /// <summary>
        /// 擦除芯片，带文件长度
        /// </summary>
        ChipErase = 0x2D,
        /// <summary>
        /// 数据帧，带偏移和数据
        /// </summary>
        IapData = 0x2E,
        /// <summary>
        /// 文件发送结束
        /// </summary>
        IapEnd = 0x2F
    }

    /// <summary>
    /// 设备命令帧：0xEB、设备地址、命令、数据长度、数据、校验(0xEB 之后各字节异或)，其后的 0xEB 补 0x00
    /// </summary>
    public class Proctrol
    {
        public const byte Head = 0xEB;
        public const byte DevAddress = 0x01;
        private SerialCommon serial;

        public Proctrol(SerialCommon serial)
        {
            this.serial = serial;
        }

        public void SendCmd(CMD cmd)
        {
            serial.Write(CmdFrame(cmd));
        }

        /// <summary>
        /// 命令自带的数据：重启要 5A A5 FF
        /// </summary>
        public static byte[] CmdFrame(CMD cmd)
        {
            return Frame(cmd, cmd == CMD.DevReboot ? new byte[] { 0x5A, 0xA5, 0xFF } : new byte[] { });
        }

        public static byte[] Frame(CMD cmd, byte[] payload)
        {
            byte[] frame = new byte[] { Head, DevAddress, (byte)cmd, (byte)payload.Length }.AddBytes(payload);
            return frame.AddBytes(new byte[] { Xor(frame, 1, frame.Length - 1) }).AddZero();
        }

        public static byte Xor(byte[] buffer, int offset, int count)
        {
            byte xor = 0;
            for (int i = offset; i < offset + count; i++)
                xor ^= buffer[i];
            return xor;
        }
    }
}
