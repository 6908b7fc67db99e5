// Stand-in for the maker's TsDotNetLib, which no registry serves: INI reading in managed code,
// so that it works off Windows too, and the named terminate event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace TsDotNetLib
{
    public static class GlobalFunctions
    {
        /// <summary>
        /// The value of one key, or strDefault when the file, the section or the key is missing.
        /// Section and key names are matched without regard to case, as Windows does.
        /// </summary>
        public static string ReadIniFile(string strSection, string strKey, string strDefault, string strFilePath)
        {
            foreach (KeyValuePair<string, string> pair in ReadIniSection(strSection, strFilePath))
            {
                if (string.Equals(pair.Key, strKey, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return strDefault;
        }

        /// <summary>
        /// The key names of one section, in file order; empty when the file or section is missing.
        /// </summary>
        public static string[] ReadIniAllKeys(string strSection, string strFilePath)
        {
            return ReadIniSection(strSection, strFilePath).Select(p => p.Key).ToArray();
        }

        private static List<KeyValuePair<string, string>> ReadIniSection(string strSection, string strFilePath)
        {
            List<KeyValuePair<string, string>> lsPairs = new List<KeyValuePair<string, string>>();
            if (!File.Exists(strFilePath))
            {
                return lsPairs;
            }

            bool bInSection = false;
            foreach (string strRawLine in File.ReadAllLines(strFilePath))
            {
                string strLine = strRawLine.Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    bInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                }
                else if (bInSection && strLine.Length > 0 && !strLine.StartsWith(";"))
                {
                    int nEqual = strLine.IndexOf('=');
                    string strKey = (nEqual < 0 ? strLine : strLine.Substring(0, nEqual)).Trim();
                    string strValue = (nEqual < 0 ? string.Empty : strLine.Substring(nEqual + 1)).Trim();
                    lsPairs.Add(new KeyValuePair<string, string>(strKey, strValue));
                }
            }
            return lsPairs;
        }

        /// <summary>
        /// Creates or opens a named event that every user may wait on and set. bResult tells
        /// whether that worked; on failure the handle is null.
        /// </summary>
        public static EventWaitHandle CreateEventForEveryone(bool bManualReset, bool bInitialState, string strName, ref bool bResult)
        {
            try
            {
                EventWaitHandleSecurity security = new EventWaitHandleSecurity();
                security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow));
                bool bCreatedNew;
                EventWaitHandle hEvent = new EventWaitHandle(bInitialState, bManualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, strName, out bCreatedNew, security);
                bResult = true;
                return hEvent;
            }
            catch (Exception)
            {
                bResult = false;
                return null;
            }
        }
    }
}
