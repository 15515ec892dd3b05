/*
 * Opens and closes the device's serial connection and keeps it in static fields that other windows
 * use. Each open creates a new SerialCommon, routes its received chunks to SendCommand.Receive,
 * and points BootLoader.Port at the same port name. Decoded values land in Registers with
 * getDataFlag set; nothing here clears the flag.
 */
using Eldedex.SerialCommon;
using StrandTest.Motors;
using System.IO.Ports;
using System.Windows;

namespace StrandTest
{
    /// <summary>
    /// 主窗口：打开或关闭设备串口，打开配置与升级窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 设备主连接，未打开时为 null
        /// </summary>
        public static SerialCommon? serial;
        /// <summary>
        /// 读命令的回复已收到，值在 Registers 中
        /// </summary>
        public static bool getDataFlag;
        public static Dictionary<int, long?>? Registers;
        /// <summary>
        /// 设备型号：600、10、20、50
        /// </summary>
        public static int currentDeviceType = App.iniHelper.ReadValue("General", "DeviceType", 600);
        /// <summary>
        /// IAP 升级完成时为主连接被关闭而置位
        /// </summary>
        public static bool comClosingFlag;

        public MainWindow()
        {
            InitializeComponent();
            cbPort.ItemsSource = SerialPort.GetPortNames();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (serial?.IsOpen == true)
            {
                serial.Close();
                serial = null;
                btnOpen.Content = "打开串口";
            }
            else
            {
                OpenSerial();
            }
        }

        /// <summary>
        /// 端口文本可带参数，如 COM4,115200,None,8,One
        /// </summary>
        private void OpenSerial()
        {
            // serial is replaced only after a successful open, so a failed open leaves it as it
            // was.
            var newSerial = new SerialCommon(cbPort.Text);
            if (!newSerial.Open())
            {
                MessageBox.Show("串口打开失败：" + cbPort.Text);
                return;
            }
            serial = newSerial;
            serial.SerialDataReceived += Serial_SerialDataReceived;
            // Only the name is copied; BootLoader.Port keeps its own 115200 baud whatever
            // parameters the port text carries.
            Proctrol.BootLoader.Port.PortName = serial.PortName;
            btnOpen.Content = "关闭串口";
        }

        private void Serial_SerialDataReceived(object? sender, ReceivedDataArgs e)
        {
            // Receive returns null until a whole reply to a pending read has passed its CRC check.
            var values = SendCommand.Receive(e.Data);
            if (values != null)
            {
                Registers = values;
                getDataFlag = true;
            }
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            new DeviceSetting40().Show();
        }

        private void btnIAP_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the upgrade window closes, so comClosingFlag is checked only
            // afterwards.
            new IAPWindow(new Proctrol.Proctrol(serial!)).ShowDialog();
            // 升级完成后主连接已被关闭，重新打开
            if (comClosingFlag)
            {
                comClosingFlag = false;
                OpenSerial();
            }
        }

        private void btnYmodem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new YmodemUpdate.MainWindow(serial!).Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            serial?.Close();
        }
    }
}
