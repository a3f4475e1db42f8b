// Stand-in for Windows Script Host's WshShell COM object (IWshRuntimeLibrary), which is not
// on this machine. It has only the members MainForm calls: CreateShortcut gives an
// IWshShortcut whose Save() writes the link file with TargetPath and WorkingDirectory,
// one a line.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; }
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { TargetPath, WorkingDirectory });
            }
        }
    }
}
