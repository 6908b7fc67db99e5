// Stand-in for the maker's VHUpdateManager.exe, which no registry serves. It runs from
// <install folder>\VHUpdateManager, with the console beside it:
//   -install                   installs <install folder>\VHConsole\VHConsole.exe and writes
//                              AppPath, the parent of the install folder, where the installer
//                              looks for it
//   -install_service:<name>    records the service in <install folder>\InstalledServices.txt
// -skipsteamvrcheck is accepted with either. Exit code 0, or 1 for no known switch.
using System;
using System.IO;
using Microsoft.Win32;

namespace VHUpdateManager
{
    class Program
    {
        static int Main(string[] args)
        {
            string strOwnFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string strInstallFolder = Path.GetDirectoryName(strOwnFolder);
            foreach (string strArg in args)
            {
                if (strArg == "-install")
                {
                    string strConsoleFolder = Path.Combine(strInstallFolder, "VHConsole");
                    Directory.CreateDirectory(strConsoleFolder);
                    File.Copy(Path.Combine(strOwnFolder, "VHConsole.exe"), Path.Combine(strConsoleFolder, "VHConsole.exe"), true);
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\BraribexViveHub"))
                    {
                        key.SetValue("AppPath", Path.GetDirectoryName(strInstallFolder));
                    }
                    Console.WriteLine("Console installed in " + strConsoleFolder);
                    return 0;
                }
                if (strArg.StartsWith("-install_service:"))
                {
                    string strService = strArg.Substring("-install_service:".Length);
                    string strListPath = Path.Combine(strInstallFolder, "InstalledServices.txt");
                    if (!File.Exists(strListPath) || Array.IndexOf(File.ReadAllLines(strListPath), strService) < 0)
                    {
                        File.AppendAllText(strListPath, strService + Environment.NewLine);
                    }
                    Console.WriteLine("Service installed: " + strService);
                    return 0;
                }
            }
            Console.WriteLine("Usage: VHUpdateManager -install | -install_service:<name> [-skipsteamvrcheck]");
            return 1;
        }
    }
}
