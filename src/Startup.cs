/*
 * Program entry point and holder of global state. Main opens a log file in the temp folder and
 * reads the command-line flags. It loads the English resource dictionary plus one for the detected
 * language, then sets the asset, config and program-data paths. Finally it either brings an
 * already running instance forward or starts the App with MainWindow. The public static fields are
 * read elsewhere (CommonFunction.UpdateImage uses _Image_path), so they are only valid after Main
 * has set them. LoadLanguage and LoadFont serve strings and fonts for the chosen language, falling
 * back to English and Roboto.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace EvlaNo
{
    public class Startup
    {
        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// ShowWindow command that restores a minimized or maximized window to its normal size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        public static string m_strLang = null;
        public static string _Image_path;
        public static string strConfigPath;
        public static string m_strModulePath;
        public static string m_strProgramDataFolder;
        public static string m_strCosmosProgramDataFolder;
        public static string m_strLogFolder;
        
        /// <summary>
        /// Held in a static field so the single-instance mutex stays referenced while the app runs.
        /// </summary>
        private static System.Threading.Mutex s_Mutex;
        public static TsDotNetLib.Log m_log;
        public static ResourceDictionary langRdDefault = null;
        public static ResourceDictionary langRd = null;
        /// <summary>
        /// Main clears this for Chinese, Japanese and Korean. LoadFont then picks a Noto Sans face
        /// instead of Roboto.
        /// </summary>
        static bool bLatinLanguage = true;
        public static bool _TTFont = false;
        public static bool m_bUninstall = false;
        public static bool m_bSilentMode = false;
        public static bool m_bSkipSteamVRCheck = false;

        [STAThread]
        public static void Main(string[] args)
        {
            // The file name includes the start time to the second, so each run writes a new log
            // file.
            m_log = new TsDotNetLib.Log(System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                "EvlaNo",
                "EvlaNo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt"),
                "EvlaNo");
            // Parse command line arguments
            for (int i = 0; i < args.Length; i++)
            {
                // ToLower makes matching case-insensitive, and both the "-" and "/" prefixes are
                // accepted. Unknown arguments are ignored.
                string strArg = args[i];
                strArg = strArg.ToLower();

                if (string.Compare(strArg, "-uninstall") == 0 || string.Compare(strArg, "/uninstall") == 0)
                    m_bUninstall = true;
                if (string.Compare(strArg, "-silent") == 0 || string.Compare(strArg, "/silent") == 0)
                    m_bSilentMode = true;
                if (string.Compare(strArg, "-skipsteamvrcheck") == 0 || string.Compare(strArg, "/skipsteamvrcheck") == 0)
                    m_bSkipSteamVRCheck = true;
            }
            try
            {
                // English is loaded first and kept separate as the fallback that LoadLanguage
                // reads when a key is missing from the chosen language.
                langRdDefault = Application.LoadComponent(new System.Uri("/EvlaNo;component/Lang/en.xaml", UriKind.Relative)) as ResourceDictionary;

                    try
                {
                    m_strLang = GetLanguage();
                    // The language code becomes part of the pack URI, so a code with no matching
                    // Lang XAML throws and lands in the catch below.
                    langRd = Application.LoadComponent(new System.Uri("/EvlaNo;component/Lang/" + m_strLang + ".xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch (System.Exception err)
                {
                    TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "Normal", String.Format("Get language exception : {0}", err.ToString()));
                    // If English also fails to load here, the outer catch logs the error and Main
                    // returns without showing a window.
                    m_strLang = "en";
                    langRd = Application.LoadComponent(new System.Uri("/EvlaNo;component/Lang/" + m_strLang + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "Normal", String.Format("Load default language : {0}", m_strLang));
                }

                // Only these four codes switch to the CJK fonts.
                if (m_strLang.Equals("zh_CN") || m_strLang.Equals("zh_TW") || m_strLang.Equals("ja") || m_strLang.Equals("ko"))
                {
                    bLatinLanguage = false;
                }

                // BaseDirectory ends with a separator, so callers append bare file names to these
                // paths.
                _Image_path = System.AppDomain.CurrentDomain.BaseDirectory + @"Assets\";
                strConfigPath = System.AppDomain.CurrentDomain.BaseDirectory + @"Config\";

                // Each level is created in turn under the common application data folder.
                // CreateDirectory does nothing for a level that already exists.
                string strProgramDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + "BRARIBEX";
                System.IO.Directory.CreateDirectory(strProgramDataFolder);
                strProgramDataFolder += @"\" + "ObrirexSoftware";
                System.IO.Directory.CreateDirectory(strProgramDataFolder);
                strProgramDataFolder += @"\" + "ObrirexHUB";
                System.IO.Directory.CreateDirectory(strProgramDataFolder);
                m_strProgramDataFolder = strProgramDataFolder;
                m_strModulePath = System.AppDomain.CurrentDomain.BaseDirectory;

                // Process log folder
                m_strLogFolder = System.IO.Path.Combine(m_strProgramDataFolder, "Log");
                // This folder is separate from the temp-folder log file that m_log writes.
                System.IO.Directory.CreateDirectory(m_strLogFolder);

                bool bIsOnlyinstance = false;
                // The assembly's GUID attribute names the mutex, so all running copies of this
                // assembly share it. First throws if the attribute is missing, which ends in the
                // outer catch.
                string strGuid = ((GuidAttribute)Enumerable.First(Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false))).Value;
                s_Mutex = new System.Threading.Mutex(true, strGuid, out bIsOnlyinstance);
                // The mutex was requested as initially owned. When this process created it, the
                // process already holds it and WaitOne(0) succeeds at once. A later process gets
                // false without waiting and exits after bringing the first window forward.
                if (!s_Mutex.WaitOne(0, false))
                {
                    // The existing instance is found by its window title, so that title must stay
                    // "EvlaNo".
                    IntPtr h = FindWindow(null, "EvlaNo");
                    if (h != IntPtr.Zero)
                    {
                        SetForegroundWindow(h);
                        ShowWindowAsync(h, SW_RESTORE);
                    }

                    return;
                }

                App app = new App();
                // The chosen language dictionary becomes the application resources, so UI resource
                // lookups resolve against it. Run blocks until the application shuts down.
                app.Resources = langRd;
                app.Run(new MainWindow());


            }
            catch (System.Exception err)
            {
                // Any start-up failure ends here: it is logged to the temp log file, and the
                // process exits without a window.
                TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "Normal", String.Format("Initial exception : {0}", err.ToString()));
            }
        }

        #region Internal function
        /// <summary>
        /// Returns a code that names a Lang XAML file. A mapped registry language takes priority;
        /// otherwise the Windows UI culture decides, and any exception yields "en".
        /// </summary>
        static string GetLanguage()
        {
            string strLang = "en";
            // The UI culture itself, so es-US and the Chinese regions can be told apart; its
            // two-letter name still gives en for en-US. The Chinese tests below also accept the
            // older names (zh-CHS, zh-CHT) and the script names (zh-Hans, zh-Hant).
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentUICulture;
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Default Language Info:");
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* Name: {0}", culture.Name));
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* Display Name: {0}", culture.DisplayName));
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* English Name: {0}", culture.EnglishName));
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* 2-letter ISO Name: {0}", culture.TwoLetterISOLanguageName));
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* 3-letter ISO Name: {0}", culture.ThreeLetterISOLanguageName));
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("* 3-letter Win32 API Name: {0}", culture.ThreeLetterWindowsLanguageName));

            try
            {
                string strSteamVRLanguageFile = string.Empty;
                string strLanguageName = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config", "SteamLanguageMapping.ini");
                // When Registry.GetRegistryValueCU finds a value, that value is the key into the
                // Language section of Config\SteamLanguageMapping.ini. UNKNOWN is the default for
                // a missing key, so any other result is returned directly and the culture checks
                // are skipped.
                if (TsDotNetLib.Registry.GetRegistryValueCU("SOFTWARE\\Valve\\Steam", "Language", ref strSteamVRLanguageFile))
                {
                    string result = TsDotNetLib.GlobalFunctions.ReadIniFile("Language", strSteamVRLanguageFile, "UNKNOWN", strLanguageName);
                    if (string.Compare(result, "UNKNOWN") != 0)
                    {
                        TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Get language from SteamVR success!");
                        TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("from SteamVR : {0}", result));
                        strLang = result;
                        return strLang;
                    }
                    else
                    {
                        TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Cannot find mapping language from steamVR language mapping");
                    }
                }
                else
                {
                    TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Get language from SteamVR failed!");
                }
                TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Load language by system default start");

                if (culture.TwoLetterISOLanguageName == "zh")
                {
                    // For example, zh-SG maps to zh_CN, while zh-HK and any unlisted Chinese
                    // culture map to zh_TW.
                    if (culture.Name == "zh-CHS" || culture.Name == "zh-CN"
                        || culture.Name == "zh-Hans" || culture.Name == "zh-Hans-HK" || culture.Name == "zh-Hans-MO" || culture.Name == "zh-SG")
                        strLang = "zh_CN";
                    else if (culture.Name == "zh-CHT" || culture.Name == "zh-Hant"
                        || culture.Name == "zh-HK" || culture.Name == "zh-MO" || culture.Name == "zh-TW")
                        strLang = "zh_TW";
                    else
                        strLang = "zh_TW";
                }
                else if (culture.TwoLetterISOLanguageName == "es")
                {
                    if (culture.Name == "es-US")
                    {
                        strLang = "es-US";
                    }
                    else
                    {
                        strLang = "es";
                    }
                }
                else
                {
                    // For example, fr-CA gives "fr" and ja-JP gives "ja". A code without a Lang
                    // file is caught later in Main and replaced by "en".
                    strLang = culture.TwoLetterISOLanguageName;
                }
                TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("final system language: {0}", strLang));
                TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", "Load language by system default end");
            }
            catch
            {
                strLang = "en";

            }
            TsDotNetLib.Log.LogWrite(m_log, TsDotNetLib.LogType.FILE, "GetLanguage", String.Format("final language: {0}", strLang));

            return strLang;
        }
        #endregion
        /// <summary>
        /// Looks up the key in the chosen language first, then in English. A missing key makes the
        /// indexer return null, and ToString then throws, which moves the lookup on to the next
        /// dictionary. A key absent from both returns an empty string.
        /// </summary>
        public static string LoadLanguage(string strKey)
        {
            try
            {
                return langRd[strKey].ToString();
            }
            catch
            {
                try
                {
                    return langRdDefault[strKey].ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns Roboto when bLatinLanguage is set. Otherwise it returns the matching Noto Sans
        /// face from the application's Font resources.
        /// </summary>
        public static FontFamily LoadFont()
        {
            try
            {
                if (bLatinLanguage)
                {
                    return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
                }
                else
                {
                    try
                    {
                        // Calls GetLanguage again rather than reading m_strLang, so the registry
                        // and culture are checked anew and another language block is logged on
                        // every call. A code outside the four cases falls through to Roboto.
                        string strlang = GetLanguage();
                        switch (strlang)
                        {
                            case "zh_CN":
                                return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans SC");

                            case "zh_TW":
                                return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans TC");

                            case "ja":
                                return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans JP");

                            case "ko":
                                return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Noto Sans KR");
                        }
                    }
                    catch (Exception)
                    {
                        // Unlike the other fallbacks, this one returns a default FontFamily, not
                        // Roboto.
                        return new FontFamily();
                    }
                    // For the rest OS languages just return "Roboto"
                    return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
                }
            }
            catch
            {
                return new FontFamily(new Uri("pack://application:,,,/"), "./Font/#Roboto");
            }
        }
    }
}
