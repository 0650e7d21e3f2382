using System.Collections.Generic;

namespace MilaNo
{
    /// <summary>
    /// Both language tables should hold the same keys; a key missing from one table makes lookups
    /// in that language show the raw key.
    /// </summary>
    class LanguageManager
    {
        public static string Lang { get; set; } = "en";

        static Dictionary<string, Dictionary<string, string>> langs = new Dictionary<string, Dictionary<string, string>>()
        {
            {"en", new Dictionary<string, string>(){
                {"start update", "Starting update" },
                {"wait for close app", "Waiting for all copies of the program to complete" },
                {"update version", "Updating version" },
                {"end update", "Completing update" },
                {"copy files", "Copying files" },
            }},
            {"ru", new Dictionary<string, string>(){
                {"start update", "Начало обновления" },
                {"wait for close app", "Ожидание завершения все копий программы" },
                {"update version", "Обновление версии" },
                {"end update", "Завершение обновления" },
                {"copy files", "Копирование файлов" },}}
        };

        public static string GetTranslate(string key)
        {
            var langDict = GetDict(Lang);
            // A missing key returns the key itself, so untranslated text shows its lookup key
            // instead of throwing.
            if (!langDict.ContainsKey(key))
                return key;

            return langDict[key];
        }

        static Dictionary<string, string> GetDict(string lang)
        {
            // Unsupported language codes fall back to English, so any Lang value works here.
            if (!langs.ContainsKey(lang))
                lang = "en";

            return langs[lang];
        }
    }
}
