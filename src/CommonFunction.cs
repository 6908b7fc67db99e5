/*
 * Static helpers for the WPF UI: parent-folder lookup, converting between hex color strings and
 * WPF colors, loading an asset image into an Image control, checking for a running process by
 * name, launching icacls to widen a folder's permissions, and two byte-size formatters. The
 * helpers do not call each other. Only UpdateImage depends on outside state: the
 * Startup._Image_path prefix that Main sets. Most helpers catch exceptions and return a fallback
 * value such as an empty string, black, false or -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EvlaNo
{
    class CommonFunction
    {

        /// <summary>
        /// ShellExecute starts the program and returns without waiting. The caller therefore only
        /// learns whether the launch worked (values above 32), not whether icacls itself succeeded.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Returns an empty string for null or empty input, for a root that has no parent, and for
        /// any path the framework rejects. For example, C:\a\b gives C:\a.
        /// </summary>
        public static string GetUpperFolder(string strFolder)
        {
            if (!string.IsNullOrEmpty(strFolder))
            {
                try
                {
                    DirectoryInfo dicParent = Directory.GetParent(strFolder);
                    if (dicParent != null)
                        return dicParent.FullName;
                    else
                        return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Every '#' is stripped first. The short forms use one digit per channel and do not widen
        /// it, so "#F00" gives R=15 rather than 255. Any length other than 3, 4, 6 or 8 skips the
        /// switch and gives opaque black, and so does null or a non-hex digit, through the catch.
        /// </summary>
        public static System.Windows.Media.Color ColorFromString(string htmlColor)
        {
            try
            {
                htmlColor = htmlColor.Replace("#", "");
                byte a = 255, r = 0, g = 0, b = 0;
                switch (htmlColor.Length)
                {
                    case 3: // #RGB
                        r = byte.Parse(htmlColor.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 4: // #ARGB
                        a = byte.Parse(htmlColor.Substring(0, 1), System.Globalization.NumberStyles.HexNumber);
                        r = byte.Parse(htmlColor.Substring(1, 1), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(2, 1), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(3, 1), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 6: // #RRGGBB
                        r = byte.Parse(htmlColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                    case 8: // #AARRGGBB
                        a = byte.Parse(htmlColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                        r = byte.Parse(htmlColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                        g = byte.Parse(htmlColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                        b = byte.Parse(htmlColor.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                        break;
                }

                return System.Windows.Media.Color.FromArgb(a, r, g, b);
            }
            catch (Exception)
            {
                return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            }
        }

        /// <summary>
        /// Alpha is dropped. The color (128, 255, 128, 0) becomes #FF8000, which ColorFromString
        /// reads back as opaque.
        /// </summary>
        public static string StringFromColor(System.Windows.Media.Color bg_color)
        {
            try
            {
                return string.Format("#{0:X2}{1:X2}{2:X2}", bg_color.R, bg_color.G, bg_color.B);
            }
            catch (Exception)
            {
                return "#FFFF00";
            }
        }

        /// <summary>
        /// Returns false when the file is absent or when building the URI or bitmap throws. In both
        /// cases the control's Source is left unchanged.
        /// </summary>
        public static bool UpdateImage(System.Windows.Controls.Image sender, string name)
        {
            try
            {
                if (System.IO.File.Exists(Startup._Image_path + name) == false)
                {
                    return false;
                }
                Uri cardUri = new Uri(Startup._Image_path + name, UriKind.Absolute);
                sender.Source = new BitmapImage(cardUri);
                return true;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// The loop only tests whether the array is empty. GetProcessesByName expects the name
        /// without ".exe".
        /// </summary>
        public static bool IsProcessAliveByName(string strName)
        {
            bool bRet = false;
            Process[] processes = Process.GetProcessesByName(strName);
            for (int i = 0; i < processes.Length; i++)
            {
                bRet = true;
                break;
            }
            return bRet;
        }

        public static int OpenFolderAccessRight(string strFolderPath)
        {
            try
            {
                string strCmd = "ICACLS.exe";
                // Quotes are removed so the path stays a single quoted argument. The grant gives
                // full access (F) to the group named by that SID, inherited by files (OI) and
                // subfolders (CI); /inheritance:e re-enables inherited permissions.
                string strParam = string.Format("\"{0}\" /grant \"*S-1-5-32-545\":(OI)(CI)F /inheritance:e", (strFolderPath ?? string.Empty).Replace("\"", string.Empty));
                return (int)ShellExecute(IntPtr.Zero, null, strCmd, strParam, null, 0);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Picks the largest unit whose threshold (2^10 for KB up to 2^60 for EB) the absolute size
        /// reaches. It then shifts the signed size down to the unit below and divides by 1024, so a
        /// fraction survives. For example, 1,572,864 reaches 2^20, becomes 1536 after &gt;&gt;10
        /// and then 1.5, giving "1.5 MB".
        /// </summary>
        public static string TransHumanSize(long nSize)
        {
            string strSuffix;
            long value = (nSize < 0 ? -nSize : nSize);
            double dblSize;
            if (value >= 0x1000000000000000)
            {
                strSuffix = "EB";
                dblSize = nSize >> 50;
            }
            else if (value >= 0x4000000000000)
            {
                strSuffix = "PB";
                dblSize = nSize >> 40;
            }
            else if (value >= 0x10000000000)
            {
                strSuffix = "TB";
                dblSize = nSize >> 30;
            }
            else if (value >= 0x40000000)
            {
                strSuffix = "GB";
                dblSize = nSize >> 20;
            }
            else if (value >= 0x100000)
            {
                strSuffix = "MB";
                dblSize = nSize >> 10;
            }
            else if (value >= 0x400)
            {
                strSuffix = "KB";
                dblSize = nSize;
            }
            else
            {
                return nSize.ToString("0 B");
            }
            dblSize /= 0x400;

            // The format "0.##" keeps at most two decimals and drops trailing zeros, so 2048 gives
            // "2 KB" and 512 gives "512 B" above.
            return String.Format("{0} {1}", dblSize.ToString("0.##"), strSuffix);
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or TB is reached, then rounds to a whole
        /// number. For example, 1,572,864 becomes 1536.0 and then 1.5, and prints "2 MB". Negative
        /// input never enters the loop and prints in B.
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;

            for (i = 0; i < Suffix.Length - 1 && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            return String.Format("{0:0} {1}", dblSByte, Suffix[i]);
        }
    }
}
