/*
 * Builds the page where the user reads the policy text, picks services and agrees before moving
 * on. The constructor fills the policy box through the main window, binds the service list to the
 * shared view model, and ties the Next button's enabled state to a converter that combines the
 * agreement check box with the view model's any-service flag. Next then switches the main window
 * to the install-path page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TsDotNetLib;
using EvlaNo.ViewModel;

namespace EvlaNo.Pages
{
    /// <summary>
    /// EntrySelectServicePage.xaml 的互動邏輯
    /// </summary>
    public partial class EntrySelectServicePage : Page
    {

        private MainWindow m_parent;
        public EntrySelectServicePage()
        {
            InitializeComponent();
            FontFamily = Startup.LoadFont();
            m_parent = MainWindow.GetMainWindowInstance();
            try
            {
                // Each number tags one link in the policy text; in ProcessErrorPage's link handler
                // the same numbers open the license agreement and the privacy policy.
                int[] nLinkIndex = new int[] { 900, 902 };
                m_parent.CreateRichText(PolicyRichTextbox, Startup.LoadLanguage("PolicyText"), nLinkIndex);
            }
            catch (Exception ex)
            {
                // A failure here is logged under its own category, and the constructor goes on, so
                // the bindings below are still set up.
                WriteLog(ex.ToString(), "InitialMainPage");
            }

            serviceArea.SetBinding(ListBox.ItemsSourceProperty, new Binding { Source = m_parent.GetMainWindowViewModel().serviceSelectedModels });
            MultiBinding mb = new MultiBinding();
            mb.Bindings.Add(new Binding { Path = new System.Windows.PropertyPath("IsChecked"), Source = agreeCheckBox });
            // Both inputs feed one converter, so the result is recomputed whenever the check box
            // changes or the view model reports a change to bAnyServiceSelected.
            mb.Bindings.Add(new Binding { Path = new System.Windows.PropertyPath("bAnyServiceSelected"), Source = m_parent.GetMainWindowViewModel() });
            mb.Converter = new MultiBindingNextButtonIsEnable();
            nextButton.SetBinding(Button.IsEnabledProperty, mb);
        }

        private void WriteLog(string strLog, string strCategory = "EntrySelectServicePage")
        {
            // The log is started on first use, so this page can write even if no other code has
            // started it.
            if (LogManager.IsLogReady() == false) { LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo"); }
            LogManager.WriteLog(strLog, strCategory);
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            m_parent.ChangePage(ConstDef.PageIndex.SELECT_INSTALL_PATH_PAGE);
        }

    }

    public class MultiBindingNextButtonIsEnable : IMultiValueConverter
    {
        /// <summary>
        /// Returns true only when values[0] (agreement) and values[1] (any service selected) are
        /// both true; for example, agreed but nothing selected gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // this serves as the actual converter from bool to the object you need...
            bool isAgreed = (bool)values[0];
            bool isAnyServiceSelected = (bool)values[1];
            if (isAgreed == true)
            {
                return (isAnyServiceSelected == true) ? true : false;
            }
            else
            {
                return false;
            }


        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The button's IsEnabled binding only carries values from the sources to the button,
            // so converting back is not requested.
            throw new NotImplementedException();
        }
    }

}
