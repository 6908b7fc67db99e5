// Stand-in for the maker's TsDotNetLib, which no registry serves: reads of string values from
// the Windows registry through Microsoft.Win32.Registry.
using System;
using Microsoft.Win32;

namespace TsDotNetLib
{
    public enum ENUM_REGISTRY_READ_RETURN
    {
        REGISTRY_READ_SUCCESS,
        REGISTRY_READ_FAIL
    }

    public static class Registry
    {
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE. The sub key is opened as it is given, so a
        /// path that names Wow6432Node is read there.
        /// </summary>
        public static ENUM_REGISTRY_READ_RETURN GetRegistryValueLM(string strSubKey, string strValueName, ref string strValue)
        {
            return ReadValue(Microsoft.Win32.Registry.LocalMachine, strSubKey, strValueName, ref strValue);
        }

        /// <summary>
        /// Reads a value under HKEY_CURRENT_USER; true when it was read.
        /// </summary>
        public static bool GetRegistryValueCU(string strSubKey, string strValueName, ref string strValue)
        {
            return ReadValue(Microsoft.Win32.Registry.CurrentUser, strSubKey, strValueName, ref strValue) == ENUM_REGISTRY_READ_RETURN.REGISTRY_READ_SUCCESS;
        }

        // strValue is left as it was when the key or value is missing.
        private static ENUM_REGISTRY_READ_RETURN ReadValue(RegistryKey root, string strSubKey, string strValueName, ref string strValue)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(strSubKey))
                {
                    object value = key?.GetValue(strValueName);
                    if (value != null)
                    {
                        strValue = value.ToString();
                        return ENUM_REGISTRY_READ_RETURN.REGISTRY_READ_SUCCESS;
                    }
                }
            }
            catch (Exception)
            { }
            return ENUM_REGISTRY_READ_RETURN.REGISTRY_READ_FAIL;
        }
    }
}
