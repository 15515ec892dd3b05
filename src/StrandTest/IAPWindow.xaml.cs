/*
 * Drives a firmware upgrade over serial through the Proctrol bootloader. The window's own state is
 * kept in updateFlag, and the rest lives in static BootLoader fields. The user picks a .bin file,
 * whose path is stored in BootLoader.FilePath. Starting the upgrade sends a reboot command on the
 * main protocol, closes MainWindow.serial, opens the bootloader port and calls IapBinFile. A 100
 * ms DispatcherTimer then polls BootLoader's offset, length and status flags to drive the progress
 * bar and messages. Completion, an error or a cancel each stop the timer, clear updateFlag and
 * call CancleIAP, and closing is refused while updateFlag is set.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace StrandTest
{
    /// <summary>
    /// IAPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IAPWindow : Window
    {
        /// <summary>
        /// Set only by the constructor that takes a Proctrol; the start button sends the reboot
        /// command through it.
        /// </summary>
        private Proctrol.Proctrol BootProctrol;
        /// <summary>
        /// Instance used for IapBinFile and CancleIAP; the file path, port and status flags are
        /// static on BootLoader and shared.
        /// </summary>
        private Proctrol.BootLoader bootLoader = new Proctrol.BootLoader();
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// True from a confirmed start until completion, error or cancel; it selects the start or
        /// cancel branch of the button and blocks closing.
        /// </summary>
        bool updateFlag = false;
        public IAPWindow(Proctrol.Proctrol proctrol)
        {
            InitializeComponent();
            BootProctrol = proctrol;
            this.Closing += IAPWindow_Closing;
            processBar1.Value = 0;
        }
        public IAPWindow()
        {
            InitializeComponent();
            this.Closing += IAPWindow_Closing;
            processBar1.Value = 0;
        }

        /// <summary>
        /// Closing is refused while an upgrade is running. Otherwise the progress timer stops and
        /// any bootloader session is cancelled.
        /// </summary>
        private void IAPWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if (updateFlag)
            {
                e.Cancel = true;
            }
            else
            {
                timer.Stop();
                bootLoader.CancleIAP();
            }
        }
        private void button_OpenDir_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // The second pattern, *, lets files of any name be chosen despite the .bin label.
            fileDialog.Filter = "bin file (*.bin)|*.bin;*";
            fileDialog.InitialDirectory = GetUserDataDirectory();    //路径缺省值的设定！！
            fileDialog.DefaultExt = ".bin";
            DialogResult result = fileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = fileDialog.FileName;
                // An OK result with an empty name leaves the previously stored path unchanged.
                if (fileName == "")
                {
                    return;
                }
                else
                {
                    lable_FilePath.Content = fileName;
                    // Stored statically, so the start button reads the path from BootLoader, not
                    // from the label.
                    Proctrol.BootLoader.FilePath = fileName;
                }

            }
        }
        private void button_StartCancle_Click(object sender, RoutedEventArgs e)
        {
            if (updateFlag == false)
            {
                string str1 = "程序即将升级，路径为：";
                string str2 = "--请确认文件！";

                if (System.Windows.Forms.MessageBox.Show(str1 + Proctrol.BootLoader.FilePath + str2, "confirm", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                {
                    if (MainWindow.serial != null)
                    {
                        if (MainWindow.serial.IsOpen.Value)
                        {
                            updateFlag = true;
                            button_StartCancle.Content = "取消升级";
                            bootLoader.CancleIAP();
                            Proctrol.BootLoader.iapStartFlg = true;
                            // TimeSpan ticks are 100 ns, so 1,000,000 ticks gives a 100 ms poll
                            // interval.
                            timer.Interval = new TimeSpan(1000000);
                            // The handler is taken off before it is added, so repeated upgrades
                            // in one window keep a single handler.
                            timer.Tick -= Timer_Tick;
                            timer.Tick += new EventHandler(Timer_Tick);
                            // The reboot goes out on the main protocol before its port is closed;
                            // the 100 ms sleep then blocks the UI thread between closing that port
                            // and opening the bootloader's.
                            BootProctrol.SendCmd(Proctrol.CMD.DevReboot);
                            label_FileSize.Content = Proctrol.BootLoader.fileLen;
                            MainWindow.serial.Close();
                            Thread.Sleep(100);
                            if (!Proctrol.BootLoader.Port.IsOpen)
                            {
                                Proctrol.BootLoader.Port.Open();
                            }
                            bootLoader.IapBinFile(Proctrol.BootLoader.FilePath);
                            // The timer starts only after IapBinFile returns, and the window
                            // learns of progress only through the tick handler.
                            timer.Start();
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("端口未打开");
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("端口未打开");
                    }
                }
            }
            else
            {
                // Cancel clears the static start, enable and completed flags, so the next tick
                // reports the waiting state again.
                updateFlag = false;
                Proctrol.BootLoader.iapStartFlg = false;
                Proctrol.BootLoader.iapEnableFlg = false;
                Proctrol.BootLoader.iapComplted = false;
                button_StartCancle.Content = "固件升级";
                timer.Stop();
                bootLoader.CancleIAP();
            }
        }
        /// <summary>
        /// Last seen value of iapEnableFlg; starting at true makes the first tick with the flag
        /// false show the waiting message.
        /// </summary>
        bool statuOld = true;
        private void Timer_Tick(object? sender, EventArgs e)
        {
            label_ProgramSize.Content = Proctrol.BootLoader.fileOffset;
            label_FileSize.Content = Proctrol.BootLoader.fileLen;
            processBar1.Maximum = 100;
            if (Proctrol.BootLoader.fileOffset > 0 && Proctrol.BootLoader.fileLen > 0)
            {
                // The cast keeps the division in floating point, so 512 of 2048 bytes gives 25
                // even when both are integer counts.
                processBar1.Value = (double)Proctrol.BootLoader.fileOffset / Proctrol.BootLoader.fileLen * 100;
            }
            else
            {
                processBar1.Value = 0;

            }
            if (Proctrol.BootLoader.devIapComplted)
            {
                // Status flags are cleared as they are handled, so each event is reported once.
                Proctrol.BootLoader.devIapComplted = false;
                label_Message.Content = "编程完成";
                this.timer.Stop();
                // updateFlag is cleared before Close, so IAPWindow_Closing does not cancel the
                // close and runs its timer stop and CancleIAP again.
                updateFlag = false;
                bootLoader.CancleIAP();
                this.Topmost = false;
                this.Visibility = Visibility.Hidden;
                System.Windows.Forms.MessageBox.Show("已完成升级");
                button_StartCancle.Content = "开始升级";
                this.Close();
                MainWindow.comClosingFlag = true;
            }
            // An error stops polling but leaves the window open with the message shown and the
            // button ready for another start.
            if (Proctrol.BootLoader.iapErrflg)
            {
                Proctrol.BootLoader.iapErrflg = false;
                label_Message.Content = "编程出错，升级取消";
                this.timer.Stop();
                updateFlag = false;
                button_StartCancle.Content = "开始升级";
                bootLoader.CancleIAP();
            }
            // The message changes only when iapEnableFlg flips, so any other message set in
            // between stays until the next change.
            if (Proctrol.BootLoader.iapEnableFlg != statuOld)//发生了改变
            {
                statuOld = Proctrol.BootLoader.iapEnableFlg;
                if (!Proctrol.BootLoader.iapEnableFlg)
                {
                    label_Message.Content = "等待设备发起IAP请求";
                }
                else
                {
                    label_Message.Content = "开始编程";
                }
            }
            // The erase results are one-shot flags too; they are checked after the enable change,
            // so they overwrite its message in the same tick.
            if (Proctrol.BootLoader.chipEraseFlg)
            {
                Proctrol.BootLoader.chipEraseFlg = false;
                label_Message.Content = "数据已擦除";
            }
            if (Proctrol.BootLoader.chipEraseErrFlg)
            {
                Proctrol.BootLoader.chipEraseErrFlg = false;
                label_Message.Content = "数据擦除失败";
            }
        }
        public static string GetUserDataDirectory()
        {
            // Yields the Payload folder inside the user's Documents; CreateDirectory also creates
            // any missing parent folders.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + System.IO.Path.DirectorySeparatorChar + "Payload";

            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }
}
