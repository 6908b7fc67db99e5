// Stand-in for the maker's Updater.exe, which no registry serves. Its "server" is the Server
// folder beside it, so it travels with every copy of the Updater folder:
//   -NoUI VIVEHUB -SkipAdditionTasks <package id>    writes the service list, encoded through
//                                                    MeCoder, as App\Environment.dat
//   ... -KillBrothers -ExitWhenParentDie:<pid>       copies the payload into App\
// It exits with 0, with 1 when MeCoder fails, or with 3 (a network error to the installer) when its server is missing.
// -KillBrothers and the parent's id are accepted and not acted on.
using System;
using System.IO;
using System.Linq;

namespace Updater
{
    class Program
    {
        static int Main(string[] args)
        {
            string strServerFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server");
            string strAppFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App");
            if (!Directory.Exists(strServerFolder))
            {
                Console.WriteLine("Server not reachable: " + strServerFolder);
                return 3;
            }

            Directory.CreateDirectory(strAppFolder);
            if (args.Any(a => a.StartsWith("-ExitWhenParentDie:")))
            {
                string strPayloadFolder = Path.Combine(strServerFolder, "Payload");
                foreach (string strFile in Directory.GetFiles(strPayloadFolder, "*", SearchOption.AllDirectories))
                {
                    string strDestFile = Path.Combine(strAppFolder, strFile.Substring(strPayloadFolder.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(strDestFile));
                    File.Copy(strFile, strDestFile, true);
                }
                Console.WriteLine("Payload downloaded to " + strAppFolder);
            }
            else
            {
                string strEncoded = EvlaNo.MeCoder.DoEncodeString(Path.Combine(strServerFolder, "ServiceList.ini"));
                if (string.IsNullOrEmpty(strEncoded))
                {
                    Console.WriteLine("MeCoder could not encode the service list.");
                    return 1;
                }
                File.WriteAllText(Path.Combine(strAppFolder, "Environment.dat"), strEncoded);
                Console.WriteLine("Service list written to " + Path.Combine(strAppFolder, "Environment.dat"));
            }
            return 0;
        }
    }
}
