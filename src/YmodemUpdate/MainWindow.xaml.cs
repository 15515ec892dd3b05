/*
 * Sends a chosen binary to the device over an existing SerialCommon link using YMODEM. Picking a
 * file builds every frame up front in UpdatePropotol. The update button then hooks a receive
 * handler, writes a restart command, and lets the device's replies drive the handler through
 * numbered steps. Those steps wait for 'C', send the header, send each block on ACK and resend it
 * on NAK, send EOT twice, and send the empty end frame. The handler runs on the serial worker
 * thread, so UI changes go through Dispatcher.Invoke, which blocks until the UI thread has run
 * them.
 */
using Eldedex.SerialCommon;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace YmodemUpdate
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private UpdatePropotol? updateProtocol;
        private SerialCommon serial;
        /// <summary>
        /// The receive handler's current stage, from 0 to 6. The click handler and the serial
        /// thread both write it.
        /// </summary>
        int step = 0;
        /// <summary>
        /// The update's receive handler on the serial link, taken off before the next one is added.
        /// </summary>
        EventHandler<ReceivedDataArgs>? receiveHandler;
        public MainWindow(SerialCommon serial)
        {
            InitializeComponent();
            this.serial = serial ?? throw new Exception("please connect serial first.");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Binary Files (*.bin)|*.bin|All Files (*.*)|*.*",
                Title = "Select a Binary File"
            };
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                try
                {
                    // 读取文件并初始化Ymodem协议
                    updateProtocol = new UpdatePropotol(filePath);
                    tb_filename.Text = filePath;
                    MessageBox.Show("Ymodem protocol initialized successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // A failed build, such as an unreadable file or a name and size too long for
                    // the header, leaves any earlier updateProtocol in place.
                    MessageBox.Show($"Error initializing Ymodem protocol: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Only step 5 or the no-file check below re-enables the button.
                button.IsEnabled = false;
            }
            // Each click replaces the earlier click's handler on SerialDataReceived, so only one
            // listens.
            step = 0;
            int packIndex = 0;
            progressBar.Value = 0;
            textBoxLog.Text = $"Starting update process...";
            // The bytes received so far, captured by the handler and reset on each click. Each
            // step removes from the front the bytes it has recognised.
            byte[] buffer = new byte[]{ };
            serial.SerialDataReceived -= receiveHandler;
            receiveHandler = (object d, ReceivedDataArgs args) =>
            {
                if (updateProtocol == null)
                    return;
                // The handler is hooked before the file check below, so without a protocol it
                // ignores all data.
                if (args.Data == null || args.Data.Length == 0)
                    return;
                Console.WriteLine($"Received data: {BitConverter.ToString(args.Data)}");
                buffer = buffer.AddBytes(args.Data);
                switch (step)
                {
                    case 0: //开始
                        // The receiver sends 'C' to ask for CRC mode; the header frame goes out
                        // only after it. Bytes before it, such as a reply to the restart
                        // command, are dropped.
                        buffer = buffer.SkipWhile(b => b != UpdatePropotol.CRC).ToArray();
                        if (buffer.Length > 0)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = "sending start frame ... ";
                                progressBar.Value = 10;
                            });
                            // step changes before the header is written so that the reply is
                            // handled by step 1.
                            step = 1;
                            buffer = buffer.AsSpan(1).ToArray();
                            serial.Write(updateProtocol.YmodemStart);
                        }
                        break;
                    case 1:
                        // Waits for two bytes, then needs ACK followed by a second 'C' before it
                        // sends block number 1, stored at index 0.
                        if (buffer.Length < 2)
                            return;
                        if (buffer.Length > 1 && buffer[0] == UpdatePropotol.ACK && buffer[1] == UpdatePropotol.CRC)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = "begin send data ...";
                                // Dispatcher.Invoke is synchronous, so step is already 2 when the
                                // block is written.
                                step = 2;
                                progressBar.Value = 20;
                            });
                            buffer = buffer.AsSpan(2).ToArray();
                            serial.Write(updateProtocol.YmodemData[packIndex]);
                        }
                        break;
                    case 2:
                        // Reached after the ACK for the previous block, so the final block is
                        // written once at index Count - 1 and the EOT goes out when its ACK
                        // arrives; a NAK for it resends it below.
                        if (packIndex == updateProtocol.YmodemData.Count - 1 && buffer[0] == UpdatePropotol.ACK)
                        {
                            step = 3;
                            Dispatcher.Invoke(() =>
                            {

                                progressBar.Value = 90;
                                textBoxLog.Text = "sending data 0x04";
                            });
                            //结束
                            buffer = buffer.AsSpan(1).ToArray();
                            serial.Write(new byte[] { UpdatePropotol.EOT });
                            break;
                        }
                        // Only the first buffered byte is looked at. ACK advances packIndex before
                        // writing, so packIndex names the block awaiting a reply; NAK sends that
                        // same block again.
                        if (buffer[0] == UpdatePropotol.ACK)
                        {
                            packIndex++;
                            Dispatcher.Invoke(() =>
                            {
                                // Integer arithmetic spreads the blocks over 20 to 90 percent;
                                // with 10 blocks, packIndex 3 gives 20 + 210 / 10 = 41.
                                progressBar.Value = 20 + (70 * packIndex / updateProtocol.YmodemData.Count);
                                textBoxLog.Text = $"sending data {packIndex}...";
                            });
                            buffer = buffer.AsSpan(1).ToArray();
                            serial.Write(updateProtocol.YmodemData[packIndex]);
                        }
                        else if (buffer[0] == UpdatePropotol.NAK)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = $"resending data {packIndex}...";
                            });
                            buffer = buffer.AsSpan(1).ToArray();
                            serial.Write(updateProtocol.YmodemData[packIndex]);
                        }
                        break; 
                    case 3:
                        // A NAK to the first EOT makes it go out again, and step 4 then waits for
                        // the ACK and 'C' that come before the end frame.
                        if (buffer[0] == UpdatePropotol.NAK)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = $"receive NAK, sending data 0x04...";
                                progressBar.Value = 95; 
                            });
                            step = 4; buffer = buffer.AsSpan(1).ToArray();
                            serial.Write(new byte[] { UpdatePropotol.EOT });
                        }
                        break;
                    case 4:
                        if (buffer.Length < 2)
                            return;
                        if (buffer[0] == UpdatePropotol.ACK && buffer[1] == UpdatePropotol.CRC)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = "receive ACK & C, sending End Frame"; 
                                step = 5;
                                progressBar.Value = 99;
                            });
                            buffer = buffer.AsSpan(2).ToArray();
                            serial.Write(updateProtocol.YmodemEnd);
                        }
                        break;
                    case 5:
                        if (buffer[0] == UpdatePropotol.ACK)
                        {
                            // Unhooked so that later traffic on the link no longer reaches this
                            // handler.
                            serial.SerialDataReceived -= receiveHandler;
                            Dispatcher.Invoke(() =>
                            {
                                textBoxLog.Text = "receive ACK, update success.";
                                progressBar.Value = 100;
                                tb_update.IsEnabled = true;
                                MessageBox.Show("Update completed successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                                // Step 6 has no case; the handler is already off the link.
                                step = 6;
                            });
                        }
                        break;
                }

            };
            serial.SerialDataReceived += receiveHandler;

            if (updateProtocol == null)
            {
                MessageBox.Show("Please select a binary file first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                tb_update.IsEnabled = true;
                return;
            }
            if (serial == null)
            {
                MessageBox.Show("Please select a serial port first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            textBoxLog.Text = $"Sending restart command to device...";
            // The handler is already hooked when this command goes out, so a 'C' sent in reply is
            // not missed.
            serial.Write(new byte[] { 0xEB, 0x01, 0x2B, 0x03, 0x5A, 0xA5, 0xFF, 0x29 }); // 发送重启命令
        }
    }
    public class UpdatePropotol
    {
        // 定义Ymodem协议的起始帧和结束帧
        const byte SOH = 0x01; // Start of header
        const byte STX = 0x02; // Start of text
        public const byte EOT = 0x04; // End of transmission
        public const byte ACK = 0x06; // Acknowledge
        public const byte NAK = 0x15; // Negative acknowledge
        const byte CAN = 0x18; // Cancel
        public const byte CRC = 0x43; // CRC mode
        string fileName;
        byte[] data;
        /// <summary>
        /// Header frame: SOH, block 0, its complement 0xFF, 128 data bytes and a two-byte CRC, 133
        /// bytes in all.
        /// </summary>
        public byte[] YmodemStart = new byte[1 + 1 + 1 + 128 + 2];
        public byte[] YmodemEnd = new byte[1 + 1 + 1 + 128 + 2];
        /// <summary>
        /// Data frames in send order; index k carries block number k + 1.
        /// </summary>
        public List<byte[]> YmodemData = new();
        public UpdatePropotol(string fileName)
        {
            //读取文件名，文件大小，计算CRC
            //设置起始帧
            this.fileName = Path.GetFileName(fileName);
            YmodemStart[0] = SOH; YmodemStart[1] = 0x00; YmodemStart[2] = (byte)~YmodemStart[1];
            // Header holds the file's name without its folder, a NUL and the decimal size.
            Encoding.ASCII.GetBytes(this.fileName, 0, this.fileName.Length, YmodemStart, 3);
            //读取二进制文件
            data = File.ReadAllBytes(fileName);
            long len = data.Length;
            // The byte at 3 + name length stays zero as the separator, and the size follows at 4 +
            // name length. Name and size must fit in the 128 data bytes, or GetBytes throws;
            // characters outside ASCII are written as '?'.
            Encoding.ASCII.GetBytes(len.ToString(), 0, len.ToString().Length, YmodemStart, 4 + this.fileName.Length);
            var crc = CRC16.ToXmodem(YmodemStart, 3, 128);
            // The CRC covers only the 128 data bytes and is stored high byte first, as ToXmodem
            // returns it.
            YmodemStart[^2] = crc[0];
            YmodemStart[^1] = crc[1];
            // End frame is block 0 with all-zero data, whose CRC is 0, so it stays as allocated;
            // the receiver sees an empty name, which ends the session.
            YmodemEnd[0] = SOH; YmodemEnd[1] = 0x00; YmodemEnd[2] = (byte)~YmodemEnd[1];
            // One block per started kilobyte: a 2500-byte file gives 3, a 1100-byte file gives 2,
            // and an empty file gives none.
            int blockCount = (int)Math.Ceiling(data.Length / (double)0x400);
            for (int i = 1; i <= blockCount; i++)
            {
                // A block with more than 128 bytes left becomes a 1029-byte STX frame, otherwise a
                // 133-byte SOH frame. For 1100 bytes, block 2 has 76 bytes left, so it is SOH with
                // 52 padding bytes. For 2500 bytes, block 3 has 452 left, so it is STX with 572
                // padding bytes.
                var buffer = (data.Length - (i - 1) * 1024 > 128 ? new byte[1 + 1 + 1 + 1024 + 2] : new byte[1 + 1 + 1 + 128 + 2]);
                // Any data bytes the copy does not reach stay at 0x1A as padding.
                Array.Fill(buffer, (byte)0x1A);
                buffer[0] = data.Length - (i - 1) * 1024 > 128 ? STX : SOH;
                // The block number wraps, so block 256 is sent as 0.
                buffer[1] = (byte)i;
                buffer[2] = (byte)~buffer[1];
                Array.Copy(data, (i - 1) * 1024, buffer, 3, Math.Min(1024, data.Length - (i - 1) * 1024));
                // buffer.Length - 5 is the data length, 1024 or 128.
                var crc1 = CRC16.ToXmodem(buffer, 3, buffer.Length - 5);
                buffer[buffer.Length - 2] = crc1[0];
                buffer[buffer.Length - 1] = crc1[1];
                YmodemData.Add(buffer);
            }
        }
    }
}
