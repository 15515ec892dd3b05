/*
 * Runs a firmware upgrade over the static Port and keeps progress in static flags that other code
 * polls. IapBinFile loads the file, resets the offset and subscribes the receive handler; nothing
 * is sent until the device's request arrives. Port_DataReceived buffers bytes, TakeFrame cuts out
 * frames, the XOR check drops bad ones, and Handle answers each acknowledgement with the next
 * step. A nonzero status sets iapErrflg and sends nothing further. CancleIAP unsubscribes and
 * closes the port.
 */
using Eldedex.SerialCommon;
using System.IO.Ports;
using MetV6.Tool;

namespace Proctrol
{
    /// <summary>
    /// 经设备 bootloader 升级固件：设备重启后发 IAP 请求，回擦除(带文件长度)，
    /// 擦除成功后逐帧发送数据(偏移 + 至多 128 字节)，全部发完发结束帧。
    /// </summary>
    public class BootLoader
    {
        /// <summary>
        /// bootloader 的串口，主窗口打开主连接时设为同一端口
        /// </summary>
        public static SerialPort Port = new SerialPort { BaudRate = 115200 };
        public static string FilePath = string.Empty;
        public static int fileLen;
        /// <summary>
        /// Offset of the chunk in flight; it advances only when the device acknowledges that chunk.
        /// </summary>
        public static int fileOffset;
        /// <summary>
        /// 用户已开始升级，收到 IAP 请求才应答
        /// </summary>
        public static bool iapStartFlg;
        public static bool iapEnableFlg;
        public static bool chipEraseFlg;
        public static bool chipEraseErrFlg;
        public static bool iapErrflg;
        /// <summary>
        /// 文件已全部发出，结束帧已发送
        /// </summary>
        public static bool iapComplted;
        /// <summary>
        /// 设备确认升级完成
        /// </summary>
        public static bool devIapComplted;
        /// <summary>
        /// A 300-byte file goes out as chunks at offsets 0, 128 and 256, with the last one holding
        /// 44 bytes.
        /// </summary>
        const int packLen = 128;
        private byte[] fileData = new byte[] { };
        private readonly List<byte> received = new List<byte>();

        public void IapBinFile(string path)
        {
            fileData = File.ReadAllBytes(path);
            fileLen = fileData.Length;
            fileOffset = 0;
            // iapStartFlg, chipEraseFlg, chipEraseErrFlg, iapErrflg and devIapComplted keep their
            // values here, so callers must reset them.
            iapEnableFlg = false;
            iapComplted = false;
            received.Clear();
            Port.DataReceived += Port_DataReceived;
        }

        public void CancleIAP()
        {
            Port.DataReceived -= Port_DataReceived;
            if (Port.IsOpen)
                Port.Close();
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] data = new byte[Port.BytesToRead];
                int n = Port.Read(data, 0, data.Length);
                received.AddRange(data.Take(n));
                while (TakeFrame(received, out byte[] frame))
                {
                    // The checksum covers the unescaped bytes from the address through the
                    // payload, and the payload's length is the byte at index 3.
                    if (Proctrol.Xor(frame, 1, frame.Length - 2) == frame[^1])
                        Handle((CMD)frame[2], frame.Skip(4).Take(frame[3]).ToArray());
                    else
                        LoggerHelper._.Warn("IAP frame check error: " + BitConverter.ToString(frame));
                }
            }
            catch (Exception ex)
            {
                LoggerHelper._.Error("IAP receive error", ex);
            }
        }

        private void Handle(CMD cmd, byte[] payload)
        {
            switch (cmd)
            {
                case CMD.IapRequest:
                    if (!iapStartFlg)
                        return;
                    iapEnableFlg = true;
                    // The length goes high byte first, so 300 becomes 00 00 01 2C.
                    Send(CMD.ChipErase, BitConverter.GetBytes(fileLen).HighEndian());
                    break;
                case CMD.ChipErase:
                    // The first payload byte is the device's status, with 0 meaning success.
                    if (payload[0] == 0)
                    {
                        chipEraseFlg = true;
                        SendData();
                    }
                    else
                    {
                        chipEraseErrFlg = true;
                        iapErrflg = true;
                    }
                    break;
                case CMD.IapData:
                    if (payload[0] != 0)
                    {
                        iapErrflg = true;
                        return;
                    }
                    fileOffset += Math.Min(packLen, fileLen - fileOffset);
                    if (fileOffset < fileLen)
                    {
                        SendData();
                    }
                    else
                    {
                        iapComplted = true;
                        Send(CMD.IapEnd, new byte[] { });
                    }
                    break;
                case CMD.IapEnd:
                    if (payload[0] == 0)
                        devIapComplted = true;
                    else
                        iapErrflg = true;
                    break;
            }
        }

        private void SendData()
        {
            byte[] chunk = fileData.Skip(fileOffset).Take(packLen).ToArray();
            // Four offset bytes plus at most 128 data bytes keep the payload within the one-byte
            // length field.
            Send(CMD.IapData, BitConverter.GetBytes(fileOffset).HighEndian().AddBytes(chunk));
        }

        private void Send(CMD cmd, byte[] payload)
        {
            byte[] frame = Proctrol.Frame(cmd, payload);
            Port.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// 从缓冲区头部取出一帧并去掉 0xEB 后补的 0x00；帧未收齐时返回 false
        /// </summary>
        public static bool TakeFrame(List<byte> buffer, out byte[] frame)
        {
            frame = new byte[] { };
            // Bytes before the head are dropped; with no head at all, the whole buffer is cleared.
            int start = buffer.IndexOf(Proctrol.Head);
            if (start < 0)
            {
                buffer.Clear();
                return false;
            }
            buffer.RemoveRange(0, start);
            var unescaped = new List<byte> { Proctrol.Head };
            int i = 1;
            // Copies bytes until the head, address, command, length, payload and checksum are all
            // present, which is 5 + length bytes. After each 0xEB, the next byte is the stuffed
            // one and is skipped unread.
            while (i < buffer.Count && (unescaped.Count < 4 || unescaped.Count < 5 + unescaped[3]))
            {
                unescaped.Add(buffer[i]);
                i += buffer[i] == Proctrol.Head ? 2 : 1;
            }
            // i past the end means the last 0xEB arrived without its stuffed byte. On false, the
            // buffer still starts at the head for the next call.
            if (unescaped.Count < 4 || unescaped.Count < 5 + unescaped[3] || i > buffer.Count)
                return false;
            buffer.RemoveRange(0, i);
            frame = unescaped.ToArray();
            return true;
        }
    }
}
