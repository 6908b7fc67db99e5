/*
 * Runs a file through the native encoder or decoder and returns either the output file's path or
 * its text. Each wrapper builds the fixed output path, clears it, makes the native call, and then
 * treats the output file's existence as the only sign of success, because the native functions
 * return nothing. The path variants leave the output file for the caller, while the string
 * variants read it and then delete it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvlaNo
{
    /// <summary>
    /// Wraps the native MeCoder.dll, which writes its result beside the input as "&lt;path&gt;.enc"
    /// or "&lt;path&gt;.dec". The wrappers delete one left by an earlier run, then only look for
    /// that file afterwards.
    /// </summary>
    public class MeCoder
    {
        [DllImport("MeCoder.dll", EntryPoint = "DoEncode")]
        private static extern void DoEncodeW([MarshalAs(UnmanagedType.LPWStr)]string strFilePath);
        [DllImport("MeCoder.dll", EntryPoint = "DoDecode")]
        private static extern void DoDecodeW([MarshalAs(UnmanagedType.LPWStr)]string strFilePath);

        // 輸入檔案路徑並執行編碼
        // return : 編碼後檔案路徑
        //          空字串 表示編碼時出現Exception
        public static string DoEncode(string strFilePath)
        {
            string strRet = string.Empty;
            string strFileEncPath = strFilePath + ".enc"; // Encoded File path
            
            try
            {
                // Without this step, a failed native call would still find an earlier output and
                // report success. A missing directory throws here and ends in an empty return.
                File.Delete(strFileEncPath);
                DoEncodeW(strFilePath);

                if (File.Exists(strFileEncPath))
                {
                    strRet = strFileEncPath;
                }
            }
            catch (Exception)
            { }
            return strRet;
        }

        /// <summary>
        /// Follows the same steps as DoEncode but returns the encoded text. An empty result means
        /// either failure or empty output. The finally block removes the output file whether or not
        /// reading succeeded.
        /// </summary>
        public static string DoEncodeString(string strFilePath)
        {
            string strRet = string.Empty;
            string strFileEncPath = strFilePath + ".enc";

            try
            {
                File.Delete(strFileEncPath);
                DoEncodeW(strFilePath);

                if (File.Exists(strFileEncPath))
                {
                    // ReadAllText detects the encoding from a byte order mark and otherwise reads
                    // UTF-8.
                    strRet = File.ReadAllText(strFileEncPath);
                }
            }
            catch (Exception) { }
            finally
            {
                if (File.Exists(strFileEncPath))
                {
                    File.Delete(strFileEncPath);
                }
            }

            return strRet;
        }

        // 輸入檔案路徑並執行解碼
        // return : 解碼後檔案路徑
        //          空字串 表示解碼時出現Exception
        public static string DoDecode(string strFilePath)
        {
            string strRet = string.Empty;
            string strFileDecPath = strFilePath + ".dec"; // Decoded File path

            try
            {
                File.Delete(strFileDecPath);
                DoDecodeW(strFilePath);

                if (File.Exists(strFileDecPath))
                {
                    strRet = strFileDecPath;
                }
            }
            catch (Exception)
            { }
            return strRet;
        }
        /// <summary>
        /// An exception thrown while deleting in finally is not caught here, so it reaches the
        /// caller.
        /// </summary>
        public static string DoDecodeString(string strFilePath)
        {
            string strRet = string.Empty;
            string strFileDecPath = strFilePath + ".dec"; // Decoded File path

            try
            {
                File.Delete(strFileDecPath);
                DoDecodeW(strFilePath);

                if (File.Exists(strFileDecPath))
                {
                    strRet = File.ReadAllText(strFileDecPath);
                }
            }
            catch (Exception) { }
            finally
            {
                if (File.Exists(strFileDecPath))
                {
                    File.Delete(strFileDecPath);
                }
            }
            return strRet;
        }
    }
}
