/*
 * Lets the user choose where to install and shows the free space on that drive before the install
 * starts. The folder is held in the shared view model: the constructor shows the stored selection,
 * and choosing a new folder writes it back. Install hands off to the main window's DoInstall, and
 * Back returns to the previous page in navigation history.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using TsDotNetLib;
using System.Windows.Forms;

namespace EvlaNo.Pages
{
    /// <summary>
    /// SelectInstallFolderPage.xaml 的互動邏輯
    /// </summary>
    public partial class SelectInstallFolderPage : Page
    {

        private MainWindow m_parent;
        private EvlaNo.ViewModel.MainWindowViewModel mainWindowViewModel;
        public SelectInstallFolderPage()
        {
            InitializeComponent();
            FontFamily = Startup.LoadFont();
            m_parent = MainWindow.GetMainWindowInstance();
            mainWindowViewModel = m_parent.GetMainWindowViewModel();

            SelectFolderPath_tb.Text = mainWindowViewModel.strSelectInstallFolder;
            // Free space is read from the root of the path's drive, so the folder itself need not
            // exist yet.
            SelectDiskSize_tb.Text = string.Format("{0} {1}", CommonFunction.TransHumanSize(GetDriveInfo(new DirectoryInfo(mainWindowViewModel.strSelectInstallFolder)).AvailableFreeSpace), Startup.LoadLanguage("MUI_DiskAvailibleSpace"));
        }

        private void WriteLog(string strLog, string strCategory = "SelectInstallFolderPage")
        {
            if (LogManager.IsLogReady() == false) { LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo"); }
            LogManager.WriteLog(strLog, strCategory);
        }

        private void changeFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Change Folder Button Click");
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(fbd.SelectedPath))
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        string enteredPath = fbd.SelectedPath;
                        // A fixed subfolder is appended to the chosen folder, while free space is
                        // measured on the chosen folder's drive, which is the same drive.
                        SelectFolderPath_tb.Text = System.IO.Path.Combine(enteredPath, "VIVE Hub");
                        SelectDiskSize_tb.Text = string.Format("{0} {1}", CommonFunction.TransHumanSize(GetDriveInfo(new DirectoryInfo(enteredPath)).AvailableFreeSpace), Startup.LoadLanguage("MUI_DiskAvailibleSpace"));

                        // strSelectInstallFolder takes the combined path, so when this page is
                        // built again it shows the path with the subfolder already in it.
                        mainWindowViewModel.strSelectInstallFolder = SelectFolderPath_tb.Text;

                        // strInstallFolder is the chosen path plus "VIVE Hub" as well, the way
                        // MainWindow builds it at start.
                        mainWindowViewModel.strInstallFolder = System.IO.Path.Combine(enteredPath, "VIVE Hub");
                    }));
                }
            }
        }

        private void InstallBtn_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Install Button Click");
            m_parent.DoInstall();
        }

        private void GoSelectServiceBtn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back through the page's navigation history instead of asking MainWindow to
            // change page.
            NavigationService.GetNavigationService(this).GoBack();
        }


        private DriveInfo GetDriveInfo(DirectoryInfo directoryInfo)
        {
            // Root.FullName reduces any path to its drive root; for example, D:\Games\App gives
            // D:\.
            return new DriveInfo(directoryInfo.Root.FullName);
        }


    }
}
