/*
 * Shows a dialog with an icon, a title, a rich-text body and up to two buttons, and reports which
 * button was pressed. A negative button ID hides that button. Otherwise the ID waits in the
 * button's DataContext until its click handler copies it into g_result and sets DialogResult.
 * CreateRichText turns %LINK:...%$ markers in the body into hyperlinks. The numbers in
 * arnButtonNumber are matched to those links in order and decide, through LinkEventTrigger,
 * whether a click opens the support page. Callers read the chosen ID through get_result after the
 * dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;

namespace EvlaNo
{
    public partial class MessageBox2Button : Window
    {
        private const UInt32 nCollectLogDay = 2;
        /// <summary>
        /// Stays -1 unless one of the two click handlers runs, so -1 tells a caller that neither
        /// button was used.
        /// </summary>
        private int g_result = -1;

        /// <summary>
        /// A null or empty label keeps the button's XAML content. When arnButtonNumber is given, it
        /// must hold exactly one number per link marker in strText.
        /// </summary>
        public MessageBox2Button(string striconName, string strTitle, string strText, string strLeftText, string strRightText, int nIDLeft, int nIDRight, Int32[] arnButtonNumber = null)
        {
            InitializeComponent();

            this.FontFamily = Startup.LoadFont();
            CommonFunction.UpdateImage(messageboxIcon, striconName);
            messageboxTitle.Text = strTitle;

            // Runs after InitializeComponent because it writes into messageboxText and looks up
            // HyperLinkStyle in the window's resources.
            CreateRichText(messageboxText, strText, arnButtonNumber);

            if (!string.IsNullOrEmpty(strLeftText))
            {
                messageboxButtonLeft.Content = strLeftText;
            }

            // Hidden rather than Collapsed, so the button still takes up its layout space.
            if (nIDLeft < 0)
            {
                messageboxButtonLeft.Visibility = Visibility.Hidden;
            }
            else
            {
                messageboxButtonLeft.DataContext = nIDLeft;
            }

            if (!string.IsNullOrEmpty(strRightText))
            {
                messageboxButtonRight.Content = strRightText;
            }

            if (nIDRight < 0)
            {
                messageboxButtonRight.Visibility = Visibility.Hidden;
            }
            else
            {
                messageboxButtonRight.DataContext = nIDRight;
            }
        }

        private void WriteLog(string strLog, string strCategory = "MessageBox2Button")
        {
            if (!TsDotNetLib.LogManager.IsLogReady())
            {
                TsDotNetLib.LogManager.BeginLog(Startup.m_strLogFolder, "EvlaNo");
            }

            TsDotNetLib.LogManager.WriteLog(strLog, strCategory);
        }

        /// <summary>
        /// Works in two passes. It first strips every %LINK: and %$ pair and records where each
        /// link sits in the stripped text. It then builds one paragraph of plain runs and
        /// hyperlinks from those positions and swaps it into the box.
        /// </summary>
        private void CreateRichText(RichTextBox richTextbox,string strText, Int32[] arnButtonNumber = null)
        {
            List<HyperLinkStructure> HyperLinkList = new List<HyperLinkStructure>();
            int nStartIndex = 0;

            string strShowText = strText;
            while (true)
            {
                // Searching from 0 each time is enough, because each marker pair that is found is
                // removed before the next search.
                int nTagStart = strShowText.IndexOf("%LINK:", nStartIndex);
                if (nTagStart < 0) { break; }

                int nTagEnd = strShowText.IndexOf("%$", nTagStart + "%LINK:".Length);
                // Also catches IndexOf returning -1: an opening marker with no closing marker ends
                // parsing and stays in the text as literal characters.
                if (nTagEnd < nTagStart + "%LINK:".Length) { break; }

                HyperLinkStructure tagItem = new HyperLinkStructure();
                tagItem.nStart = nTagStart;
                // Example: in "See %LINK:help%$ now" the opening marker is at 4 and the closing
                // marker at 14. That gives nStart 4 and an exclusive nEnd of 8, which bound "help"
                // once both markers are gone.
                tagItem.nEnd = nTagEnd - "%LINK:".Length;
                HyperLinkList.Add(tagItem);

                // The closing marker is removed first so nTagEnd is still correct when it is used;
                // removing the opening marker first would shift it left by six.
                strShowText = strShowText.Remove(nTagEnd, "%$".Length);
                strShowText = strShowText.Remove(nTagStart, "%LINK:".Length);
            }

            if (arnButtonNumber != null)
            {
                // On a count mismatch the method returns before touching the box, so the body
                // keeps its XAML content.
                if (HyperLinkList.Count != arnButtonNumber.Length)
                {
                    WriteLog("Wording link number doesn't match button number count");
                    return;
                }

                for (int j = 0; j < HyperLinkList.Count; j++)
                {
                    HyperLinkStructure hyperLinkStructure = HyperLinkList[j];
                    hyperLinkStructure.nLinkNum = arnButtonNumber[j];
                    HyperLinkList[j] = hyperLinkStructure;
                }
            }

            Paragraph prgph = new Paragraph();
            prgph.Margin = new Thickness(0);
            prgph.LineHeight = 25;
            
            int nOriginalStartIndex = 0;
            // Walks the stripped text left to right, taking links from the front of the list in
            // the order they were found. For empty text the loop never runs and the paragraph
            // stays empty.
            while (nOriginalStartIndex != strShowText.Length)
            {
                if (HyperLinkList.Count == 0)
                {
                    Run run = new Run(strShowText.Substring(nOriginalStartIndex, strShowText.Length - nOriginalStartIndex));
                    run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                    prgph.Inlines.Add(run);
                    nOriginalStartIndex = strShowText.Length;
                }
                else
                {
                    HyperLinkStructure hyperLink = HyperLinkList[0];
                    // No run is added when a link starts exactly at the current position, as when
                    // the text begins with a link.
                    if (hyperLink.nStart > nOriginalStartIndex)
                    {
                        Run run = new Run(strShowText.Substring(nOriginalStartIndex, hyperLink.nStart - nOriginalStartIndex));
                        run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                        prgph.Inlines.Add(run);
                    }

                    Hyperlink lnkTag = new Hyperlink();
                    lnkTag.IsEnabled = true;

                    lnkTag.Inlines.Add(strShowText.Substring(hyperLink.nStart, hyperLink.nEnd - hyperLink.nStart));
                    lnkTag.NavigateUri = new Uri(@"https://www.vendor.example/tw/");
                    // hyperLink is declared inside the loop, so each handler captures its own link
                    // number.
                    lnkTag.RequestNavigate += (sender, args) => { LinkEventTrigger(hyperLink.nLinkNum); };
                    lnkTag.Style = FindResource("HyperLinkStyle") as Style;
                    prgph.Inlines.Add(lnkTag);

                    nOriginalStartIndex = hyperLink.nEnd;
                    HyperLinkList.RemoveAt(0);
                }
            }

            richTextbox.Document.Blocks.Add(prgph);
            // The new paragraph was appended last, so removing FirstBlock drops the block the
            // document held before and leaves only the built text.
            richTextbox.Document.Blocks.Remove(richTextbox.Document.Blocks.FirstBlock);
            richTextbox.UpdateLayout();
        }
        
        /// <summary>
        /// Link numbers 1 to 3 and 100 to 103 open the localized support page address with
        /// Process.Start. Any other number does nothing, and any exception is logged instead of
        /// reaching the click.
        /// </summary>
        private void LinkEventTrigger(int nLinkNum)
        {
            try
            {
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
                        Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }

        public int get_result()
        {
            return this.g_result;
        }

        private void messageboxButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            g_result = Convert.ToInt32(messageboxButtonLeft.DataContext);
            // Both buttons set DialogResult to true, which closes the dialog; callers tell the
            // buttons apart only through get_result.
            DialogResult = true;
        }

        private void messageboxButtonRight_Click(object sender, RoutedEventArgs e)
        {
            g_result = Convert.ToInt32(messageboxButtonRight.DataContext);
            DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void messageboxText_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null)
            {
                rtb.Cursor = Cursors.Arrow;
            }
        }
    }
}
