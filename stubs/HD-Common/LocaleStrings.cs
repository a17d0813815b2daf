// Replacement for the maker's HD-Common library: the product's names and its string table.
namespace BrilaLix.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class LocaleStrings
    {
        private static Dictionary<string, string> sStrings;

        /// <summary>
        /// The text of key in Locales\en-US.txt beside the program; an unknown key returns the key,
        /// and is logged when logIfMissing is set.
        /// </summary>
        public static string GetLocalizedString(string key, bool logIfMissing = true)
        {
            if (sStrings == null)
            {
                sStrings = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locales", "en-US.txt"))
                    .Where(line => line.Contains("="))
                    .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
            }
            string text;
            if (!sStrings.TryGetValue(key, out text))
            {
                if (logIfMissing)
                {
                    Logger.Warning("No localized string for " + key);
                }
                text = key;
            }
            return text;
        }
    }

    public static class Strings
    {
        public const string ProductDisplayName = "BrilaLix";

        /// <summary>
        /// The name of the mutex that an instance's client holds while it runs.
        /// </summary>
        public static string GetClientInstanceLockName(string vmName)
        {
            return "BrilaLix_Client_Lock_" + vmName;
        }
    }
}
