/*
 * Looks up display text by key in the project's string resources.
 */
namespace ZalraLia
{
    internal class Translator
    {
        public static string Translate(string key)
        {
            var strValue = Properties.strings.ResourceManager.GetString(key);

            // A missing or empty resource entry falls back to returning the key itself.
            return string.IsNullOrEmpty(strValue) ? key : strValue;
        }
    }
}
