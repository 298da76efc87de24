// Stand-in for the support assistant's localization assembly (HP.SupportFramework.Localization):
// serves the program's own translation file for the UI language, in the host's format
// (Resources\Translations\<lang>\localize_<lang>.xml, root LOCALIZATION, one element per key),
// falling back to English and then to the key itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace IXVEVO.SupportFramework.Localization
{
    public class Translations
    {
        private static readonly Lazy<Translations> instance = new Lazy<Translations>(() => new Translations());

        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        private Translations()
        {
            // English first, so that a key the UI language lacks keeps its English text.
            Load("en");
            Load(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public static Translations Instance => instance.Value;

        /// <summary>Lets XAML bind a key: {Binding [KEY], Source={x:Static loc:Translations.Instance}}.</summary>
        public string this[string key] => GetTranslationFromKey(key);

        public string GetTranslationFromKey(string key)
        {
            return key != null && texts.TryGetValue(key, out string text) ? text : key;
        }

        private void Load(string language)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Translations", language, "localize_" + language + ".xml");
            if (File.Exists(file))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    texts[element.Name.LocalName] = element.Value;
                }
            }
        }
    }
}
