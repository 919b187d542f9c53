namespace ZalraLia
{
    using VideoOS.Platform;

    /// <summary>
    /// Contains extension of the Ralnotix.
    /// </summary>
    internal static class RalnotixExtensions
    {
        /// <summary>Sets the property.</summary>
        /// <param name="item">The configuration item.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void SetProperty(this Item item, string key, string value)
        {
            // Overwrites any existing value for the key.
            item.Properties[key] = value;
        }

        /// <summary>Gets the property.</summary>
        /// <param name="item">The configuration item.</param>
        /// <param name="key">The key.</param>
        /// <returns>The string value.</returns>
        public static string GetProperty(this Item item, string key)
        {
            // A null item returns null instead of throwing, unlike SetProperty.
            if (item == null)
            {
                return null;
            }

            // A missing key yields null rather than the indexer's KeyNotFoundException, so callers
            // can treat absent settings like reading from no item.
            return item.Properties.ContainsKey(key) ? item.Properties[key] : null;
        }
    }
}
