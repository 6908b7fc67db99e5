/*
 * Drives a WPF setup wizard. It checks which add-on services can be installed, copies an updater
 * package, runs the updater and an update manager elevated, and then shows a finish page or an
 * error page. The constructor builds each page once and keeps it in a static field, and ChangePage
 * swaps those pages into the frame, while other code reaches the window and its view model through
 * static accessors. On load, interactive mode copies the updater into the temp folder and runs
 * DoServiceCheck, which fills the view model's service list; DoInstall later runs StartInstall
 * step by step on a background thread, and silent mode runs StartSilentInstall instead and ends by
 * launching a console program and shutting down. Worker code reaches the view model and the pages
 * through Dispatcher.Invoke, and in interactive mode a failing step reports its message through
 * UpdateErrorMessageEvent before showing the error page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using TsDotNetLib;

using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Principal;
using IWshRuntimeLibrary;

using File = System.IO.File;
using Application = System.Windows.Application;
using Timer = System.Threading.Timer;
using ProgressBar = System.Windows.Controls.ProgressBar;
using static TsDotNetLib.ConstDef;
using EvlaNo.ViewModel;
using EvlaNo.Model;
using EvlaNo.Pages;
using System.Linq;
using System.Windows.Shell;

namespace EvlaNo
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signature of the error notification: the localized text plus optional link numbers,
        /// paired by position with the %LINK: markers in that text and acted on by
        /// LinkEventTrigger, such as 103 for the support page after a network error.
        /// </summary>
        public delegate void UpdateErrorMessageHandler(string strErrorMsg, int[] arnButtonNumber = null);
        /// <summary>
        /// Static, so a subscriber does not need to hold the window; it is raised only through
        /// SetErrorMessage, and with no subscriber the message is dropped.
        /// </summary>
        public static event UpdateErrorMessageHandler UpdateErrorMessageEvent;
        private enum StepPanelEnum
        {
            Prepare_Page = 0,
            Progressing_Page = 1,
            Finished_Page = 2,
            Error_Page = 3
        }

        /// <summary>
        /// Named event created in the constructor and signaled once in the Closing handler, so
        /// anything that opens the same name can learn that this window is ending.
        /// </summary>
        private EventWaitHandle m_hEventTerminate = null;
        /// <summary>
        /// Holds the state the pages bind to: install folders, the progress value, the service list
        /// and the user's choices. Worker threads must reach it through the dispatcher.
        /// </summary>
        private MainWindowViewModel mainWindowViewModel = new MainWindowViewModel();
        /// <summary>
        /// One-shot timer created by StartInstall. Each exit path of that method disposes it;
        /// silent mode never creates it, which is why those paths and the Loaded handler test it
        /// for null.
        /// </summary>
        System.Threading.Timer fakeProcessForCopyFile;

        /// <summary>
        /// Last constructed window, kept so that static code and GetMainWindowInstance can reach
        /// the live instance.
        /// </summary>
        static MainWindow MainWindowInstance = null;
        /// <summary>
        /// The pages are built once in the constructor and reused by every navigation, so a page
        /// keeps its state when the wizard returns to it.
        /// </summary>
        static EntrySelectServicePage entrySelectServicePage = null;
        static SelectInstallFolderPage selectInstallFolderPage = null;
        static ProcessErrorPage processErrorPage = null;
        static InstallProcessingPage installProcessingPage = null;
        static PreparingPage preparingPage = null;
        static InstallFinishPage installFinishPage = null;

        /// <summary>
        /// Sets the font, creates the terminate event, logs the product, build and language
        /// details, resolves the default install folder, builds every page and shows the service
        /// selection page.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            FontFamily = Startup.LoadFont();

            // Save current instance
            MainWindowInstance = this;

            // Init Event Handle
            bool bResult = false;
            // bResult receives an extra result from the helper and is not read afterwards.
            m_hEventTerminate = GlobalFunctions.CreateEventForEveryone(true, false, ConstDef.EventName.IPCEVENT_EVLANO_TERMINATE, ref bResult);

            string version = GlobalFunctions.ReadIniFile("ProductVersion", "Version", "Unknown", Startup.m_strModulePath + "\\Version.txt");
            WriteLog("EvlaNo Product Version : " + version, "MainWindows");

            // The assembly full name includes its version, so the log records exactly which build
            // is running.
            Assembly appAssembly = Assembly.GetExecutingAssembly();
            WriteLog("EvlaNo APP version : " + appAssembly.FullName, "MainWindows");

            WriteLog("Language : " + Startup.m_strLang, "MainWindows");
            // Culture details are only logged; if reading them fails, the exception goes to the
            // log and the window still opens.
            try
            {
                // Parent of the UI culture is its neutral culture; for example, zh-TW gives zh.
                CultureInfo ci = CultureInfo.CurrentUICulture.Parent;
                WriteLog("Default windows language Info:", "MainWindows");
                WriteLog("Name -> " + ci.Name, "MainWindows");
                WriteLog("Display Name -> " + ci.DisplayName, "MainWindows");
                WriteLog("English Name -> " + ci.EnglishName, "MainWindows");
                WriteLog("2-letter ISO Name -> " + ci.TwoLetterISOLanguageName, "MainWindows");
                WriteLog("3-letter ISO Name -> " + ci.ThreeLetterISOLanguageName, "MainWindows");
                WriteLog("3-letter Win32 API Name -> " + ci.ThreeLetterWindowsLanguageName, "MainWindows");
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "MainWindows");
            }

            string strPath = string.Empty;
            // The path an earlier install wrote to the registry decides the default folder. The
            // read status in ret is not checked; only whether a path came back matters.
            ENUM_REGISTRY_READ_RETURN ret = Registry.GetRegistryValueLM("SOFTWARE\\Wow6432Node\\BraribexViveHub", "AppPath", ref strPath);
            if (string.IsNullOrEmpty(strPath))
            {
                WriteLog("No installed folder found from registry.", "MainWindows");
                // Fallback when nothing is installed: the 64-bit Program Files folder from
                // %ProgramW6432% plus the product folder name.
                strPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "VIVE Hub");
            }
            // strSelectInstallFolder is the parent folder offered to the user, and
            // strInstallFolder appends the product subfolder to it; every install step works under
            // strInstallFolder.
            mainWindowViewModel.strSelectInstallFolder = strPath;
            mainWindowViewModel.strInstallFolder = Path.Combine(strPath, "VIVE Hub");

            entrySelectServicePage = new EntrySelectServicePage();
            selectInstallFolderPage = new SelectInstallFolderPage();
            processErrorPage = new ProcessErrorPage();
            installProcessingPage = new InstallProcessingPage();
            preparingPage = new PreparingPage();
            installFinishPage = new InstallFinishPage();

            // The first page is placed in a nested Frame as content rather than navigated to; the
            // first ChangePage call replaces this wrapper with the target page itself.
            MainFrame.Content = new Frame() { Content = entrySelectServicePage };
        }

        /// <summary>
        /// Opens the log lazily on first use, so any method can log even before logging has begun
        /// elsewhere. Every log line in this window passes through here.
        /// </summary>
        private void WriteLog(string strLog, string strCategory = "MainWindows")
        {
            if (!LogManager.IsLogReady())
            {
                LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo");
            }
            LogManager.WriteLog(strLog, strCategory);
        }

        /// <summary>
        /// Only reports whether a network interface is up; it does not show that the download
        /// server can be reached.
        /// </summary>
        private bool NetworkAvailableVerify()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Called from the Loaded handler. It shows the preparing page at 40%, checks the network,
        /// runs the temp updater through DoUpdateService, and then moves to the service selection
        /// page or to the error page. Returns true only when the service list was read; any
        /// exception is logged and gives false.
        /// </summary>
        public async Task<bool> DoServiceCheck()
        {
            bool bSuccess = false;

            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    SetProgress(40);
                    ChangePage(PageIndex.CHECK_SERVICE_URL_PAGE);
                }));

                // Offline: the updater is not run, and the error page offers link 103, which
                // LinkEventTrigger maps to the support page.
                bool bNetworkAvailable = NetworkAvailableVerify();
                if (!bNetworkAvailable)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        int[] arnButtonNumber = { 103 };
                        SetErrorMessage(Startup.LoadLanguage("ErrorPanelInternetErrorFailed"), arnButtonNumber);
                        ChangePage(PageIndex.ERROR_PAGE);
                    }));
                }
                else
                {
                    // The Loaded handler copies the updater into the temp folder just before this
                    // call. Without that copy, DoUpdateService finds no Updater.exe and returns
                    // false.
                    bSuccess = await DoUpdateService(Path.GetTempPath());
                    if (!bSuccess)
                    {
                        WriteLog("Check and update serivce model list Fail", "MainWindows");
                        Dispatcher.Invoke(new Action(() =>
                        {
                            SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                            ChangePage(PageIndex.ERROR_PAGE);
                        }));
                    }
                    else
                    {
                        WriteLog("Check and update serivce model list success", "MainWindows");
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Set only on success, just before showing the service selection page,
                            // which now holds the freshly read service list.
                            MainWindowInstance.mainWindowViewModel.bServiceCheckResult = true;
                            ChangePage(PageIndex.PREPARE_PAGE);
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(e.ToString(), "MainWindows");
            }

            return bSuccess;
        }

        /// <summary>
        /// Maps a PageIndex to its cached page and navigates the frame to it. It must run on the UI
        /// thread, which is why worker code wraps it in Dispatcher.Invoke.
        /// </summary>
        public void ChangePage(PageIndex pageIndex)
        {
            Page page = null;
            switch (pageIndex)
            {
                // PREPARE_PAGE maps to the service selection page, and CHECK_SERVICE_URL_PAGE maps
                // to the preparing page, so enum names and page classes do not pair by name.
                case PageIndex.PREPARE_PAGE:
                    page = entrySelectServicePage;
                    break;
                case PageIndex.SELECT_INSTALL_PATH_PAGE:
                    page = selectInstallFolderPage;
                    break;
                case PageIndex.ERROR_PAGE:
                    page = processErrorPage;
                    break;
                case PageIndex.PROGRESSING_PAGE:
                    page = installProcessingPage;
                    break;
                case PageIndex.CHECK_SERVICE_URL_PAGE:
                    page = preparingPage;
                    break;
                case PageIndex.FINSHED_PAGE:
                    page = installFinishPage;
                    break;
            };
            MainFrame.Navigate(page);
        }

        /// <summary>
        /// Uses the same mapping as ChangePage but returns the page object without navigating. It
        /// returns null for an unmapped index, or before any window has built the pages.
        /// </summary>
        public static object GetPageInstance(PageIndex pageIndex)
        {
            object pageObj = null;
            switch (pageIndex)
            {
                case PageIndex.PREPARE_PAGE:
                    pageObj = entrySelectServicePage;
                    break;
                case PageIndex.SELECT_INSTALL_PATH_PAGE:
                    pageObj = selectInstallFolderPage;
                    break;
                case PageIndex.ERROR_PAGE:
                    pageObj = processErrorPage;
                    break;
                case PageIndex.PROGRESSING_PAGE:
                    pageObj = installProcessingPage;
                    break;
                case PageIndex.CHECK_SERVICE_URL_PAGE:
                    pageObj = preparingPage;
                    break;
                case PageIndex.FINSHED_PAGE:
                    pageObj = installFinishPage;
                    break;
            };
            return pageObj;
        }

        public static MainWindow GetMainWindowInstance()
        {
            return MainWindowInstance;
        }

        /// <summary>
        /// Returns the window's single view model instance, the same one that the worker code
        /// updates.
        /// </summary>
        public MainWindowViewModel GetMainWindowViewModel()
        {
            return mainWindowViewModel;
        }

        #region UI EVENT

        /// <summary>
        /// On close, it logs, flushes and stops the log, then signals the terminate event; because
        /// the log is stopped first, nothing after this point is logged.
        /// </summary>
        private void EvlaNoMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WriteLog("Terminated.", "MainWindows");

            LogManager.FlushLog(false);
            LogManager.StopLog();

            m_hEventTerminate.Set();
            // Cleared after Set, so the field no longer refers to the handle.
            m_hEventTerminate = null;
        }

        /// <summary>
        /// Only logs which mode is beginning; the work itself starts from the Loaded handler.
        /// </summary>
        private void EvlaNoMainWindow_ContentRendered(object sender, EventArgs e)
        {
            if (Startup.m_bSilentMode)
                WriteLog("Begin silent install.", "MainWindows");
            else
                WriteLog("Begin install / update.", "MainWindows");
        }

        private void EvlaNoMainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless window by any area that does not handle the mouse
            // itself; DragMove needs the left button down, which this event guarantees.
            DragMove();
        }

        // Create RichText
        public void CreateRichText(RichTextBox richTextbox, string strText, int[] arnButtonNumber = null)
        {
            // Pulls markers of the form %LINK:text%$ out of strText and records where each link
            // text sits once the markers are gone. For example, "See %LINK:here%$ now" becomes
            // "See here now", with nStart 4 and nEnd 8.
            List<HyperLinkStructure> listHyperLink = new List<HyperLinkStructure>();
            string strWording = strText;

            while (true)
            {
                // nPos stays 0 because each pass removes the markers it found, so a search from
                // the start always finds the next unprocessed link.
                int nPos = 0;

                int nStart = strWording.IndexOf("%LINK:", nPos);
                if (nStart < 0) { break; }
                // Searches past the six-character "%LINK:" marker. A missing "%$" gives -1, which
                // fails this test and ends parsing, leaving that start marker in the text as plain
                // characters.
                int nEnd = strWording.IndexOf("%$", nStart + 6);
                if (nEnd < (nStart + 6)) { break; }

                HyperLinkStructure hyperLink = new HyperLinkStructure();
                hyperLink.nStart = nStart;
                // Subtracts 6 because removing "%LINK:" shifts the end left by its length. In the
                // example, "%$" at 14 gives 8, one past the final letter of "here".
                hyperLink.nEnd = nEnd - 6;
                listHyperLink.Add(hyperLink);

                // The end marker is removed first so that nStart stays valid; removing the start
                // marker first would shift the text under nEnd by six characters.
                strWording = strWording.Remove(nEnd, 2);
                strWording = strWording.Remove(nStart, 6);
            }

            // Link numbers pair with links by position. If the counts differ, the method logs and
            // returns before the text box is touched, so its old content stays.
            if (arnButtonNumber != null)
            {
                if (listHyperLink.Count != arnButtonNumber.Length)
                {
                    WriteLog("Wording link number doesn't match button number count", "MainWindows");
                    return;
                }
                else
                {
                    for (int i = 0; i < listHyperLink.Count; ++i)
                    {
                        HyperLinkStructure hyperLink = listHyperLink[i];
                        hyperLink.nLinkNum = arnButtonNumber[i];
                        listHyperLink[i] = hyperLink;
                    }
                }
            }

            Paragraph paragraph = new Paragraph();
            paragraph.Margin = new Thickness(0);
            paragraph.LineHeight = 20;

            int nCurrentPos = 0;
            // Links are consumed in the order found, which is left to right, so nCurrentPos only
            // moves forward.
            while (nCurrentPos != strWording.Length)
            {
                if (listHyperLink.Count > 0)
                {
                    HyperLinkStructure hyperLink = listHyperLink[0];

                    if (hyperLink.nStart > nCurrentPos)
                    {
                        // Plain text between the current position and the next link gets the
                        // normal text colour; a link that starts right at the current position
                        // adds no plain run.
                        Run run = new Run(strWording.Substring(nCurrentPos, hyperLink.nStart - nCurrentPos));
                        run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                        paragraph.Inlines.Add(run);
                    }

                    // Add hyperlink
                    Hyperlink hyperLinkText = new Hyperlink();
                    hyperLinkText.IsEnabled = true;
                    // The link text spans nStart up to nEnd, both measured in the marker-free
                    // wording.
                    hyperLinkText.Inlines.Add(strWording.Substring(hyperLink.nStart, hyperLink.nEnd - hyperLink.nStart));
                    // The fixed URI is needed for the click to raise RequestNavigate.
                    // MainFrame_Navigating cancels navigation to it, and the handler below
                    // performs the real action.
                    hyperLinkText.NavigateUri = new Uri("https://www.vendor.example/tw/");
                    hyperLinkText.RequestNavigate += (sender, args) =>
                    {
                        // hyperLink is declared inside the loop body, so each handler keeps its
                        // own link number instead of sharing the last one.
                        LinkEventTrigger(hyperLink.nLinkNum);
                    };
                    hyperLinkText.Style = FindResource("HyperLinkStyle") as Style;
                    paragraph.Inlines.Add(hyperLinkText);

                    // Parsing continues after this link; the next link in the list starts at or
                    // after this position.
                    nCurrentPos = hyperLink.nEnd;
                    listHyperLink.RemoveAt(0);
                }
                else
                {
                    // With no links left, the remaining text becomes one run and the loop ends. An
                    // empty wording skips the loop and adds an empty paragraph.
                    Run run = new Run(strWording.Substring(nCurrentPos, strWording.Length - nCurrentPos));
                    run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                    paragraph.Inlines.Add(run);
                    nCurrentPos = strWording.Length;
                }
            }
            // The new paragraph is added before the first block is removed, so a document that
            // held one paragraph ends up with just the new text.
            richTextbox.Document.Blocks.Add(paragraph);
            richTextbox.Document.Blocks.Remove(richTextbox.Document.Blocks.FirstBlock);
            richTextbox.UpdateLayout();
        }

        /// <summary>
        /// Maps a link number to a localized URL and opens it with the shell's default handler.
        /// Numbers without a case do nothing, and failures to start the handler are only logged.
        /// </summary>
        private void LinkEventTrigger(int nLinkNum)
        {
            try
            {
                switch (nLinkNum)
                {
                    // The numbers 1–3 and 100–103 all open the support page; the error paths in
                    // this file use 3, 102 and 103.
                    case 1:
                    case 2:
                    case 3:
                    case 100:
                    case 101:
                    case 102:
                    case 103:
                        WriteLog("Click support link", "MainWindows");
                        // The URL comes from the language resources, so each language can point at
                        // its own page.
                        Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 900:
                        WriteLog("Click EULA link", "MainWindows");
                        Process.Start(Startup.LoadLanguage("LegalLinkEULA"));
                        break;
                    case 901:
                        WriteLog("Click ENTERPRISE link", "MainWindows");
                        Process.Start(Startup.LoadLanguage("EnterpriseSolutionAgreement"));
                        break;
                    case 902:
                        WriteLog("Click PRIVACY_POLICY link", "MainWindows");
                        Process.Start(Startup.LoadLanguage("PrivacyPolicy"));
                        break;
                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                WriteLog(e.ToString(), "MainWindows");
            }
        }
        #endregion

        /// <summary>
        /// Finds the VR runtime's server executable. It reads the runtime paths JSON under
        /// LocalApplicationData and, for each listed runtime folder that exists, searches its bin
        /// tree for an .exe named vrserver. Returns the full path, or an empty string when nothing
        /// matches.
        /// </summary>
        private string GetSteamVRPath()
        {
            string vrSettingFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\openvr\\openvrpaths.vrpath";
            string steamVRPath = string.Empty;

            if (File.Exists(vrSettingFilePath))
            {
                try
                {
                    // A file without a "runtime" array yields null here; the loop then throws, and
                    // the catch below logs it and leaves the result empty.
                    JArray jArrayRuntimePath = JObject.Parse(File.ReadAllText(vrSettingFilePath)).GetValue("runtime") as JArray;
                    // The break below leaves only the file search, so a match in a later runtime
                    // entry replaces an earlier one: the last match wins.
                    foreach (var item in jArrayRuntimePath)
                    {
                        string runtimePath = item.ToString();
                        if (!string.IsNullOrEmpty(runtimePath) && System.IO.Directory.Exists(runtimePath))
                        {
                            // A runtime folder without a bin subfolder throws here, which ends the
                            // whole scan and returns whatever was found before it.
                            foreach (var vrServerPath in System.IO.Directory.GetFiles(System.IO.Path.Combine(runtimePath, "bin"), "*.exe", System.IO.SearchOption.AllDirectories))
                            {
                                // string.Equals is ordinal and case-sensitive, so a file named
                                // VRServer.exe would not match.
                                if (System.IO.Path.GetFileNameWithoutExtension(vrServerPath).Equals("vrserver"))
                                {
                                    steamVRPath = vrServerPath;
                                    WriteLog("Find SteamVR path in " + steamVRPath);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString());
                }

            }
            else
            {
                WriteLog("config file [" + vrSettingFilePath + "] not found");
            }

            // Callers pass this to File.Exists, where an empty string gives false and counts as
            // the runtime missing.
            return steamVRPath;
        }

        /// <summary>
        /// Copies the whole tree of strSrcFolder into strDestFolder, overwriting existing files;
        /// note that the destination argument comes first. Returns false only when listing the
        /// source or creating folders throws. A missing source returns true after logging, and a
        /// file copy that fails with IOException is logged and skipped.
        /// </summary>
        private bool CopyFolder(string strDestFolder, string strSrcFolder, bool bSubfolder = true, bool bWriteLog = true)
        {
            if (bWriteLog) { WriteLog("Copy folder from " + strSrcFolder + " to " + strDestFolder, "MainWindows"); }
            // The destination is created even when the source is missing, so the folder exists
            // after any call that gets past this line.
            System.IO.Directory.CreateDirectory(strDestFolder);
            if (System.IO.Directory.Exists(strSrcFolder))
            {
                try
                {
                    //Now Create all of the directories
                    foreach (string dirPath in System.IO.Directory.GetDirectories(strSrcFolder, "*",
                        System.IO.SearchOption.AllDirectories))
                        System.IO.Directory.CreateDirectory(dirPath.Replace(strSrcFolder, strDestFolder));

                    //Copy all the files & Replaces any files with the same name
                    foreach (string newPath in System.IO.Directory.GetFiles(strSrcFolder, "*.*",
                        System.IO.SearchOption.AllDirectories))
                    {
                        try
                        {
                            // The destination path swaps the source prefix for the destination
                            // with string Replace. For example, source C:\Pkg\Updater and file
                            // C:\Pkg\Updater\App\a.dll give D:\Hub\Updater\App\a.dll for
                            // destination D:\Hub\Updater.
                            System.IO.File.Copy(newPath, newPath.Replace(strSrcFolder, strDestFolder), true);

                            if (bWriteLog)
                            {
                                string strDestFile = newPath.Replace(strSrcFolder, strDestFolder);
                                WriteLog("Copy file from " + newPath + " to " + strDestFile, "MainWindows");
                            }
                        }
                        catch (IOException exIo)
                        {
                            // Only IOException is absorbed per file. Other exceptions, such as
                            // UnauthorizedAccessException, go to the outer catch and make the
                            // method return false.
                            WriteLog("Copy file exception at : " + newPath.Replace(strSrcFolder, strDestFolder), "MainWindows");
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "MainWindows");
                    return false;
                }
            }
            else
            {
                WriteLog(string.Format("Cannot find source file in ({0})", strSrcFolder), "MainWindows");
            }

            return true;
        }


        /// <summary>
        /// Runs the updater in strTempFolder\Updater without UI, then reads the service names from
        /// its App\Environment.dat. It adds one ServiceSelectedModel per known name to the view
        /// model. Returns false when Updater.exe is missing, when no list could be read, or when
        /// adding throws.
        /// </summary>
        private async Task<bool> DoUpdateService(string strTempFolder)
        {
            bool bSuccess = false;
            int exitCode = -1;

            string strUpdaterFolder = strTempFolder + "\\Updater";
            string strLaunchPath = strUpdaterFolder + "\\Updater.exe";
            if (!File.Exists(strLaunchPath))
            {
                WriteLog("Download failed, file not found : " + strLaunchPath, "MainWindows");
                return bSuccess;
            }

            (List<string>, List<string>) serviceNames;

            // The blocking updater run and the file work happen on a pool thread, so the awaiting
            // caller's thread is not held while the updater runs.
            serviceNames = await Task.Run(() =>
            {
                try
                {
                    string strParamsServiceCheck = string.Format("-NoUI VIVEHUB -SkipAdditionTasks {0}", "com.braribex.windows.vive_hub.vh_environment");
                    // The runas verb asks the shell to start the updater elevated. A refused
                    // elevation throws, is logged, and the method still tries to read the file.
                    Process process = Process.Start(
                        new ProcessStartInfo(strLaunchPath, strParamsServiceCheck)
                        {
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Verb = "runas"
                        }
                    );
                    // Waits until the updater ends before the file below is read. The exit code is
                    // only logged; reading the list decides success.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                    process.Close();
                    if (process != null)
                    {
                        WriteLog("Updater launch success.", "MainWindows");
                        WriteLog(string.Format("Updater exit = {0}", exitCode), "MainWindows");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "MainWindows");
                }


                string strEnvironmentPath = Path.Combine(strUpdaterFolder, "App", "Environment.dat");
                string strEnvironmentFileDecodePath = string.Empty;
                try
                {
                    WriteLog("strEnvironmentPath => " + strEnvironmentPath, "MainWindows");
                    if (File.Exists(strEnvironmentPath))
                    {
                        WriteLog("strEnvironmentPath exist", "MainWindows");

                        // Works on a copy in the temp folder, deleting any earlier copy first, so
                        // the decoder never reads a leftover from a previous run.
                        string destinationFile = Path.Combine(Path.GetTempPath(), "Environment.dat");
                        if (File.Exists(destinationFile)) { File.Delete(destinationFile); }
                        File.Copy(strEnvironmentPath, destinationFile, true);

                        // DoDecode returns the path of a decoded ini file; only that file's
                        // existence is checked before it is read.
                        strEnvironmentFileDecodePath = MeCoder.DoDecode(destinationFile);

                        if (File.Exists(strEnvironmentFileDecodePath))
                        {
                            try
                            {
                                WriteLog("strEnvironmentFileDecodePath exist", "MainWindows");
                                // The key names under the MustInstall and Option sections are the
                                // service names; their values are not used.
                                List<string> lsMustInstallServices = GlobalFunctions.ReadIniAllKeys("MustInstall", strEnvironmentFileDecodePath).ToList();
                                List<string> lsOptionServices = GlobalFunctions.ReadIniAllKeys("Option", strEnvironmentFileDecodePath).ToList();
                                // Returns straight out of the pool task with both lists, so the
                                // deletes below run only when reading fails.
                                return (lsMustInstallServices, lsOptionServices);
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex.ToString(), "MainWindows");
                            }

                            File.Delete(strEnvironmentFileDecodePath);
                        }

                        if (File.Exists(destinationFile)) { File.Delete(destinationFile); }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.ToString(), "MainWindows");
                }


                return (null, null);
            });

            if (serviceNames.Item1 != null || serviceNames.Item2 != null)
            {
                try
                {
                    //bundled services
                    foreach (string eachservice in serviceNames.Item1)
                    {
                        // Names that the mapping does not know are logged and dropped, so the view
                        // model holds only typed services.
                        if (ServiceName2ServiceType(eachservice) != ServiceSelectedModel.ServiceType.None)
                        {
                            WriteLog("MustInstall Service name => " + eachservice);

                            ServiceSelectedModel serviceModel = new ServiceSelectedModel();
                            // Must-install services are flagged and preselected. The install step
                            // later filters on bMustInstall so that it installs only the optional
                            // services one by one.
                            serviceModel.bMustInstall = true;
                            serviceModel.bSelected = true;
                            serviceModel.strServiceName = eachservice;
                            serviceModel.strServiceShowName = ServiceName2ServiceShowName(eachservice);
                            serviceModel.eServiceType = ServiceName2ServiceType(eachservice);
                            // Added through the dispatcher so that the view model's list is
                            // changed only on the UI thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                mainWindowViewModel.serviceSelectedModels.Add(serviceModel);
                            });
                        }
                        else
                        {
                            WriteLog("Unknow service type");
                        }
                    }

                    //optional services
                    foreach (string eachservice in serviceNames.Item2)
                    {
                        if (ServiceName2ServiceType(eachservice) != ServiceSelectedModel.ServiceType.None)
                        {
                            WriteLog("OptionInstall Service name => " + eachservice);

                            ServiceSelectedModel serviceModel = new ServiceSelectedModel();
                            // Optional services keep the model's default flags, so their selection
                            // is left to the user.
                            serviceModel.strServiceName = eachservice;
                            serviceModel.strServiceShowName = ServiceName2ServiceShowName(eachservice);
                            serviceModel.eServiceType = ServiceName2ServiceType(eachservice);
                            this.Dispatcher.Invoke(() =>
                            {
                                mainWindowViewModel.serviceSelectedModels.Add(serviceModel);
                            });
                        }
                        else
                        {
                            WriteLog("Unknow service type");
                        }
                    }

                    bSuccess = true;
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    WriteLog(ex.ToString(), "MainWindows");
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Maps an updater service name to a type with an exact, case-sensitive match; any other
        /// name gives None, which DoUpdateService treats as unknown.
        /// </summary>
        private ServiceSelectedModel.ServiceType ServiceName2ServiceType(string strServiceName)
        {
            switch (strServiceName)
            {
                case "ViveStreaming":
                    return ServiceSelectedModel.ServiceType.Service_VBS;
                case "ViveDesk":
                    return ServiceSelectedModel.ServiceType.Service_Desk;
                case "ViveUltimateTracker":
                    return ServiceSelectedModel.ServiceType.Service_OETTracker;
                default:
                    return ServiceSelectedModel.ServiceType.None;
            }
        }

        /// <summary>
        /// Returns the localized display name for a service; unknown names give an empty string.
        /// </summary>
        private string ServiceName2ServiceShowName(string strServiceName)
        {
            switch (strServiceName)
            {
                case "ViveStreaming":
                    return Startup.LoadLanguage("MUI_VBS_Name");
                case "ViveDesk":
                    return Startup.LoadLanguage("MUI_VO_Name");
                case "ViveUltimateTracker":
                    return Startup.LoadLanguage("MUI_OET_Name");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Runs Updater.exe from the install folder, hidden and elevated, passing the current
        /// process id with -ExitWhenParentDie, and blocks until it exits. Returns the updater's
        /// exit code, or -1 when the exe is missing or no process was started. Callers run it on a
        /// pool thread.
        /// </summary>
        private int DoDownload(string strInstallFolder)
        {
            int exitCode = -1;

            string strLaunchFullPath = strInstallFolder + "\\Updater" + "\\Updater.exe";
            if (!File.Exists(strLaunchFullPath))
            {
                WriteLog("Download failed, file not found : " + strLaunchFullPath, "MainWindows");
                return exitCode;
            }

            string strParams = string.Format("-NoUI VIVEHUB -SkipAdditionTasks -KillBrothers -ExitWhenParentDie:{0}", Process.GetCurrentProcess().Id);
            Process process = Process.Start(
                new ProcessStartInfo(strLaunchFullPath, strParams)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas"
                }
            );
            // With shell execution, Process.Start can return null when no new process is created;
            // the method then returns -1.
            if (process != null)
            {
                process.WaitForExit();
                exitCode = process.ExitCode;
                process.Close();

                WriteLog("Updater launch success.", "MainWindows");
                WriteLog(string.Format("Updater exit = {0}", exitCode), "MainWindows");

                return exitCode;
            }

            return exitCode;
        }

        /// <summary>
        /// Can be called from any thread: the value is written on the UI thread through the
        /// dispatcher, where the bindings read it.
        /// </summary>
        public void SetProgress(int nProgress)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                mainWindowViewModel.nProgress = nProgress;
            }));
        }

        /// <summary>
        /// Raises the static event; without a subscriber, the call does nothing.
        /// </summary>
        private void SetErrorMessage(string strErrorMsg, int[] arnButtonNumber = null)
        {
            UpdateErrorMessageEvent?.Invoke(strErrorMsg, arnButtonNumber);
        }

        /// <summary>
        /// Timer callback on a pool thread that raises progress by one. Reading nProgress inside
        /// the dispatcher call keeps both the read and the write on the UI thread.
        /// </summary>
        private void timerIncreaseProgress(object obj)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                SetProgress(mainWindowViewModel.nProgress + 1);
            }));
        }

        /// <summary>
        /// Entry point for the interactive install. It shows the progress page at 10% on the
        /// calling thread, then runs StartInstall on a background thread, which does not keep the
        /// process alive once the application exits.
        /// </summary>
        public void DoInstall()
        {
            WriteLog("MainPanel Install Button Click", "MainWindows");

            // go to progress page of fake install progressing
            SetProgress(10);
            ChangePage(PageIndex.PROGRESSING_PAGE);

            Thread t = new Thread(() => { StartInstall(); })
            {
                IsBackground = true
            };
            t.Start();
        }

        /// <summary>
        /// Interactive install, run on DoInstall's thread. The steps run in order: runtime check,
        /// copy the updater into the install folder, open folder rights, download if needed, copy
        /// and run the update manager, install the selected optional services, copy ActiveCode.ini,
        /// and show the finish page. Progress moves through 10, 20, 40 and 80. A failed required
        /// step disposes the timer, shows the error page at 10% and returns. With no UI
        /// synchronization context, code after each await continues on a pool thread.
        /// </summary>
        public async void StartInstall()
        {
            // Init timer
            if (fakeProcessForCopyFile == null)
            {
                // Due after 1000 ms with a period of 0, so the callback runs once and moves
                // progress up by one point.
                fakeProcessForCopyFile = new Timer(timerIncreaseProgress, null, 1000, 0);
            }

            string strInstallFolder = string.Empty;
            bool bUserConfirmSkipSteamVRCheck = false;
            // Reads the install folder and the user's skip choice on the UI thread, and hides the
            // runtime prompt before the check below.
            Dispatcher.Invoke(new Action(() =>
            {
                mainWindowViewModel.SteamVRcheckStackVisibility = Visibility.Hidden;
                strInstallFolder = mainWindowViewModel.strInstallFolder;
                bUserConfirmSkipSteamVRCheck = mainWindowViewModel.bUserConfirmSkipSteamVRCheck;
            }));

            // The runtime check runs unless the startup switch or the user's earlier choice skips
            // it. The failure path below makes the prompt visible, and the
            // bUserConfirmSkipSteamVRCheck value read above lets a later run pass this check.
            if (!Startup.m_bSkipSteamVRCheck && !bUserConfirmSkipSteamVRCheck)
            {
                try
                {
                    if (!File.Exists(GetSteamVRPath()))
                    {
                        throw new Exception("SteamVr doesn't exist.");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("SteamVr doesn't exist.");
                    fakeProcessForCopyFile.Dispose();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Link 102 opens the support page through LinkEventTrigger.
                        int[] arnButtonNumber = { 102 };
                        SetErrorMessage(Startup.LoadLanguage("MUI_SteamVRNotfound"), arnButtonNumber);
                        SetProgress(10);
                        mainWindowViewModel.SteamVRcheckStackVisibility = Visibility.Visible;
                        ChangePage(PageIndex.ERROR_PAGE);
                    }));
                    return;
                }

            }


            try
            {
                string strSrcUpdaterFolder = Startup.m_strModulePath + "\\Updater";
                // Copies the bundled Updater folder into the install folder; later steps run the
                // updater from there and take the update manager from its App subfolder.
                if (!CopyFolder(strInstallFolder + "\\Updater", strSrcUpdaterFolder, true, true))
                {
                    WriteLog("Fail to copy updater folder [" + strSrcUpdaterFolder + "].", "MainWindows");
                    throw new Exception("Fail to copy updater folder.");
                }
            }
            catch (Exception ex)
            {
                fakeProcessForCopyFile.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    int[] arnButtonNumber = { 3 };
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelCopyDataFailed"), arnButtonNumber);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }

            WriteLog("Copy updater folder complete.", "MainWindows");


            try
            {
                string strProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\BRARIBEX";
                // Each OpenFolderAccessRight call runs on a pool thread, and a result above 32
                // counts as success, matching the ShellExecute convention named in the log text.
                // Failures are only logged; an exception skips the remaining folders, but the
                // install goes on.
                var resultForDataFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strProgramDataFolder));
                if (resultForDataFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strProgramDataFolder, resultForDataFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strProgramDataFolder, resultForDataFolder), "MainWindows");
                }

                string strUpdaterConfigFolder = strInstallFolder + "\\Updater\\Config";
                var resultForUpdaterConfigFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strUpdaterConfigFolder));
                if (resultForUpdaterConfigFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterConfigFolder, resultForUpdaterConfigFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterConfigFolder, resultForUpdaterConfigFolder), "MainWindows");
                }

                string strUpdaterTempFolder = strInstallFolder + "\\Updater\\Temp";
                var resultForUpdaterTempFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strUpdaterTempFolder));
                if (resultForUpdaterTempFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterTempFolder, resultForUpdaterTempFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterTempFolder, resultForUpdaterTempFolder), "MainWindows");
                }
            }
            catch (Exception ex)
            {
            }

            WriteLog("Open access right folder complete.", "MainWindows");
            SetProgress(20);


            string strUpdaterAppFolder = System.IO.Path.Combine(Startup.m_strModulePath, "Updater", "App");
            // The download runs only when the package lacks Updater\App. When the package has it,
            // the copy above has already placed App in the install folder.
            if (!Directory.Exists(strUpdaterAppFolder))
            {
                WriteLog("Start download via updater.", "MainWindows");
                int nExitCode = -1;
                try
                {
                    // DoDownload blocks until the updater exits, so it runs on a pool thread.
                    nExitCode = await Task.Run(() => DoDownload(strInstallFolder));
                    if (nExitCode == (int)TsDotNetLib.ConstDef.UpdaterExitCode.EXITCODE_OK)
                    {
                        WriteLog("Download successful via updater.", "MainWindows");
                    }
                    else
                    {
                        throw new Exception("Fail to download.");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Fail to download. [ExitCode:{0}]", nExitCode), "MainWindows");
                    fakeProcessForCopyFile.Dispose();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Exit codes 3 and 5 are reported as network errors with support link 103.
                        // Any other failure, including -1 for a missing updater, gets the general
                        // download message.
                        if (nExitCode == 3 || nExitCode == 5)
                        {
                            WriteLog("Fail to download (network error).", "MainWindows");
                            int[] arnButtonNumber = { 103 };
                            SetErrorMessage(Startup.LoadLanguage("ErrorPanelInternetErrorFailed"), arnButtonNumber);
                        }
                        else
                        {
                            WriteLog("Fail to download (general error).", "MainWindows");
                            SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                        }
                        SetProgress(10);
                        ChangePage(PageIndex.ERROR_PAGE);
                    }));
                    return;
                }
            }


            // The update manager is taken from the App folder, copied with the updater or present
            // after the download above, and is copied into its own folder under the install
            // folder.
            string strSrcUpdateManagerFolder = strInstallFolder + "\\Updater\\App\\VHUpdateManager";
            string strUpdateManagerFolder = strInstallFolder + "\\VHUpdateManager";
            try
            {
                // CopyFolder returns true even when the source is missing, so that case surfaces
                // at the exe check in the next step rather than here.
                if (!await Task.Run(() => CopyFolder(strUpdateManagerFolder, strSrcUpdateManagerFolder)))
                {
                    throw new Exception("Fail to download.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Fail to download.", "MainWindows");
                fakeProcessForCopyFile.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }

            SetProgress(40);

            string strUpdateManagerExecPath = strUpdateManagerFolder + "\\VHUpdateManager.exe";
            try
            {
                // Launches the update manager with -install. Its exit code is only logged, so any
                // run that starts and exits counts as success; a null process throws at
                // WaitForExit and reaches the catch below.
                if (!await Task.Run(() =>
                {
                    if (!File.Exists(strUpdateManagerExecPath))
                    {
                        WriteLog("VHUpdateManager.exe not found. : " + strUpdateManagerExecPath, "MainWindows");

                        return false;
                    }
                    else
                    {
                        bool bSuccess = false;
                        string strParamsInstall = "-install";
                        // Here the skip switch comes only from the user's choice, not from the
                        // startup switch.
                        if (bUserConfirmSkipSteamVRCheck) { strParamsInstall += " -skipsteamvrcheck"; }
                        WriteLog("Try launch VHUpdateManager with para : " + strParamsInstall, "MainWindows");
                        Process process = Process.Start(
                            new ProcessStartInfo(strUpdateManagerExecPath, strParamsInstall)
                            {
                                WindowStyle = ProcessWindowStyle.Hidden,
                                Verb = "runas"
                            }
                        );
                        process.WaitForExit();
                        int vhUpdateManagerExitCode = process.ExitCode;
                        process.Close();
                        if (process != null)
                        {
                            WriteLog("VHUpdateManager launch success.", "MainWindows");
                            WriteLog(string.Format("VHUpdateManager exit = {0}", vhUpdateManagerExitCode), "MainWindows");
                            bSuccess = true;
                        }
                        return bSuccess;
                    }
                }))
                {
                    throw new Exception("Fail to launch VHUpdateManager.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Fail to launch VHUpdateManager.", "MainWindows");
                fakeProcessForCopyFile.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }

            try
            {
                // Installs each selected optional service with its own update manager run, one
                // after another.
                if (!await Task.Run(() =>
                {
                    bool bSuccess = true;
                    IEnumerable<string> optionServices = null;
                    List<string> lsOptionServices = null;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // The query is lazy, so it is turned into a list inside this dispatcher
                        // call, where the view model's list is read on the UI thread. Where and
                        // Select never return null, so the branch runs even when nothing is
                        // selected and gives an empty list.
                        optionServices = mainWindowViewModel.serviceSelectedModels.Where(p => p.bMustInstall == false).Where(p => p.bSelected).Select(p => p.strServiceName);
                        if (optionServices != null)
                        {
                            WriteLog("Have optional service need to install", "MainWindows");

                            if (!File.Exists(strUpdateManagerExecPath))
                            {
                                WriteLog("VHUpdateManager.exe not found. : " + strUpdateManagerExecPath, "MainWindows");
                                bSuccess = false;
                            }
                            lsOptionServices = optionServices.ToList();
                        }
                    }));

                    try
                    {
                        foreach (string serviceName in lsOptionServices)
                        {
                            WriteLog("Install service (" + serviceName + ") begin", "MainWindows");
                            Exception exInstallService = null;
                            // Each service runs on a separate background thread that the loop
                            // joins at once, so the installs still happen one at a time.
                            Thread t = new Thread(() => {
                                try
                                {
                                    // One -install_service run per service name, with the same
                                    // skip switch as the main install.
                                    string strParamsInstallService = string.Format("-install_service:{0}", serviceName);
                                    if (bUserConfirmSkipSteamVRCheck) { strParamsInstallService += " -skipsteamvrcheck"; }
                                    WriteLog("Try launch VHUpdateManager with para : " + strParamsInstallService, "MainWindows");
                                    Process process = Process.Start(
                                        new ProcessStartInfo(strUpdateManagerExecPath, strParamsInstallService)
                                        {
                                            WindowStyle = ProcessWindowStyle.Hidden,
                                            Verb = "runas"
                                        }
                                    );
                                    process.WaitForExit();
                                    int vhUpdateManagerServiceExitCode = process.ExitCode;
                                    process.Close();
                                    if (process != null)
                                    {
                                        WriteLog("VHUpdateManager launch success.", "MainWindows");
                                        WriteLog(string.Format("VHUpdateManager exit = {0}", vhUpdateManagerServiceExitCode), "MainWindows");
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    // An exception would end the process on this thread, so it is
                                    // handed back to the loop instead.
                                    exInstallService = ex3;
                                }
                            })
                            {
                                IsBackground = true
                            };
                            t.Start();
                            t.Join();
                            // Rethrown here, so the first failing service stops the remaining ones
                            // and the whole step reports failure.
                            if (exInstallService != null) { throw exInstallService; }
                            WriteLog("Install service (" + serviceName + ") end", "MainWindows");
                        }
                    }
                    catch (Exception ex2)
                    {
                        bSuccess = false;
                        WriteLog(ex2.ToString(), "MainWindows");
                    }

                    return bSuccess;
                }))
                {
                    throw new Exception("Fail to launch VHUpdateManager.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Fail to launch VHUpdateManager. (Install Service)", "MainWindows");
                fakeProcessForCopyFile.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }

            SetProgress(80);



            // The package's ActiveCode.ini replaces the one in the program data folder; when the
            // package has none, an existing copy is deleted, so the destination matches the
            // package either way. Errors are only logged.
            string strDstActiveCodeIni = Startup.m_strProgramDataFolder + "\\ActiveCode.ini";
            string strSrcActiveCodeIni = Startup.m_strModulePath + "\\ActiveCode.ini";
            try
            {
                if (File.Exists(strSrcActiveCodeIni))
                {
                    File.Copy(strSrcActiveCodeIni, strDstActiveCodeIni, true);
                    WriteLog("ActiveCode.ini copy success.", "MainWindows");
                }
                else
                {
                    WriteLog("ActiveCode.ini[" + strSrcActiveCodeIni + "] not found.", "MainWindows");

                    if (File.Exists(strDstActiveCodeIni))
                    {
                        WriteLog("Delete original ActiveCode.ini", "MainWindows");
                        File.Delete(strDstActiveCodeIni);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("[Copy ActiveCode.ini] " + ex.ToString(), "MainWindows");
            }

            try
            {
                // Disposed before the page change, so a progress tick that has not yet fired is
                // cancelled.
                fakeProcessForCopyFile.Dispose();
                // go to Install Finish Page
                Dispatcher.Invoke(new Action(() =>
                {
                    ChangePage(PageIndex.FINSHED_PAGE);
                }));
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString(), "MainWindows");
            }
        }

        /// <summary>
        /// Silent install, run on a foreground thread from the Loaded handler while the window is
        /// hidden. It follows the same steps as StartInstall but has no timer, no user skip choice
        /// and no optional services. Most failures shut the application down instead of showing a
        /// page; on success it launches the console program and shuts down.
        /// </summary>
        private async void StartSilentInstall()
        {
            string strInstallFolder = string.Empty;
            Dispatcher.Invoke(new Action(() =>
            {
                strInstallFolder = mainWindowViewModel.strInstallFolder;
            }));

            // Only the startup switch can skip the runtime check in this mode.
            if (!Startup.m_bSkipSteamVRCheck)
            {
                try
                {
                    if (!File.Exists(GetSteamVRPath()))
                    {
                        throw new Exception("SteamVr doesn't exist.");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("SteamVr doesn't exist.");
                    // Shutdown is queued at Background priority, so UI work queued earlier at
                    // higher priorities runs before it.
                    Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                    return;
                }

            }

            try
            {
                string strSrcUpdaterFolder = Startup.m_strModulePath + "\\Updater";
                if (!CopyFolder(strInstallFolder + "\\Updater", strSrcUpdaterFolder, true, true))
                {
                    WriteLog("Fail to copy updater folder[" + strSrcUpdaterFolder + "].", "MainWindows");
                    throw new Exception("Fail to copy updater folder.");
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
                return;
            }

            WriteLog("Copy updater folder complete.", "MainWindows");

            try
            {
                string strProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\BRARIBEX";
                var resultForDataFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strProgramDataFolder));
                if (resultForDataFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strProgramDataFolder, resultForDataFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strProgramDataFolder, resultForDataFolder), "MainWindows");
                }

                string strUpdaterConfigFolder = strInstallFolder + "\\Updater\\Config";
                var resultForUpdaterConfigFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strUpdaterConfigFolder));
                if (resultForUpdaterConfigFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterConfigFolder, resultForUpdaterConfigFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterConfigFolder, resultForUpdaterConfigFolder), "MainWindows");
                }

                string strUpdaterTempFolder = strInstallFolder + "\\Updater\\Temp";
                var resultForUpdaterTempFolder = await Task.Run(() => CommonFunction.OpenFolderAccessRight(strUpdaterTempFolder));
                if (resultForUpdaterTempFolder > 32)
                {
                    WriteLog(string.Format("ShellExecute ICACLS success on {0}, Return Code = {1}", strUpdaterTempFolder, resultForUpdaterTempFolder), "MainWindows");
                }
                else
                {
                    WriteLog(string.Format("ShellExecute ICACLS fail on {0}, Return Code = {1}", strUpdaterTempFolder, resultForUpdaterTempFolder), "MainWindows");
                }
            }
            catch (Exception ex)
            {
                // Unlike in StartInstall, an exception while opening folder rights ends the silent
                // install.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
                return;
            }

            WriteLog("Open access right folder complete.", "MainWindows");


            string strUpdaterAppFolder = System.IO.Path.Combine(Startup.m_strModulePath, "Updater", "App");
            if (!Directory.Exists(strUpdaterAppFolder))
            {
                WriteLog("Start download via updater.", "MainWindows");
                int nExitCode = -1;
                try
                {
                    nExitCode = await Task.Run(() => DoDownload(strInstallFolder));
                    if (nExitCode == (int)TsDotNetLib.ConstDef.UpdaterExitCode.EXITCODE_OK)
                    {
                        WriteLog("Download successful via updater.", "MainWindows");
                    }
                    else
                    {
                        throw new Exception("Fail to download.");
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("Fail to download. [ExitCode:{0}]", nExitCode), "MainWindows");

                    if (nExitCode == 3 || nExitCode == 5)
                    {
                        WriteLog("Fail to download (network error).", "MainWindows");
                    }
                    else
                    {
                        WriteLog("Fail to download (general error).", "MainWindows");
                    }

                    Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                    return;
                }
            }


            string strSrcUpdateManagerFolder = strInstallFolder + "\\Updater\\App\\VHUpdateManager";
            string strUpdateManagerFolder = strInstallFolder + "\\VHUpdateManager";
            try
            {
                if (!await Task.Run(() => CopyFolder(strUpdateManagerFolder, strSrcUpdateManagerFolder)))
                {
                    throw new Exception("Fail to download.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Fail to download.", "MainWindows");
                // These two failures go to the error page instead of shutting down. The null test
                // is needed because silent mode never creates the timer.
                fakeProcessForCopyFile?.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }

            SetProgress(40);

            string strUpdateManagerExecPath = strUpdateManagerFolder + "\\VHUpdateManager.exe";
            try
            {
                if (!await Task.Run(() =>
                {
                    if (!File.Exists(strUpdateManagerExecPath))
                    {
                        WriteLog("VHUpdateManager.exe not found. : " + strUpdateManagerExecPath, "MainWindows");

                        return false;
                    }
                    else
                    {
                        bool bSuccess = false;
                        string strParams = "-install";
                        // In silent mode, the skip switch for the update manager follows the
                        // startup switch.
                        if (Startup.m_bSkipSteamVRCheck) { strParams += " -skipsteamvrcheck"; }
                        WriteLog("Try launch VHUpdateManager with para : " + strParams, "MainWindows");
                        Process process = Process.Start(
                            new ProcessStartInfo(strUpdateManagerExecPath, strParams)
                            {
                                WindowStyle = ProcessWindowStyle.Hidden,
                                Verb = "runas"
                            }
                        );
                        process.WaitForExit();
                        int vhUpdateManagerExitCode = process.ExitCode;
                        process.Close();
                        if (process != null)
                        {
                            WriteLog("VHUpdateManager launch success.", "MainWindows");
                            WriteLog(string.Format("VHUpdateManager exit = {0}", vhUpdateManagerExitCode), "MainWindows");
                            bSuccess = true;
                        }
                        return bSuccess;
                    }
                }))
                {
                    throw new Exception("Fail to launch VHUpdateManager.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Fail to launch VHUpdateManager.", "MainWindows");
                fakeProcessForCopyFile?.Dispose();
                Dispatcher.Invoke(new Action(() =>
                {
                    SetErrorMessage(Startup.LoadLanguage("ErrorPanelDownloadFailed"), null);
                    SetProgress(10);
                    ChangePage(PageIndex.ERROR_PAGE);
                }));
                return;
            }



            string strDstActiveCodeIni = Startup.m_strProgramDataFolder + "\\ActiveCode.ini";
            string strSrcActiveCodeIni = Startup.m_strModulePath + "\\ActiveCode.ini";
            try
            {
                if (File.Exists(strSrcActiveCodeIni))
                {
                    File.Copy(strSrcActiveCodeIni, strDstActiveCodeIni, true);
                    WriteLog("ActiveCode.ini copy success.", "MainWindows");
                }
                else
                {
                    WriteLog("ActiveCode.ini[" + strSrcActiveCodeIni + "] not found.", "MainWindows");

                    if (File.Exists(strDstActiveCodeIni))
                    {
                        WriteLog("Delete original ActiveCode.ini", "MainWindows");
                        File.Delete(strDstActiveCodeIni);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("[Copy ActiveCode.ini] " + ex.ToString(), "MainWindows");
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
                return;
            }

            // The window is hidden before the console program is started and the shutdown is
            // queued.
            Dispatcher.Invoke(new Action(() =>
            {
                Hide();
            }));

            // This thread is not marked as background, so the process stays alive until
            // LaunchVHConsole returns. It is started before the shutdown below, which may
            // otherwise end the process first.
            Thread thLaunchVHConsole = new Thread(() => { LaunchVHConsole(); });
            thLaunchVHConsole.Start();

            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Reads the installed path from the same registry value the constructor uses, and starts
        /// the console program in the VHConsole folder under that path's product subfolder. It
        /// waits up to three seconds and then queues an application shutdown. A start failure is
        /// logged, and the shutdown still follows.
        /// </summary>
        protected void LaunchVHConsole()
        {
            string strPath = string.Empty;
            ENUM_REGISTRY_READ_RETURN ret = Registry.GetRegistryValueLM("SOFTWARE\\Wow6432Node\\BraribexViveHub", "AppPath", ref strPath);

            string strConsoleExePath = Path.Combine(strPath, "VIVE Hub", "VHConsole") + "\\VHConsole.exe";
            Process process = null;
            try
            {
                process = Process.Start(new ProcessStartInfo(strConsoleExePath));
            }
            catch (Exception ex)
            {
                // A missing console would otherwise end the process on this thread.
                WriteLog(ex.ToString());
            }
            if (process != null)
            {
                WriteLog("Prepare launch OK.");
                // Waits at most 3000 ms. A console that is still running keeps running, because
                // Close only releases this process handle.
                process.WaitForExit(3000);
                process.Close();
            }
            else
            {
                WriteLog(string.Format("Fail to launch {0})", strConsoleExePath));
            }

            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Creates a .lnk file in the given special folder through the Windows Script Host COM
        /// object. Returns false only when that folder path is empty; when the shortcut object
        /// cannot be obtained, nothing is written but the method still returns true.
        /// </summary>
        private bool CreateShortCut(string strShortcutFilename, string strLaunchFullPath, string strParam, string strWorkingDir, string strDescription, string strIconFilePath, Environment.SpecialFolder strType)
        {
            WriteLog("Create Shortcut : " + strShortcutFilename, "MainWindows");
            WriteLog("\t\tLaunch File : " + strLaunchFullPath, "MainWindows");
            WriteLog("\t\tParameters : " + strParam, "MainWindows");
            WriteLog("\t\tWorking Dir : " + strWorkingDir, "MainWindows");
            WriteLog("\t\tDescription : " + strDescription, "MainWindows");
            WriteLog("\t\tIcon Path : " + strIconFilePath, "MainWindows");
            WriteLog("\t\tType : " + Environment.GetFolderPath(strType), "MainWindows");

            string strFolderFullPath = Environment.GetFolderPath(strType);
            if (string.IsNullOrEmpty(strFolderFullPath))
            {
                WriteLog("CreateShortcut Fail : Fail to GetSpecialFolderPath, Type = " + strFolderFullPath, "MainWindows");
                return false;
            }

            string strShortcutFile = strFolderFullPath + "\\" + strShortcutFilename;
            // CreateShortcut only builds the object in memory; Save below writes the file.
            IWshShortcut shortcut = new WshShellClass().CreateShortcut(strShortcutFile) as IWshShortcut;
            if (shortcut != null)
            {
                shortcut.TargetPath = strLaunchFullPath;
                shortcut.Arguments = strParam;
                shortcut.WorkingDirectory = strWorkingDir;
                shortcut.Description = strDescription;
                shortcut.IconLocation = strIconFilePath;
                shortcut.Save();
            }
            return true;
        }

        /// <summary>
        /// Shows the window again after any completed navigation, so a hidden window reappears once
        /// a page loads, as in uninstall mode right after ChangePage.
        /// </summary>
        private void MainFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (!IsVisible)
            {
                Show();
            }
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Quit Button Click", "MainWindows");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Picks the mode from the startup flags. Uninstall hides the window and shows the progress
        /// page, and silent mode runs StartSilentInstall. Interactive mode refreshes the temp copy
        /// of the updater and then runs the service check.
        /// </summary>
        private async void EvlaNoMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Startup.m_bUninstall)
            {
                Hide();
                ChangePage(PageIndex.PROGRESSING_PAGE);
            }
            else if (Startup.m_bSilentMode)
            {
                Hide();
                // This thread is not marked as background, so the process stays alive while the
                // silent install runs, even with the window hidden.
                Thread t = new Thread(() => { StartSilentInstall(); });
                t.Start();
            }
            else
            {
                try
                {
                    string strSrcUpdaterFolder = Startup.m_strModulePath + "\\Updater";
                    string strTempUpdaterFolder = Path.Combine(Path.GetTempPath(), "Updater");
                    try
                    {
                        // Removing the old temp copy first keeps files left from an earlier run
                        // out of the fresh copy. A failed delete is only logged, and the copy then
                        // overwrites what it can.
                        if (Directory.Exists(strTempUpdaterFolder)) { Directory.Delete(strTempUpdaterFolder, true); }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Delete previous Updater in temp folder failed (" + ex.ToString() + ")", "MainWindows");
                    }
                    if (!CopyFolder(Path.Combine(Path.GetTempPath(), "Updater"), strSrcUpdaterFolder, true, true))
                    {
                        WriteLog("Fail to copy updater folder [" + strSrcUpdaterFolder + "].", "MainWindows");
                        throw new Exception("Fail to copy updater folder.");
                    }
                }
                catch (Exception ex)
                {
                    fakeProcessForCopyFile?.Dispose();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        int[] arnButtonNumber = { 3 };
                        SetErrorMessage(Startup.LoadLanguage("ErrorPanelCopyDataFailed"), arnButtonNumber);
                        SetProgress(10);
                        ChangePage(PageIndex.ERROR_PAGE);
                    }));
                }

                WriteLog("Copy updater folder complete.", "MainWindows");

                // The check runs on this UI thread until its first await; WhenAll over a single
                // task behaves the same as awaiting that task.
                Task<bool> doServiceCheck = DoServiceCheck();
                await Task.WhenAll(doServiceCheck);
            }
        }

        /// <summary>
        /// Cancels navigation to the fixed placeholder URI that CreateRichText gives every link, so
        /// a link click runs its action while the frame stays on the current page. Other
        /// navigations go ahead.
        /// </summary>
        private void MainFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            try
            {
                if (e != null && e.Uri != null &&
                    e.Uri.ToString().Equals("https://www.vendor.example/tw/"))
                {
                    e.Cancel = true;
                    WriteLog("Skip hyper link navigating", "MainWindows");
                }
            }
            catch (Exception exc)
            {
                WriteLog(exc.ToString(), "MainWindows");
            }
        }
    }
}
