/*
 * Supplies localized text from comma-separated files. Initialize loads each file in the languages
 * folder under the current directory into a dictionary keyed by file name without extension.
 * LoadVocabolaryAsync returns the entry for a culture's name, falling back to zh-CN. Initialize
 * must run before LoadVocabolaryAsync, which otherwise reads a null dictionary. Adding and saving
 * terms complete at once without storing anything.
 */
using Localization;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace StrandTest
{
    public class LangServiceProvider : IVocabolaryServiceProvider
    {
        Dictionary<string, Vocabolary> all = null;
        public LangServiceProvider()
        {

        }
        public Task AddOrUpdateTermAsync(IVocabolary vocabolary, string key, string defaultValue = null)
        {
            return Task.FromResult(1);
        }

        public Task Initialize()
        {
            all = new Dictionary<string, Vocabolary>();
            var langs = Directory.GetFiles(Path.Combine(Environment.CurrentDirectory, "languages"));
            foreach (var lang in langs)
            {
                Vocabolary temp = new Vocabolary();
                var line = File.ReadAllLines(lang, System.Text.Encoding.UTF8);
                foreach (var l in line)
                {
                    // Each line is key,value, and a line without a comma is skipped. Only the
                    // first two fields are used, so ok,Yes,fine maps ok to Yes, and a value
                    // containing a comma is cut at that comma.
                    var v = l.Split(',');
                    if (v.Length > 1)
                        temp.Add(v[0], v[1]);
                }

                // The key is the file name without extension, so en-US.txt gives en-US; two files
                // that differ only in extension make Dictionary.Add throw ArgumentException.
                all.Add(Path.GetFileNameWithoutExtension(lang), temp);
            }

            return Task.FromResult(all);
        }

        public Task<IVocabolary> LoadVocabolaryAsync(System.Globalization.CultureInfo cultureInfo)
        {
            string selected = "zh-CN";

            // cultureInfo.ToString() gives the culture name, such as en-US. An unknown name falls
            // back to zh-CN, and if there is no zh-CN file either, the indexer throws
            // KeyNotFoundException.
            if (all.ContainsKey(cultureInfo.ToString()))
                selected = cultureInfo.ToString();

            return Task.FromResult<IVocabolary>(all[selected]);
        }

        public Task SaveAsync(IVocabolary vocabolary)
        {
            return Task.FromResult(1);
        }
    }
}
