/*
 * Wraps a System.IO.Ports.SerialPort for byte-array traffic and adds a few byte-array helpers. The
 * constructor parses a port spec, checks the port against the COM names listed in the registry,
 * and builds the port. Open starts the port and hooks DataReceived, which reads all pending bytes
 * and raises SerialDataReceived with a new array; Write sends whole arrays. Open, Write, Close and
 * the receive handler share one static lock and a static write flag, so they serialise across
 * every SerialCommon instance. Close raises PortClosing and waits for a running handler to finish
 * before it unhooks and disposes the port; ChangPort goes through Close and then Open.
 */
using System.IO.Ports;
using System.Windows;

namespace Eldedex.SerialCommon
{
    /// <summary>
    /// 常用方法类
    /// </summary>
    public static class Tools
    {
        /// <summary>
        ///合并两个字节序列
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="appbytes"></param>
        /// <returns></returns>
        public static byte[] AddBytes(this byte[] bytes, byte[] appbytes)
        {
            // Returns a new array holding bytes followed by appbytes, and neither input is
            // changed.
            byte[] newbytes = new byte[bytes.Length + appbytes.Length];
            Array.Copy(bytes, 0, newbytes, 0, bytes.Length);
            Array.Copy(appbytes, 0, newbytes, bytes.Length, appbytes.Length);
            return newbytes;
        }

        /// <summary>
        /// 高位在前
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte[] HighEndian(this byte[] buffer)
        {
            // Array.Reverse works in place, so on a little-endian host the caller's own array is
            // reversed and the same reference is returned.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(buffer);//倒序内容 
            return buffer;
        }

