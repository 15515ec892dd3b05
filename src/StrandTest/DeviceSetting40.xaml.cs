/*
 * Edits six device parameters in a window. The write button packs six text-box values into a
 * 13-byte big-endian frame and sends it as a register write over MainWindow.serial. The read
 * button sends a register read and starts a background thread that polls MainWindow.getDataFlag,
 * then copies registers 40001 to 40006 into the boxes on the UI thread. The factory button fills
 * the same boxes from an ini entry chosen by MainWindow.currentDeviceType, and lost-focus handlers
 * reset text that fails a numeric pattern. Closing the window sets colseFlag, which ends a polling
 * thread still waiting for a reply.
 */
using Eldedex.SerialCommon;
using StrandTest.Motors;
using Proctrol;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace StrandTest
{
    /// <summary>
    /// 配置窗口
    /// </summary>
    public partial class DeviceSetting40 : Window
    {
        /// <summary>
        /// Set by Window_Closing and read by the WaitReadR thread, which returns on its next check,
        /// within about 100 ms of the window closing.
        /// </summary>
        private bool colseFlag;
        /// <summary>
        /// Section name under which btnFactorySet_Click looks up the factory-default keys in the
        /// ini file.
        /// </summary>
        string generalSec = "General";
        /// <summary>
        /// Last factory entry split into fields; being public and static, it keeps the last loaded
        /// values after this window closes, and any code can read it.
        /// </summary>
        public static string[] factoryDatas;
        public DeviceSetting40()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            // Without a serial connection the click does nothing and shows no message.
            if (MainWindow.serial != null)
            {
                // If any of the six boxes is empty, the write is dropped without a message; the |
                // operator evaluates all six checks rather than stopping at the first empty one.
                if (string.IsNullOrEmpty(tb1.Text.ToString()) |
                    string.IsNullOrEmpty(tb2.Text.ToString()) |
                    string.IsNullOrEmpty(tb3.Text.ToString()) |
                    string.IsNullOrEmpty(tb4.Text.ToString()) |
                    string.IsNullOrEmpty(tb5.Text.ToString()) |
                    string.IsNullOrEmpty(tb6.Text.ToString())
                    )
                {
                    return;
                }


                // Disabled while the frame is built, and enabled again both on the error path and
                // after the send call returns.
                btnWrite.IsEnabled = false;
                // Frame layout built below, 13 bytes in all: index 1 byte, barcode 4, date 4,
                // angle 1, encoder steps 1, pulses 2.
                byte[] values = new byte[] { };
                try
                {
                    // Convert.ToByte throws on values above 255 or non-numeric text; the write
                    // is then refused with a message and the button enabled again.
                    byte[] value1 = new byte[] { Convert.ToByte(tb1.Text) };//序号
                    // Fields are added in the order of the layout above, index first, so
                    // reordering these statements changes the frame the device receives.
                    values = Tools.AddBytes(values, value1);
                    byte[] value2 = BitConverter.GetBytes(Convert.ToUInt32(tb2.Text));//条码号
                    // The device expects big-endian, so the little-endian host bytes are reversed;
                    // 20240705 goes out as 01 34 D9 41.
                    if(BitConverter.IsLittleEndian) Array.Reverse(value2);
                    values = Tools.AddBytes(values, value2);
                    // The date is sent as a plain number, so 20240705 is the integer 20240705 and
                    // not a packed date.
                    byte[] value3 = BitConverter.GetBytes(Convert.ToUInt32(tb3.Text));//年月日   
                    if (BitConverter.IsLittleEndian) Array.Reverse(value3);
                    values = Tools.AddBytes(values, value3);
                    // Only Convert.ToByte's 0 to 255 limit is checked here; the 20-30 range in the
                    // note is not tested.
                    byte[] value4 = new byte[] { Convert.ToByte(tb4.Text) };//Chn0_3ElectricalAngle电角度数 20-30
                    values = Tools.AddBytes(values, value4);
                    byte[] value5 = new byte[] { Convert.ToByte(tb5.Text) };//绝对值码盘步数 30 
                    values = Tools.AddBytes(values, value5);
                    // Convert.ToInt16 accepts -32768 to 32767. The note's formula 45*2*10/0.125
                    // gives 7200, which is sent as 1C 20; a negative entry goes out in two's
                    // complement, -1 as FF FF.
                    byte[] value6 = BitConverter.GetBytes(Convert.ToInt16(tb6.Text));//收绕1圈需要5V脉冲个数 45*2*10/0.125
                    if(BitConverter.IsLittleEndian) Array.Reverse(value6);
                    values = Tools.AddBytes(values, value6);
                }
                catch (Exception ex)
                {
                    // Only the exception text is shown; the message does not say which box failed.
                    MessageBox.Show("输入值无效：" + ex.Message);
                    btnWrite.IsEnabled = true;
                    return;
                }

                // The 6 here is the register count: the device keeps each of the six values in
                // one register, 40001..40006.
                StrandTest.Motors.SendCommand.SendWriteRegister(MainWindow.serial, 1, Register.地址位, values, 6);

                // The button is re-enabled right after the send call returns; no reply is checked
                // here.
                btnWrite.IsEnabled = true;
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.serial != null)
            {
                // The returned Task is kept in a local and not awaited; the reply is picked up by
                // WaitReadR through MainWindow.getDataFlag.
                Task task = SendCommand.SendReadRegister(MainWindow.serial, 1, Register.地址位, 6);
                // The waiting runs on its own thread so the UI stays responsive, and IsBackground
                // lets the process exit while it is still running.
                Thread thread = new Thread(WaitReadR);
                thread.IsBackground = true;
                thread.Start();
            }
        }
        private void WaitReadR()
        {
            // Start time for the 6-second reply timeout.
            var dateTimeBefor = System.DateTime.Now;
            while (true)
            {
                // Each pass sleeps about 110 ms in two steps and checks the close flag between
                // them, so the 6 s timeout takes about 55 passes.
                Thread.Sleep(100);
                if (colseFlag)
                {
                    return;
                }
                Thread.Sleep(10);
                if (MainWindow.getDataFlag)
                {
                    // Dispatcher.Invoke runs the copy on the UI thread and blocks until it is
                    // done, because the text boxes may only be touched from the thread that owns
                    // them.
                    this.Dispatcher.Invoke(() =>
                    {
                        // The ! only silences the nullable warning; it adds no check at run time.
                        this.tb1.Text = MainWindow.Registers![40001].Value.ToString();
                        this.tb2.Text = MainWindow.Registers[40002].Value.ToString();
                        this.tb3.Text = MainWindow.Registers[40003].Value.ToString();
                        this.tb4.Text = MainWindow.Registers[40004].Value.ToString();
                        this.tb5.Text = MainWindow.Registers[40005].Value.ToString();
                        this.tb6.Text = MainWindow.Registers[40006].Value.ToString();
                    }
                    );
                    // Cleared after the copy, so a later read waits for a fresh reply instead of
                    // reusing this one.
                    MainWindow.getDataFlag = false;
                    return;
                }
                // After 6 s without data, the pending answer name is cleared and a localized
                // no-reply text is shown, falling back to the Chinese text when the lookup returns
                // null.
                if (System.DateTime.Now.Subtract(dateTimeBefor).TotalSeconds > 6)
                {
                    SendCommand.WaitAnswer.Name = null;
                    MessageBox.Show(Localization.LocalizationManager.Instance["log_NoReply"] ?? "未收到回复");
                    return;
                }
            }
        }

        private void tb1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }
        /// <summary>
        /// Digits only: an empty or blank box is left alone, so the write check still catches it,
        /// and any other non-digit text such as 12a or -5 becomes 0.
        /// </summary>
        private void tb1_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            Regex regex1 = new Regex("^\\d*$");
            if (text != null && !string.IsNullOrWhiteSpace(text.Text))
            {
                if (!regex1.IsMatch(text.Text))
                {
                    text.Text = "0";
                }
            }
        }
        private void tb8_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // Digits with an optional point and up to two decimals: 3.45 and 3. pass, while .5 and
            // 3.456 become 0.00.
            Regex regex1 = new Regex("^[0-9]+(\\.[0-9]{0,2})?$");
            if (text != null && !string.IsNullOrWhiteSpace(text.Text))
            {
                if (!regex1.IsMatch(text.Text))
                {
                    text.Text = "0.00";
                }
            }
        }
        private void tb9_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // Same rule as tb8_LostFocus but with at most one decimal: 2.5 passes and 2.55 becomes
            // 0.0.
            Regex regex1 = new Regex("^[0-9]+(\\.[0-9]{0,1})?$");
            if (text != null && !string.IsNullOrWhiteSpace(text.Text))
            {
                if (!regex1.IsMatch(text.Text))
                {
                    text.Text = "0.0";
                }
            }
        }
        private void tb10_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // Digits only, as in tb1_LostFocus.
            Regex regex1 = new Regex("^\\d*$");
            if (text != null && !string.IsNullOrWhiteSpace(text.Text))
            {
                if (!regex1.IsMatch(text.Text))
                {
                    text.Text = "0";
                }
            }
        }
        private void tb12_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = sender as TextBox;
            // Digits only, as in tb1_LostFocus.
            Regex regex1 = new Regex("^\\d*$");
            if (text != null && !string.IsNullOrWhiteSpace(text.Text))
            {
                if (!regex1.IsMatch(text.Text))
                {
                    text.Text = "0";
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the flag is set; a WaitReadR thread sees it on its next pass and returns
            // without touching the closed window.
            colseFlag = true;
        }

        private void btnFactorySet_Click(object sender, RoutedEventArgs e)
        {
            // Device types 600, 10, 20 and 50 each read their own ini key; for any other type the
            // boxes stay as they are.
            if(MainWindow.currentDeviceType == 600)
            {
                // The entry holds six comma-separated fields in box order: index, barcode, date,
                // angle, steps and pulses. The third argument is the default passed to ReadValue.
                // An entry with fewer than six fields makes the indexing below throw
                // IndexOutOfRangeException.
                var result = App.iniHelper.ReadValue(generalSec, "Fac4T150", "1,1502024001,20240705,30,0,0");
                factoryDatas = result.Split(',');
                tb1.Text = factoryDatas[0];
                tb2.Text = factoryDatas[1];
                tb3.Text = factoryDatas[2];
                tb4.Text = factoryDatas[3];
                tb5.Text = factoryDatas[4];
                tb6.Text = factoryDatas[5];
            }
            else if (MainWindow.currentDeviceType == 10)
            {
                var result = App.iniHelper.ReadValue(generalSec, "Fac4T010", "1,0102024001,20240705,30,0,0");
                factoryDatas = result.Split(',');
                tb1.Text = factoryDatas[0];
                tb2.Text = factoryDatas[1];
                tb3.Text = factoryDatas[2];
                tb4.Text = factoryDatas[3];
                tb5.Text = factoryDatas[4];
                tb6.Text = factoryDatas[5];
            }
            else if (MainWindow.currentDeviceType == 20)
            {
                var result = App.iniHelper.ReadValue(generalSec, "Fac4T020", "1,0202024001,20240705,30,0,0");
                factoryDatas = result.Split(',');
                tb1.Text = factoryDatas[0];
                tb2.Text = factoryDatas[1];
                tb3.Text = factoryDatas[2];
                tb4.Text = factoryDatas[3];
                tb5.Text = factoryDatas[4];
                tb6.Text = factoryDatas[5];
            }
            else if (MainWindow.currentDeviceType == 50)
            {
                // Besides its own barcode prefix, the type 50 default differs from the others in
                // its angle field, 10 instead of 30.
                var result = App.iniHelper.ReadValue(generalSec, "Fac4T050", "1,0502024001,20240705,10,0,0");
                factoryDatas = result.Split(',');
                tb1.Text = factoryDatas[0];
                tb2.Text = factoryDatas[1];
                tb3.Text = factoryDatas[2];
                tb4.Text = factoryDatas[3];
                tb5.Text = factoryDatas[4];
                tb6.Text = factoryDatas[5];
            }
        }
    }
}
