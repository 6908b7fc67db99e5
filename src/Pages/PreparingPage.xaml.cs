/*
 * Shows a progress bar while preparing. It is bound in code to the same nProgress value on the
 * main window's view model that InstallProcessingPage uses, so both pages show one shared progress
 * number.
 */
using System.Windows.Controls;
using System.Windows.Data;
using EvlaNo.ViewModel;

namespace EvlaNo.Pages
{
    /// <summary>
    /// Interaction logic for PreparingPage.xaml
    /// </summary>
    public partial class PreparingPage : Page
    {
        MainWindowViewModel mainWindowViewModel;
        public PreparingPage()
        {
            InitializeComponent();
            // LoadFont
            this.FontFamily = Startup.LoadFont();
            this.mainWindowViewModel = MainWindow.GetMainWindowInstance().GetMainWindowViewModel();
            Install_ProgressBar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new System.Windows.Data.Binding("nProgress") { Source = this.mainWindowViewModel });
        }
    }
}