        /// <summary>
        /// 对于0xEB , 添加0x00 
        /// </summary>
        /// <returns></returns>
        public static byte[] AddZero(this byte[] buffer)
        {
            // Sized at twice the input so that even an all-0xEB buffer fits. After each 0xEB past
            // index 0, addflag pushes the later bytes one slot right, leaving a zero behind it.
            // For example, {0xEB, 0x01, 0xEB, 0x02} becomes {0xEB, 0x01, 0xEB, 0x00, 0x02}.
            byte[] temp = new byte[buffer.Length * 2];
            int addflag = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                temp[i + addflag] = buffer[i];
                if (buffer[i] == 0xEB && i > 0)
                    addflag ++;
            }
            // Cut to the input length plus one per inserted zero, so a trailing 0xEB keeps its
            // zero as the last byte.
            buffer = new byte[buffer.Length + addflag];
            Array.Copy(temp, 0, buffer, 0, buffer.Length);
            return buffer;
        }
    }
    /// <summary>
    /// 简易的串口通信类
    /// </summary>
    public class SerialCommon : IDisposable
    {
        /// <summary>
        /// COM names taken at construction; the constructor and ChangPort both test names against
        /// this snapshot, so a port attached later counts as unknown.
        /// </summary>
        private string[] portNames;
        /// <summary>
        /// 连接端口配置： COM4,1200,None,8,One
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        public SerialCommon(string portName, int baudRate = 115200, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            // The portName text may carry settings as "COM4,115200,None,8,One". Any that are
            // missing keep the constructor arguments (default 115200).
            this.baudRate = baudRate;
            this.parity = parity;
            this.dataBits = dataBits;
            this.stopBits = stopBits;
            // The spec is upper-cased before splitting, and the parity and stop-bit names are
            // parsed case-insensitively. A non-numeric baud rate or data-bit count throws
            // FormatException, and an unknown enum name throws ArgumentException.
            var cs = portName.ToUpper().Split(',', StringSplitOptions.RemoveEmptyEntries);
            string port = cs.Length > 0 ? cs[0] : "";
            if (cs.Length > 1)
                this.baudRate = int.Parse(cs[1]);
            if (cs.Length > 2)
                this.parity = (Parity)Enum.Parse(typeof(Parity), cs[2], true);
            if (cs.Length > 3)
                this.dataBits = int.Parse(cs[3]);
            if (cs.Length > 4)
                this.stopBits = (StopBits)Enum.Parse(typeof(StopBits), cs[4], true);
            portNames = GetPortDeviceName().ToArray();
            // An unknown or empty port builds an unnamed SerialPort that Open refuses.
            if (string.IsNullOrEmpty(port) || Array.IndexOf(portNames, port) < 0)
            {
                CanOpen = false;
                serialPort = new SerialPort();
                serialPort.BaudRate = this.baudRate;
                serialPort.Parity = this.parity;
                serialPort.DataBits = this.dataBits;
                serialPort.StopBits = this.stopBits;
            }
            else
            {
                // Only a recognised port gets one-second read and write timeouts; the fallback
                // port keeps the SerialPort defaults.
                serialPort = new SerialPort(port, this.baudRate, this.parity, this.dataBits, this.stopBits);
                serialPort.ReadTimeout = 1000;
                serialPort.WriteTimeout = 1000;
            }
        }
        /// <summary>
        /// Field initialisers run before the constructor body, and that body assigns all four
        /// settings, so these values are always replaced.
        /// </summary>
        private int baudRate = 115200;
        private int dataBits = 8;
        private Parity parity = Parity.None;
        private StopBits stopBits = StopBits.One;
        /// <summary>
        /// Cleared by the constructor for an unknown port and set either way by ChangPort. While it
        /// is false, Open does nothing and returns false.
        /// </summary>
        public bool CanOpen { get; private set; } = true;
        private SerialPort? serialPort;
        /// <summary>
        /// 获取端口设备标识
        /// </summary>
        /// <returns></returns>
        private List<string> GetPortDeviceName()
        {
            List<string> list = new List<string>();
            using Microsoft.Win32.RegistryKey? rsg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
            // Each value under this key maps a device to its COM name, and the value data is what
            // is collected. A missing key yields an empty list, which makes every port unknown.
            if (rsg != null)
            {
                string[] list2 = rsg.GetValueNames();//获取本机的串口名
                foreach (string str in list2)
                {
                    string? temp = (string?)rsg.GetValue(str);//获取设备符名称
                    list.Add(temp);
                }
            }
            return list;
        }

        public string PortName
        {
            get
            {
                return serialPort.PortName;
            }
        }
        /// <summary>
        /// The buffer-size and threshold accessors return -1 and ignore writes when there is no
        /// SerialPort object.
        /// </summary>
        public int ReadBufferSize
        {
            get
            {
                if (serialPort != null)
                {
                    return serialPort.ReadBufferSize;
                }
                else return -1;
            }
            set
            {
                if (serialPort != null)
                {
                    serialPort.ReadBufferSize = value;
                }
            }
        }
        public int WriteBufferSize
        {
            get
            {
                if (serialPort != null)
                {
                    return serialPort.WriteBufferSize;
                }
                else return -1;
            }
            set
            {
                if (serialPort != null)
                {
                    serialPort.WriteBufferSize = value;
                }
            }
        }

        public int ReadBufferLength
        {
            get
            {
                // -1 means the port is closed, which sets it apart from an open port with nothing
                // pending.
                return serialPort.IsOpen ? serialPort.BytesToRead : -1;
            }
        }
        public int WriteBufferLength
        {
            get
            {
                return serialPort.IsOpen ? serialPort.BytesToWrite : -1;
            }
        }
        public int ReceivedBytesThreshold
        {
            get
            {
                if (serialPort != null)
                {
                    return serialPort.ReceivedBytesThreshold;
                }
                else return -1;
            }
            set
            {
                if (serialPort != null)
                {
                    serialPort.ReceivedBytesThreshold = value;
                }
            }
        }
        public bool? IsOpen
        {
            get
            {
                if (serialPort != null)
                {
                    return serialPort.IsOpen;
                }
                else return null;
            }
        }
        /// <summary>
        /// 串口数据接收事件
        /// </summary>
        public event EventHandler<ReceivedDataArgs> SerialDataReceived;
        public byte[]? ReceivedData { get; private set; }
        /// <summary>
        /// 打开指定的端口
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            try
            {
                lock (obj)
                {
                    if (CanOpen && !serialPort.IsOpen)
                    {
                        Thread.Sleep(10);
                        // Cleared before opening so that Write and the receive handler, which both
                        // bail out while it is true, work again after a Close.
                        PortClosing = false;
                        // Open adds the handlers on every call, and Close removes them again.
                        serialPort.Open();
                        // Stale input is discarded before DataReceived is hooked, so bytes held by
                        // the driver from before the open are not delivered.
                        while (serialPort.BytesToRead > 0)
                            serialPort.DiscardInBuffer();
                        serialPort.DiscardOutBuffer();
                        serialPort.DataReceived += SerialPort_DataReceived;
                        serialPort.ErrorReceived += SerialPort_ErrorReceived;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("open port error: " + ex.Message);
                return false;
            }
            // Returns CanOpen when nothing throws, so a port that was already open also gives
            // true; any exception is only written to the console and gives false.
            return CanOpen;
        }
        /// <summary>
        /// 丢弃来自串行驱动程序的接收和发送缓冲区的数据。
        /// </summary>
        public void DiscardBuffer()
        {
            if (serialPort.IsOpen)
            {
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }
        }
        /// <summary>
        /// 读事件接收过程中的端口错误
        /// </summary>
        public event EventHandler<SerialErrorReceivedEventArgs> SerialError;
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Listening stays raised while SerialError subscribers run, so Close waits for them to
            // finish.
            Listening = true;
            try
            {
                SerialError?.Invoke(sender, e);
            }
            finally
            {
                Listening = false;
            }
        }
        /// <summary>
        /// 通信写
        /// </summary>
        /// <param name="outbytes"></param>
        public void Write(byte[] outbytes)
        {
            lock (obj)
            {
                // Once Close has begun, writes are silently dropped; a closed port is also skipped
                // without error.
                if (PortClosing)
                {
                    return;
                }
                try
                {
                    if (serialPort.IsOpen)
                    {
                        // isWrite is static and so shared by every instance. The catch clears it
                        // so that a failed write does not leave later writes spinning.
                        while (isWrite)
                            Thread.Sleep(1);
                        isWrite = true;
                        serialPort.Write(outbytes, 0, outbytes.Length);
                        serialPort.BaseStream.Flush();
                        isWrite = false;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("write com error:" + ex.Message);
                    isWrite = false;
                }
            }
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        public void Close()
        {
            // The flag goes up first so that a DataReceived starting now returns at once. Close
            // then polls every 100 ms until a handler already running clears Listening. The wait
            // sits outside the lock because the handler sets Listening before taking that lock, so
            // waiting inside it would block both sides.
            PortClosing = true;
            while (Listening)
            {
                Thread.Sleep(100);
            }
            lock (obj)
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    // The handlers are removed before closing so no event reaches a disposed port;
                    // Open adds them back.
                    serialPort.DataReceived -= SerialPort_DataReceived;
                    serialPort.ErrorReceived -= SerialPort_ErrorReceived;
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    serialPort.Close();
                    Thread.Sleep(100);
                    serialPort.Dispose();
                }
            }

        }

        /// <summary>
        /// Set by Close and cleared by Open.
        /// </summary>
        public bool PortClosing = false;
        private static bool isWrite = false;
        /// <summary>
        /// Static, so there is one monitor for all instances. Monitor is re-entrant, so a
        /// SerialDataReceived subscriber may call Write on the same thread while the handler still
        /// holds the lock.
        /// </summary>
        private static readonly object obj = new object();
        /// <summary>
        /// 串口数据接收的处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived is raised on a SerialPort worker thread, so SerialDataReceived
            // subscribers run there and must marshal any UI work themselves.
            if (PortClosing)
            {
                return;
            }
           
            try
            {
                Listening = true;
                if (serialPort != null && serialPort.IsOpen)
                {
                    if (serialPort.BytesToRead > 0)
                    {
                        lock (obj)
                        {
                            // Takes the pending count once and reads that many bytes into a new
                            // array for each event. The sender passed on is the SerialPort, not
                            // this object, and logging runs after the subscribers return.
                            byte[] data = new byte[serialPort.BytesToRead];
                            serialPort.Read(data, 0, data.Length);
                            SerialDataReceived?.Invoke(sender, new ReceivedDataArgs(data));
                            StrandTest.App.Logger.Info(serialPort.PortName + "-" + data.Length.ToString() + ": " + BitConverter.ToString(data));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the localised text when the key resolves and the built-in text otherwise.
                MessageBox.Show((Localization.LocalizationManager.Instance["message_PortDataReceiveException"] ?? "端口数据接收异常:") + ex.Message);
            }
            finally
            {
                Listening = false;
            }
        }

        /// <summary>
        /// 更改串口
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool ChangPort(string port)
        {
            try
            {
                // Closes first so the name can change. The name is compared as given, without the
                // upper-casing the constructor applies.
                Close();
                if (Array.IndexOf(portNames, port) < 0)
                {
                    // An unknown name leaves the port closed and blocks later Open calls until a
                    // known name is set.
                    this.CanOpen = false;
                    return false;
                }
                else
                {
                    serialPort.PortName = port;
                    this.CanOpen = true;
                    return Open();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("chang port error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Set by the receive and error handlers while they run; Close polls it.
        /// </summary>
        bool Listening = false;
        /// <summary>
        /// 关闭当前连接
        /// </summary>
        public void Dispose()
        {
            // Closes and disposes directly, without setting PortClosing, waiting on Listening or
            // unhooking the handlers as Close does.
            if (serialPort.IsOpen)
                serialPort.Close();
            serialPort.Dispose();
            GC.SuppressFinalize(this);
        }

    }
    /// <summary>
    /// 端口事件接收到数据的参数
    /// </summary>
    public class ReceivedDataArgs : EventArgs
    {
        /// <summary>
        /// The array the receive handler created for this one event.
        /// </summary>
        public byte[] Data;

        public ReceivedDataArgs(byte[] data)
        {
            Data = data;
        }
    }

}
