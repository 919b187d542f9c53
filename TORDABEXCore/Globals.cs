using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace TORDABEX.Core
{
    /// <summary>
    /// Helpers shared by the plug-ins: settings from the plug-in's own .config, log file,
    /// translations from its Properties.strings, stable ids and icon files beside the plug-in.
    /// </summary>
    public static class Globals
    {
        private static readonly object logLocker = new object();
        private static Dictionary<string, string> settings = new Dictionary<string, string>();
        private static Assembly callingAssembly;

        /// <summary>
        /// The plug-in assembly whose folder, settings and strings are used.
        /// </summary>
        public static Assembly CallingAssembly
        {
            get { return callingAssembly ?? Assembly.GetExecutingAssembly(); }
            set { callingAssembly = value; }
        }

        /// <summary>
        /// Folder of CallingAssembly, with a trailing separator.
        /// </summary>
        public static string MyPath
        {
            get { return Path.GetDirectoryName(CallingAssembly.Location) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Reads the appSettings of the .config file that belongs to the given assembly.
        /// </summary>
        public static void LoadSettingsFromConfig(string assemblyPath)
        {
            Dictionary<string, string> leidos = new Dictionary<string, string>();
            try
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(assemblyPath);
                foreach (KeyValueConfigurationElement e in config.AppSettings.Settings)
                    leidos[e.Key] = e.Value;
            }
            catch (ConfigurationErrorsException ex)
            {
                LogIt(true, "Globals", "Settings of " + assemblyPath + " not read: " + ex.Message);
            }
            settings = leidos;
        }

        public static string MySetting(string key, string defaultValue)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void LogIt(bool isError, string source, string message)
        {
            LogIt(isError, source, message, 0);
        }

        /// <summary>
        /// Appends a timestamped line to {assembly name}.log in MyPath; errors are marked ERROR.
        /// </summary>
        public static void LogIt(bool isError, string source, string message, int level)
        {
            try
            {
                string linea = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now, isError ? "ERROR" : "INFO " + level, source, message, Environment.NewLine);
                lock (logLocker)
                {
                    File.AppendAllText(MyPath + CallingAssembly.GetName().Name + ".log", linea);
                }
            }
            catch (Exception) { }
        }

        private static string TextOf(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            try
            {
                ResourceManager rm = new ResourceManager(CallingAssembly.GetName().Name + ".Properties.strings", CallingAssembly);
                return rm.GetString(key);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        public static string Traduce(string key)
        {
            return Traduce(key, key);
        }

        /// <summary>
        /// The text of key in CallingAssembly's Properties.strings, else defaultText, else key.
        /// </summary>
        public static string Traduce(string key, string defaultText)
        {
            return TextOf(key) ?? defaultText ?? key;
        }

        /// <summary>
        /// A control and its children whose Text is a key of the strings get that text.
        /// </summary>
        public static void Traduce(Control control)
        {
            string texto = TextOf(control.Text);
            if (texto != null) control.Text = texto;
            foreach (Control hijo in control.Controls)
                Traduce(hijo);
        }

        /// <summary>
        /// One Guid per text, always the same.
        /// </summary>
        public static Guid GetUIDFromString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }

        /// <summary>
        /// The icon file {name}.ico in MyPath, or null. With a base icon, the file {overlayName}.ico
        /// is drawn over it; when there is none, the base icon is returned if returnBase.
        /// </summary>
        public static Icon GetPic(string name, Icon baseIcon, string overlayName, bool returnBase = false)
        {
            if (baseIcon == null)
                return LoadIcon(string.IsNullOrEmpty(overlayName) ? name : overlayName);

            Icon overlay = LoadIcon(overlayName);
            if (overlay == null) return returnBase ? baseIcon : null;
            using (Bitmap bmp = baseIcon.ToBitmap())
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawIcon(overlay, new Rectangle(0, 0, bmp.Width, bmp.Height));
                }
                return Icon.FromHandle(bmp.GetHicon());
            }
        }

        private static Icon LoadIcon(string name)
        {
            string fichero = MyPath + name + ".ico";
            if (string.IsNullOrEmpty(name) || !File.Exists(fichero)) return null;
            try
            {
                return new Icon(fichero);
            }
            catch (Exception ex)
            {
                LogIt(true, "Globals", "Icon " + fichero + " not read: " + ex.Message);
                return null;
            }
        }
    }
}
