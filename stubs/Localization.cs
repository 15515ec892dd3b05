// 替身：代替界面文字的本地化库（本机 NuGet 没有），只有本程序调用的成员。
// LocalizationManager 从提供者加载当前语言的词表，索引器给出当前语言的文字，没有时为 null。
using System.Globalization;

namespace Localization
{
    public interface IVocabolary
    {
        string? this[string key] { get; }
    }

    public class Vocabolary : IVocabolary
    {
        private readonly Dictionary<string, string> terms = new();

        public void Add(string key, string value)
        {
            terms[key] = value;
        }

        public string? this[string key] => terms.TryGetValue(key, out var value) ? value : null;
    }

    public interface IVocabolaryServiceProvider
    {
        Task Initialize();
        Task<IVocabolary> LoadVocabolaryAsync(CultureInfo cultureInfo);
        Task AddOrUpdateTermAsync(IVocabolary vocabolary, string key, string defaultValue = null!);
        Task SaveAsync(IVocabolary vocabolary);
    }

    public class LocalizationManager
    {
        private readonly IVocabolaryServiceProvider provider;
        private IVocabolary? vocabolary;

        private LocalizationManager(IVocabolaryServiceProvider provider)
        {
            this.provider = provider;
        }

        public static LocalizationManager Instance { get; private set; } = null!;

        public static void Init(IVocabolaryServiceProvider provider)
        {
            provider.Initialize().GetAwaiter().GetResult();
            Instance = new LocalizationManager(provider);
        }

        public void SetCulture(CultureInfo culture)
        {
            vocabolary = provider.LoadVocabolaryAsync(culture).GetAwaiter().GetResult();
        }

        public string? this[string key] => vocabolary?[key];
    }
}
