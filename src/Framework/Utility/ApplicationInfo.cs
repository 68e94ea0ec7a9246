using System;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Facts about the process the library runs in.
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>
        /// Assembly name prefixes of test runners and their hosts.
        /// </summary>
        private static readonly string[] TestRunnerPrefixes =
        {
            "xunit", "nunit", "testhost", "Microsoft.VisualStudio.TestPlatform", "Microsoft.TestPlatform",
            "Microsoft.VisualStudio.QualityTools.UnitTestFramework", "MSTest"
        };

        /// <summary>
        /// True when a test runner hosts the process, i.e. one of its assemblies is loaded.
        /// </summary>
        public static bool IsTest()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetName().Name)
                .Any(name => TestRunnerPrefixes.Any(p => name.StartsWith(p, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
