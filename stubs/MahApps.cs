// 替身：代替 MahApps.Metro 的 MetroProgressBar（本机 NuGet 没有），就是普通的 WPF 进度条。
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}
