// Stand-in for the installed product's console, VHConsole.exe, which no registry serves. It runs
// from <install folder>\VHConsole and says where it runs and which services the update manager
// recorded as installed, then exits.
using System;
using System.IO;

namespace VHConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            string strOwnFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string strListPath = Path.Combine(Path.GetDirectoryName(strOwnFolder), "InstalledServices.txt");
            string[] arstrServices = File.Exists(strListPath) ? File.ReadAllLines(strListPath) : new string[0];
            Console.WriteLine("VHConsole runs in {0}; installed services: {1}", strOwnFolder,
                arstrServices.Length > 0 ? string.Join(", ", arstrServices) : "none");
        }
    }
}
