/*
 * Handles the installer's last page. On Finish it can place a VHConsole shortcut in the user's
 * Startup folder, then hides the main window, starts VHConsole and shuts the application down. The
 * console path is built from the AppPath registry value under the local-machine Braribex key as
 * <AppPath>\VIVE Hub\VHConsole\VHConsole.exe. Both the click handler and LaunchVHConsole build it.
 * Hide, launch and shutdown run in that order on a worker thread, and the window calls are sent
 * back to the UI thread through the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using IWshRuntimeLibrary;
using TsDotNetLib;


namespace EvlaNo.Pages
{
    /// <summary>
    /// Interaction logic for InstallFinishPage.xaml
    /// </summary>
    public partial class InstallFinishPage : Page
    {
        public InstallFinishPage()
        {
            InitializeComponent();

            // LoadFont
            this.FontFamily = Startup.LoadFont();
        }

        private void WriteLog(string strLog, string strCategory = "InstallFinishPage")
        {
            if (!TsDotNetLib.LogManager.IsLogReady())
            {
                TsDotNetLib.LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo");
            }

            TsDotNetLib.LogManager.WriteLog(strLog, strCategory);
        }

        private void InstallFinishButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Install Finish Button Click");
            WriteLog("Create VHConsole shortcut begin");
            string strVIVEHUBpath = string.Empty;
            TsDotNetLib.Registry.GetRegistryValueLM("SOFTWARE\\Wow6432Node\\BraribexViveHub", "AppPath", ref strVIVEHUBpath);
            var strVHConsole = System.IO.Path.Combine(strVIVEHUBpath, "VIVE Hub", "VHConsole");
            string strLaunchFullPath = strVHConsole + "\\VHConsole.exe";

            // With no AppPath value only the shortcut step is skipped; the launch below still
            // runs.
            if (!String.IsNullOrEmpty(strVIVEHUBpath))
            {
                if (StartupCUConfirm_CheckBox.IsChecked.Value)
                {
                    // The shortcut points at VHConsole.exe, uses its folder as working directory
                    // and its own icon, so the console starts when the user logs in.
                    CreateShortCut("VIVE HUB.lnk", strLaunchFullPath, "", strVHConsole, "VHConsole", strLaunchFullPath, Environment.SpecialFolder.Startup);
                }
            }
            WriteLog("Create VHConsole shortcut end");

            // The worker thread keeps the UI thread free while LaunchVHConsole waits up to three
            // seconds. Hide and Shutdown go through Dispatcher.Invoke because the window and the
            // application belong to the UI thread.
            new Thread(() =>
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    MainWindow.GetMainWindowInstance().Hide();
                }));

                LaunchVHConsole();

                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Application.Current.Shutdown();
                }));
            }).Start();
        }

        /// <summary>
        /// Returns false only when the special folder path is empty; the click handler does not use
        /// the result.
        /// </summary>
        private bool CreateShortCut(string strShortcutFilename, string strLaunchFullPath, string strParam, string strWorkingDir, string strDescription, string strIconFilePath, Environment.SpecialFolder strType)
        {
            WriteLog("Create Shortcut : " + strShortcutFilename);
            WriteLog("\t\tLaunch File : " + strLaunchFullPath);
            WriteLog("\t\tParameters : " + strParam);
            WriteLog("\t\tWorking Dir : " + strWorkingDir);
            WriteLog("\t\tDescription : " + strDescription);
            WriteLog("\t\tIcon Path : " + strIconFilePath);
            WriteLog("\t\tType : " + System.Environment.GetFolderPath(strType));

            string strPath = Environment.GetFolderPath(strType);

            if (string.IsNullOrEmpty(strPath))
            {
                WriteLog("CreateShortcut Fail : Fail to GetSpecialFolderPath, Type = " + strPath);
                return false;
            }

            // Example: the Startup folder path plus "\VIVE HUB.lnk" names the file that Save
            // writes.
            string strShortcutPath = strPath + "\\" + strShortcutFilename;

            IWshRuntimeLibrary.WshShellClass wshShell = new WshShellClass();
            IWshRuntimeLibrary.IWshShortcut shortcut = wshShell.CreateShortcut(strShortcutPath) as IWshRuntimeLibrary.IWshShortcut;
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
        /// Starts the console from the same registry-derived path and waits at most 3000 ms for it
        /// to exit. Close then releases the Process handle without ending the console.
        /// </summary>
        protected void LaunchVHConsole()
        {
            string strVIVEHUBpath = string.Empty;
            TsDotNetLib.Registry.GetRegistryValueLM("SOFTWARE\\Wow6432Node\\BraribexViveHub", "AppPath", ref strVIVEHUBpath);
            var strVHConsolePath = System.IO.Path.Combine(strVIVEHUBpath, "VIVE Hub", "VHConsole");
            string strLaunchFullPath = strVHConsolePath + "\\VHConsole.exe";
            Process process = null;
            try
            {
                process = Process.Start(new ProcessStartInfo(strLaunchFullPath));
            }
            catch (Exception ex)
            {
                // A missing console would otherwise end the process on this worker thread.
                WriteLog(ex.ToString());
            }
            if (process != null)
            {
                WriteLog("Prepare launch OK.");
                process.WaitForExit(3000);
                process.Close();
            }
            else
            {
                // Reached both when Process.Start threw and when it returned no process.
                WriteLog($"Fail to launch {strLaunchFullPath})");
            }
        }
    }
}
