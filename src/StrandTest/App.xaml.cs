/*
 * Starts the WPF application: it loads the interface language from the Settings ini file, raises
 * the process priority, and routes NLog output into three timestamped files under
 * Documents/Payload before handing over to the base startup. About five seconds after launch, a
 * background task ends every other process with the same name, so the copy that runs the check
 * survives. Static members give the rest of the program one logger, a database accessor, the ini
 * helper and the chosen language.
 */
using Eldedex.SerialCommon;
using Met2023.Tool;
using MetV6.Tool;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using SqlSugar;
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace StrandTest
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static Dbconnect dbContext = new Dbconnect();
        public static SerialCommon sendserial;
        public static IniHelper iniHelper = new("Settings", "");
        /// <summary>
        /// Holds the language name read at startup, and stays zh-CN when the ini file has no
        /// CurrentLanguage entry.
        /// </summary>
        public static string currLan = "zh-CN";
        private string generalSec = "General";
        protected override void OnStartup(StartupEventArgs e)
        {
            // The task runs on a thread-pool thread and is not awaited, so startup continues at
            // once, and the duplicate check happens about five seconds later.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await Task.Delay(5000);
                checkProcess();
            });
            Localization.LocalizationManager.Init(new LangServiceProvider());
            // The language is read and applied through SetCulture before base.OnStartup runs.
            currLan = iniHelper.ReadValue(generalSec, "CurrentLanguage", "zh-CN");
            Localization.LocalizationManager.Instance.SetCulture(System.Globalization.CultureInfo.GetCultureInfo(currLan));
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
            var config = new LoggingConfiguration();
            var logfile = new NLog.Targets.FileTarget("logfile") { FileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"/Payload/Log/" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".log", Encoding = Encoding.UTF8 };
            // Trace entries go to this .csv file with only the message text as the layout, flushed
            // after each write, so each Trace call becomes one raw data line.
            var datafile = new NLog.Targets.FileTarget("datafile") { CreateDirs = true, KeepFileOpen = false, AutoFlush = true,Layout="${message}", FileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"/Payload/Data/" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".csv", Encoding = Encoding.UTF8 };
            
            var debugfile = new NLog.Targets.FileTarget("debugfile") { CreateDirs = true, KeepFileOpen = false, FileName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"/Payload/Debug/" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".log", Encoding = Encoding.UTF8 };

            // Each file is archived once it grows past 104,857,600 bytes (100 MB).
            logfile.ArchiveAboveSize = 1024 * 1024 * 100;
            datafile.ArchiveAboveSize = 1024 * 1024 * 100;
            debugfile.ArchiveAboveSize = 1024 * 1024 * 100;
            // The rules split levels by target: Info through Fatal go to the log file, only Trace
            // goes to the data file and only Debug goes to the debug file, so no message lands in
            // two files.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, logfile, "*");
            config.AddRule(LogLevel.Trace, LogLevel.Trace, datafile, "*");
            config.AddRule(LogLevel.Debug, LogLevel.Debug, debugfile, "*");

            // Assigning the configuration also reconfigures loggers created earlier, including the
            // static Logger above.
            LogManager.Configuration = config;
            base.OnStartup(e);
        }

        private void checkProcess()
        {
            Console.WriteLine($"程序启动");
            var currentProcess = Process.GetCurrentProcess();
            string processName = Process.GetCurrentProcess().ProcessName;
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 1)
            {
                foreach (var process in processes)
                {
                    if (process.Id == currentProcess.Id)
                    {
                        continue;
                    }
                    process.Kill(true);
                }
            }
        }
    }
    /// <summary>
    /// 数据库连接类
    /// </summary>
    public class Dbconnect
    {
        /// <summary>
        /// Every read checks for the database under Documents/Payload/Database. When it is missing,
        /// the folder is created and SystemParms.db is copied from the current working directory,
        /// and File.Copy throws if that source file does not exist.
        /// </summary>
        public SqlSugarClient db
        {
            get
            {
                if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Payload", "Database", "SystemParms.db")))
                {
                    if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Payload", "Database")))
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Payload", "Database"));
                    File.Copy(Path.Combine(Environment.CurrentDirectory, "SystemParms.db"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Payload", "Database", "SystemParms.db"));
                }

                // A new client is built on each access, and with IsAutoCloseConnection set the
                // connection is opened and closed around each operation.
                return new SqlSugarClient(new ConnectionConfig()
                {
                    ConnectionString = "DataSource=" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Payload", "Database", "SystemParms.db"),
                    DbType = SqlSugar.DbType.Sqlite,
                    IsAutoCloseConnection = true
                });
            }
        }
    }
}
