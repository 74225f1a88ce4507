/*
 * Builds display version strings from the executing assembly and caches each one in a static field
 * for the life of the process. ResolvePackageVersion prefers the informational version and falls
 * back to Resolve, which formats the assembly version.
 */
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.AiTools
{
    public static class VersionResolver
    {
        private static string _version;
        private static string _packageVersion;

        /// <summary>
        /// Resolves the currently executing version into a semantic format.
        /// </summary>
        /// <returns>Returns the formatted version, i.e 3.11.0</returns>
        public static string Resolve()
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new System.Version(1, 0, 0);
            var major = version.Major;
            var minor = version.Minor;
            var build = version.Build;
            var revision = version.Revision;

            // .NET Uses 0.0.0.0 as default if no version specified. We don't want to display revision if 0.
            return revision == 0
                ? (_version ?? (_version = $"{major}.{minor}.{build}"))
                : (_version ?? (_version = $"{major}.{minor}.{build}.{revision}"));
        }

        /// <summary>
        /// Resolves the package (NuGet) version from the assembly's informational version.
        /// MinVer embeds the version with build metadata (e.g. "13.4.0+ba7db66e711362a66d0a427e0d0442a967808abb");
        /// semver 2.x build metadata allows letters, digits, dots, and dashes but not '+', so any '+'-suffix
        /// is stripped. Falls back to the assembly version (<see cref="Resolve"/>) when no informational
        /// version is available (IDE/dev builds without MinVer).
        /// </summary>
        /// <returns>Returns the semantic package version, i.e 13.4.0</returns>
        public static string ResolvePackageVersion()
        {
            // Any cached value short-circuits the reflection lookup, including one that came from
            // the Resolve fallback.
            if (_packageVersion != null)
            {
                return _packageVersion;
            }

            var informational = Assembly
                .GetExecutingAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
                .InformationalVersion;

            // A missing or unusable informational version makes ToPackageVersion return null,
            // which triggers the fallback. The result is cached either way.
            var packageVersion = ToPackageVersion(informational) ?? Resolve();
            return _packageVersion = packageVersion;
        }

        /// <summary>
        /// Cuts the value at the first plus sign and trims it, so 13.4.0+abc becomes 13.4.0. A
        /// blank value, or one that starts with a plus, yields null.
        /// </summary>
        internal static string ToPackageVersion(string informationalVersion)
        {
            if (string.IsNullOrWhiteSpace(informationalVersion))
            {
                return null;
            }

            var plusIndex = informationalVersion.IndexOf('+');
            var core = plusIndex >= 0
                ? informationalVersion.Substring(0, plusIndex)
                : informationalVersion;

            var trimmed = core.Trim();
            return trimmed.Length == 0 ? null : trimmed;
        }
    }
}
