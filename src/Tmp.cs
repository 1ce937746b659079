/*
 * Turns a TargetDotNetFrameworkVersion into the folder where that .NET Framework version's
 * reference assemblies are expected. A switch first maps the enum value to a System.Version held
 * in FrameworkLocationHelper. That version is wrapped in a FrameworkName with the .NETFramework
 * identifier, and the identifier plus "v" and the version text are appended to the Reference
 * Assemblies folder under the 32-bit Program Files directory. The test method runs every enum
 * value through this chain and prints each result; no step checks whether the folder exists.
 */
using System;
using System.IO;
using System.Runtime.Versioning;

internal static class Tmp
{
    /// <summary>
    /// An unsupported value would make the mapping throw and stop the loop there, but every named
    /// value shown, including Latest, reaches a case, so each one prints a line of the form "name:
    /// path".
    /// </summary>
    private static void test()
    {
        foreach (TargetDotNetFrameworkVersion v in Enum.GetValues(typeof(TargetDotNetFrameworkVersion)))
        {
            var r = GetPathToDotNetFrameworkReferenceAssemblies(v);
            Console.WriteLine($"{v}: {r}");
        }
    }
    private static string GetPathToDotNetFrameworkReferenceAssemblies(
            TargetDotNetFrameworkVersion version)
    {
        string programFilesDirectory = Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFilesX86);
        string pathToMicrosoftFrameworkFolder = Path.Combine(
            programFilesDirectory,
            @"Reference Assemblies\Microsoft\Framework");
        var systemVersion = TargetDotNetFrameworkVersionToSystemVersion(version);
        // The FrameworkName only joins the identifier and the version here; its Identifier and
        // Version are read back below to form the path segments.
        FrameworkName targetFramework = new FrameworkName(
             FrameworkLocationHelper.dotNetFrameworkIdentifier,
             systemVersion);
        // Version.ToString prints only the components that were set, so 4.7.2 gives "v4.7.2" and
        // 4.5 gives "v4.5". For Version472 the full result ends in Reference
        // Assemblies\Microsoft\Framework\.NETFramework\v4.7.2.
        string referenceAssembliesPath = Path.Combine(pathToMicrosoftFrameworkFolder,
            targetFramework.Identifier, "v" + targetFramework.Version.ToString());
        if (!String.IsNullOrEmpty(targetFramework.Profile))
        {
            referenceAssembliesPath = Path.Combine(referenceAssembliesPath,
                "Profile", targetFramework.Profile);
        }
        return referenceAssembliesPath;
    }
    private static Version TargetDotNetFrameworkVersionToSystemVersion(
            TargetDotNetFrameworkVersion version)
    {
        // Each named version maps to its own constant. VersionLatest shares its value with
        // Version48 and so takes that case, giving 4.8.
        switch (version)
        {
            case TargetDotNetFrameworkVersion.Version11:
                return FrameworkLocationHelper.dotNetFrameworkVersion11;
            case TargetDotNetFrameworkVersion.Version20:
                return FrameworkLocationHelper.dotNetFrameworkVersion20;
            case TargetDotNetFrameworkVersion.Version30:
                return FrameworkLocationHelper.dotNetFrameworkVersion30;
            case TargetDotNetFrameworkVersion.Version35:
                return FrameworkLocationHelper.dotNetFrameworkVersion35;
            case TargetDotNetFrameworkVersion.Version40:
                return FrameworkLocationHelper.dotNetFrameworkVersion40;
            case TargetDotNetFrameworkVersion.Version45:
                return FrameworkLocationHelper.dotNetFrameworkVersion45;
            case TargetDotNetFrameworkVersion.Version451:
                return FrameworkLocationHelper.dotNetFrameworkVersion451;
            case TargetDotNetFrameworkVersion.Version452:
                return FrameworkLocationHelper.dotNetFrameworkVersion452;
            case TargetDotNetFrameworkVersion.Version46:
                return FrameworkLocationHelper.dotNetFrameworkVersion46;
            case TargetDotNetFrameworkVersion.Version461:
                return FrameworkLocationHelper.dotNetFrameworkVersion461;
            case TargetDotNetFrameworkVersion.Version462:
                return FrameworkLocationHelper.dotNetFrameworkVersion462;
            case TargetDotNetFrameworkVersion.Version47:
                return FrameworkLocationHelper.dotNetFrameworkVersion47;
            case TargetDotNetFrameworkVersion.Version471:
                return FrameworkLocationHelper.dotNetFrameworkVersion471;
            case TargetDotNetFrameworkVersion.Version472:
                return FrameworkLocationHelper.dotNetFrameworkVersion472;
            case TargetDotNetFrameworkVersion.Version48:
                return FrameworkLocationHelper.dotNetFrameworkVersion48;
            // Version481 and Latest share the 4.8.1 constant, so Latest (9999) produces the same
            // path as Version481.
            case TargetDotNetFrameworkVersion.Version481:
            case TargetDotNetFrameworkVersion.Latest:
                return FrameworkLocationHelper.dotNetFrameworkVersion481;
            // Any other number cast to the enum, such as 16 through 9998, ends here with an
            // ArgumentException that names the version parameter.
            default:
                throw new ArgumentException("Unsupported FrameworkVersion: " + version, "version");
        }

    }

    /// <summary>
    /// Each constant keeps only the components it was built with, and this decides whether the
    /// folder name has two or three parts.
    /// </summary>
    internal static class FrameworkLocationHelper
    {
        internal const string dotNetFrameworkIdentifier = ".NETFramework";
        internal static readonly Version dotNetFrameworkVersion11 = new Version(1, 1);
        internal static readonly Version dotNetFrameworkVersion20 = new Version(2, 0);
        internal static readonly Version dotNetFrameworkVersion30 = new Version(3, 0);
        internal static readonly Version dotNetFrameworkVersion35 = new Version(3, 5);
        internal static readonly Version dotNetFrameworkVersion40 = new Version(4, 0);
        internal static readonly Version dotNetFrameworkVersion45 = new Version(4, 5);
        internal static readonly Version dotNetFrameworkVersion451 = new Version(4, 5, 1);
        internal static readonly Version dotNetFrameworkVersion452 = new Version(4, 5, 2);
        internal static readonly Version dotNetFrameworkVersion46 = new Version(4, 6);
        internal static readonly Version dotNetFrameworkVersion461 = new Version(4, 6, 1);
        internal static readonly Version dotNetFrameworkVersion462 = new Version(4, 6, 2);
        internal static readonly Version dotNetFrameworkVersion47 = new Version(4, 7);
        internal static readonly Version dotNetFrameworkVersion471 = new Version(4, 7, 1);
        internal static readonly Version dotNetFrameworkVersion472 = new Version(4, 7, 2);
        internal static readonly Version dotNetFrameworkVersion48 = new Version(4, 8);
        internal static readonly Version dotNetFrameworkVersion481 = new Version(4, 8, 1);
    }

    /// <summary>
    /// Values follow declaration order, and Version452 is declared after Version461, so Version46
    /// is 7, Version461 is 8 and Version452 is 9; the numbers therefore do not sort by release.
    /// VersionLatest equals Version48 (14) and yields 4.8, while Latest is 9999 and yields 4.8.1.
    /// </summary>
    public enum TargetDotNetFrameworkVersion
    {
        /// <summary>
        /// .NET Framework 1.1.
        /// </summary>
        Version11,

        /// <summary>
        /// .NET Framework 2.0.
        /// </summary>
        Version20,

        /// <summary>
        /// .NET Framework 3.0.
        /// </summary>
        Version30,

        /// <summary>
        /// .NET Framework 3.5.
        /// </summary>
        Version35,

        /// <summary>
        /// .NET Framework 4.0 or 4.0.x.
        /// </summary>
        Version40,

        /// <summary>
        /// .NET Framework 4.5 or 4.5.x.
        /// </summary>
        Version45,

        /// <summary>
        /// .NET Framework 4.5.1.
        /// </summary>
        Version451,

        /// <summary>
        /// .NET Framework 4.6.
        /// </summary>
        Version46,

        /// <summary>
        /// .NET Framework 4.6.1.
        /// </summary>
        Version461,

        /// <summary>
        /// .NET Framework 4.5.2.
        /// </summary>
        Version452,

        /// <summary>
        /// .NET Framework 4.6.2.
        /// </summary>
        Version462,

        /// <summary>
        /// .NET Framework 4.7.
        /// </summary>
        Version47,

        /// <summary>
        /// .NET Framework 4.7.1.
        /// </summary>
        Version471,

        /// <summary>
        /// .NET Framework 4.7.2.
        /// </summary>
        Version472,

        /// <summary>
        /// .NET Framework 4.8.
        /// </summary>
        Version48,

        /// <summary>
        /// .NET Framework 4.8.1.
        /// </summary>
        Version481,

        /// <summary>
        /// .NET Framework 4.8.
        /// </summary>
        VersionLatest = Version48,

        /// <summary>
        /// The most recent version of .NET Framework installed on the computer.
        /// </summary>
        Latest = 9999
    }
}
