namespace TORDABEX.Ralnotix.Common.Properties {
    using System;

    /// <summary>
    /// Textos de Messages.resx.
    /// </summary>
    internal class Messages {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("TORDABEX.Ralnotix.Common.Properties.Messages", typeof(Messages).Assembly);
                return resourceMan;
            }
        }

        internal static string LOG_CONNECTION_ESTABLISHED {
            get { return ResourceManager.GetString("LOG_CONNECTION_ESTABLISHED", resourceCulture); }
        }

        internal static string LOG_CONNECTION_FAILURE {
            get { return ResourceManager.GetString("LOG_CONNECTION_FAILURE", resourceCulture); }
        }

        internal static string ERR_CONNECTION_LOST {
            get { return ResourceManager.GetString("ERR_CONNECTION_LOST", resourceCulture); }
        }

        internal static string ERR_CONNECTION_LOST_DESC {
            get { return ResourceManager.GetString("ERR_CONNECTION_LOST_DESC", resourceCulture); }
        }
    }
}
