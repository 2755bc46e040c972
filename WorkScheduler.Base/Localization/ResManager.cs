using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace WorkScheduler.Base.Localization
{
    /// <summary>
    /// Texts of the named resource sets ("WorkScheduler.General", ...). Each set is a .resx in the
    /// assembly that uses it; the set is found among the loaded assemblies by its name.
    /// </summary>
    public static class ResManager
    {
        private static readonly ConcurrentDictionary<string, ResourceManager> managers_ = new();

        /// <summary>
        /// The text of the key, or the default text, or the key itself when the set has no such
        /// text.
        /// </summary>
        public static string GetLanguageText(string resxName, string key, CultureInfo culture = null, string defaultText = null)
        {
            string text = null;
            try
            {
                text = GetResourceManager(resxName)?.GetString(key, culture ?? CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return text ?? defaultText ?? key;
        }

        public static string GetLanguageTextFormat(string resxName, string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetLanguageText(resxName, key), args ?? Array.Empty<object>());
        }

        private static ResourceManager GetResourceManager(string resxName)
        {
            if (managers_.TryGetValue(resxName, out var manager))
                return manager;

            var resourceName = resxName + ".resources";
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .FirstOrDefault(a => a.GetManifestResourceNames().Contains(resourceName));
            if (assembly == null)
                return null;

            return managers_.GetOrAdd(resxName, name => new ResourceManager(name, assembly));
        }
    }
}
