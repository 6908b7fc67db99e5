// Stand-in for Windows Script Host's COM interop (IWshRuntimeLibrary), which the .NET SDK cannot
// reference: it makes the shortcut object the installer fills in. Save writes the shortcut's
// fields as text at the shortcut's path, not a binary .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        // Returned as object, as the COM method is, so callers cast it.
        public object CreateShortcut(string strPath)
        {
            return new WshShortcut(strPath);
        }

        private class WshShortcut : IWshShortcut
        {
            private string m_strPath;

            public WshShortcut(string strPath)
            {
                m_strPath = strPath;
            }

            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string WorkingDirectory { get; set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(m_strPath, new string[]
                {
                    "TargetPath=" + TargetPath,
                    "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory,
                    "Description=" + Description,
                    "IconLocation=" + IconLocation
                });
            }
        }
    }
}
