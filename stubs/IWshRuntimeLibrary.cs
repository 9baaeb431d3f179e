// Stand-in for the Windows Script Host COM server (IWshRuntimeLibrary): only the shortcut calls
// that SoftwareService.CreateShortcut makes. Save writes the shortcut's values to its path as text.
namespace IWshRuntimeLibrary
{
    using System.IO;

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);

        private class WshShortcut : IWshShortcut
        {
            private readonly string _path;

            public WshShortcut(string path) => _path = path;

            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }
            public string Arguments { get; set; }

            public void Save() => File.WriteAllLines(_path, new[]
            {
                "TargetPath=" + TargetPath,
                "WorkingDirectory=" + WorkingDirectory,
                "Arguments=" + Arguments
            });
        }
    }
}
