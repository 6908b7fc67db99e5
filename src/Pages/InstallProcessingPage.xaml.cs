/*
 * Shows install progress. The progress bar's Value is bound in code to nProgress on the main
 * window's view model, so whatever sets nProgress moves the bar.
 */
using System.Windows;
using System.Windows.Controls;
using EvlaNo.ViewModel;
using System.Windows.Data;

namespace EvlaNo.Pages
{
    /// <summary>
    /// Interaction logic for InstallProcessingPage.xaml
    /// </summary>
    public partial class InstallProcessingPage : Page
    {
        MainWindowViewModel mainWindowViewModel;
        public InstallProcessingPage()
        {
            InitializeComponent();
            // LoadFont
            this.FontFamily = Startup.LoadFont();
            // The main window must exist before this page is created, since the view model comes
            // from it.
            this.mainWindowViewModel = MainWindow.GetMainWindowInstance().GetMainWindowViewModel();
            Install_ProgressBar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new System.Windows.Data.Binding("nProgress") { Source = this.mainWindowViewModel });
        }

        /// <summary>
        /// Opens the shared log on first use, then writes under this page's category.
        /// </summary>
        private void WriteLog(string strLog, string strCategory = "InstallProcessingPage")
        {
            if (!TsDotNetLib.LogManager.IsLogReady())
            {
                TsDotNetLib.LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo");
            }

            TsDotNetLib.LogManager.WriteLog(strLog, strCategory);
        }
    }
}
