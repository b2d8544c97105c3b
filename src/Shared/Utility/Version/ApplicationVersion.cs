using System;
using System.Reflection;

namespace Shared.Utility.Version
{
    /// <summary>
    /// The version of the running program, as Major.Minor.Build.
    /// </summary>
    public class ApplicationVersion
    {
        public string Version { get; }

        private ApplicationVersion(string version)
        {
            Version = version;
        }

        /// <summary>
        /// The version of the entry assembly, or of this assembly when there is no entry assembly
        /// (e.g. under a test host that has none).
        /// </summary>
        public static ApplicationVersion Current()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            System.Version version = assembly.GetName().Version ?? new System.Version(0, 0, 0);
            return new ApplicationVersion($"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}");
        }
    }
}
