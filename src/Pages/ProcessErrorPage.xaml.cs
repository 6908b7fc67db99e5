/*
 * Shows an install or service-check error with clickable links and lets the user retry or quit.
 * MainWindow raises a static event with the message text and a list of link numbers. The page
 * turns marked spans of that text into hyperlinks in its rich text box, and each link's number
 * decides which localized address opens on click. Retry depends on the shared view model: if the
 * service check had passed, it applies the user's skip-check choice and reruns the install;
 * otherwise it reruns the service check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using TsDotNetLib;

namespace EvlaNo.Pages
{
    /// <summary>
    /// ProcessErrorPage.xaml 的互動邏輯
    /// </summary>
    public partial class ProcessErrorPage : Page
    {

        private MainWindow m_parent;
        private EvlaNo.ViewModel.MainWindowViewModel mainWindowViewModel;
        public ProcessErrorPage()
        {
            InitializeComponent();
            FontFamily = Startup.LoadFont();
            m_parent = MainWindow.GetMainWindowInstance();
            mainWindowViewModel = m_parent.GetMainWindowViewModel();

            // The event is static on MainWindow, so this page receives every message raised after
            // it is constructed.
            MainWindow.UpdateErrorMessageEvent += new MainWindow.UpdateErrorMessageHandler(OnUpdateErrorMessageEventTrigger);

            // The skip-check panel's visibility follows the view model, so hiding it there in the
            // retry handler also hides it here.
            SkipSteamVRcheckStack.SetBinding(StackPanel.VisibilityProperty, new Binding { Path = new System.Windows.PropertyPath("SteamVRcheckStackVisibility"), Source = mainWindowViewModel });
        }
        private void WriteLog(string strLog, string strCategory = "ProcessErrorPage")
        {
            if (LogManager.IsLogReady() == false) { LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo"); }
            LogManager.WriteLog(strLog, strCategory);
        }

        private async void retryButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("Retry Button Click");
            // bServiceCheckResult decides what Retry repeats: the install when the service check
            // had passed, the service check itself otherwise.
            if (mainWindowViewModel.bServiceCheckResult == true)
            {
                WriteLog("Service check pass, retry general error");
                // Invoke runs synchronously, so the skip flag is settled before DoInstall is
                // called.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The check box is honored only while the panel is visible and the skip is not
                    // yet confirmed. Once confirmed, the panel is hidden and the flag stays set
                    // for later retries.
                    if (mainWindowViewModel.bUserConfirmSkipSteamVRCheck != true && mainWindowViewModel.SteamVRcheckStackVisibility == System.Windows.Visibility.Visible)
                    {
                        if (SkipSteamVRcheck_CheckBox.IsChecked == true)
                        {
                            mainWindowViewModel.bUserConfirmSkipSteamVRCheck = true;
                            mainWindowViewModel.SteamVRcheckStackVisibility = Visibility.Hidden;
                        }
                    }
                }));
                m_parent.DoInstall();
            }
            else
            {
                WriteLog("Service check failed, retry service check");
                await m_parent.DoServiceCheck();
            }
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        void OnUpdateErrorMessageEventTrigger(string strErrorMsg, int[] arnButtonNumber)
        {
            // The text and link numbers go straight to CreateRichText, which replaces the box's
            // content.
            CreateRichText(ErrorMessageText, strErrorMsg, arnButtonNumber);
        }

        /// <summary>
        /// Markers have the form %LINK:text%$; each marker is stripped and its text becomes a
        /// hyperlink. arnButtonNumber gives one link number per marker, in the order the markers
        /// appear. When it is null, every link keeps number 0, which LinkEventTrigger ignores.
        /// </summary>
        public void CreateRichText(RichTextBox richTextbox, string strText, int[] arnButtonNumber = null)
        {
            // HyperlinkStructure will find out the start position, end position, and hyperlink id of the sorted link 
            System.Collections.Generic.List<HyperLinkStructure> hyperLinkStruct = new System.Collections.Generic.List<HyperLinkStructure>();

            string strWording = strText;
            // The search always starts at 0, but each found pair of markers is removed, so the
            // next pass finds the next link to the right and the list ends up sorted by position.
            while (true)
            {
                int nIndex_Start = 0;
                int nIndex_Count = 0;

                int nDollarFlag_Start = strWording.IndexOf("%LINK:", nIndex_Start);
                if (nDollarFlag_Start < 0)
                {
                    //no link left.
                    break;
                }

                int nDollarFlag_End = strWording.IndexOf("%$", nDollarFlag_Start + "%LINK:".Length);
                // A %LINK: with no %$ after it stops parsing; that marker and any later ones stay
                // in the text as written.
                if (nDollarFlag_End < (nDollarFlag_Start + "%LINK:".Length))
                {
                    break;
                }

                nIndex_Count = "%$".Length;

                HyperLinkStructure t_hyperLink = default(HyperLinkStructure);

                t_hyperLink.nStart = nDollarFlag_Start;
                // nEnd is shifted back by the prefix length because the prefix is removed below.
                // Example: in "Read %LINK:EULA%$ now" the prefix is at 5 and %$ at 15, giving
                // nStart 5 and nEnd 9 in "Read EULA now", where "EULA" covers 5 to 8.
                t_hyperLink.nEnd = nDollarFlag_End - ("%LINK:").Length;
                hyperLinkStruct.Add(t_hyperLink);
                //remove these invisible char

                strWording = strWording.Remove(nDollarFlag_End, nIndex_Count);
                // The prefix is removed only after the %$, because removing it first would shift
                // the %$ index recorded above.
                strWording = strWording.Remove(nDollarFlag_Start, ("%LINK:").Length);

            }

            if (arnButtonNumber != null)
            {
                // A count mismatch logs and returns before touching the box, so its previous
                // content stays.
                if (hyperLinkStruct.Count != arnButtonNumber.Length)
                {
                    WriteLog("Wording link number doesn't match button number count");
                    return;
                }

                for (int i = 0; i < hyperLinkStruct.Count; i++)
                {
                    // List elements are struct copies, so the changed copy must be written back.
                    HyperLinkStructure t_hyperLink = hyperLinkStruct[i];
                    t_hyperLink.nLinkNum = arnButtonNumber[i];
                    hyperLinkStruct[i] = t_hyperLink;
                }
            }

            //Create real wording
            Paragraph paragraph = new Paragraph();
            //remove top margin
            paragraph.Margin = new System.Windows.Thickness(0);
            paragraph.LineHeight = 20;
            // Each pass emits plain text up to the next link, then the link itself, and advances
            // to the link's end. With no links left, the rest is emitted at once, and an empty
            // string adds no inlines.
            for (int nStartPos = 0; nStartPos != strWording.Length;)
            {
                if (hyperLinkStruct.Count != 0)
                {
                    HyperLinkStructure t_hyperLink = hyperLinkStruct[0];
                    if (t_hyperLink.nStart > nStartPos)
                    {
                        Run run = new Run(strWording.Substring(nStartPos, t_hyperLink.nStart - nStartPos));
                        run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                        paragraph.Inlines.Add(run);
                    }

                    Hyperlink hyperLink = new Hyperlink();
                    hyperLink.IsEnabled = true;
                    hyperLink.Inlines.Add(strWording.Substring(t_hyperLink.nStart, t_hyperLink.nEnd - t_hyperLink.nStart));

                    // RequestNavigate is raised only when NavigateUri is set; the handler ignores
                    // the address and dispatches on the link number.
                    hyperLink.NavigateUri = new Uri("https://www.vendor.example/tw/");

                    // t_hyperLink is declared inside the loop, so each handler captures its own
                    // copy and its own nLinkNum.
                    hyperLink.RequestNavigate += (sender, args) => LinkEventTrigger(t_hyperLink.nLinkNum);
                    hyperLink.Style = FindResource("HyperLinkStyle") as Style;

                    paragraph.Inlines.Add(hyperLink);
                    nStartPos = t_hyperLink.nEnd;
                    // Links are taken from the front, which relies on the list being sorted by
                    // position.
                    hyperLinkStruct.RemoveAt(0);

                }
                else
                {
                    Run run = new Run(strWording.Substring(nStartPos, strWording.Length - nStartPos));
                    run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                    paragraph.Inlines.Add(run);
                    nStartPos = strWording.Length;
                }
            }

            richTextbox.Document.Blocks.Add(paragraph);
            // Adding before removing FirstBlock replaces the earliest existing block with the new
            // paragraph, so repeated messages don't pile up. On an empty document, the new
            // paragraph itself would be the first block and be removed.
            richTextbox.Document.Blocks.Remove(richTextbox.Document.Blocks.FirstBlock);
            richTextbox.UpdateLayout();
        }



        private void LinkEventTrigger(int nLinkNum)
        {
            try
            {
                // Numbers not listed, including 0, do nothing. Each address comes from the
                // language resources, and a failure to start it is caught and logged.
                switch (nLinkNum)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 100:
                    case 101:
                    case 102:
                    case 103:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 900:
                        //end user license agreement
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LegalLinkEULA"));
                        break;
                    case 901:
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("EnterpriseSolutionAgreement"));
                        break;
                    case 902:
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("PrivacyPolicy"));
                        break;
                }

            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
            }
        }


    }
}
