/*
 * Checks that LangServiceProvider, given languages/<culture>.txt files of key,text lines, gives
 * text for the current culture. It should give null for a missing key and the zh-CN text for a
 * culture with no file.
 */
using Localization;
using System.Globalization;

namespace StrandTest.Tests
{
    public class LangServiceProviderTests
    {
        [Fact]
        public void TextFollowsCultureWithZhCnFallback()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(dir, "languages"));
            File.WriteAllLines(Path.Combine(dir, "languages", "zh-CN.txt"), new[] { "log_NoReply,未收到回复" });
            File.WriteAllLines(Path.Combine(dir, "languages", "en-US.txt"), new[] { "log_NoReply,No reply" });
            string current = Environment.CurrentDirectory;
            // The working directory points at the temporary folder only during Init, so the test
            // expects the files to be read there.
            Environment.CurrentDirectory = dir;
            try
            {
                LocalizationManager.Init(new LangServiceProvider());
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            LocalizationManager.Instance.SetCulture(CultureInfo.GetCultureInfo("en-US"));
            Assert.Equal("No reply", LocalizationManager.Instance["log_NoReply"]);
            Assert.Null(LocalizationManager.Instance["message_PortDataReceiveException"]);
            LocalizationManager.Instance.SetCulture(CultureInfo.GetCultureInfo("fr-FR"));
            Assert.Equal("未收到回复", LocalizationManager.Instance["log_NoReply"]);
        }
    }
}
