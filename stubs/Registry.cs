// Stand-in for the Windows registry, which belongs to the Windows host and not to this library.
// src/CodeCompiler.csproj compiles it in only when the library is not built on Windows, where the
// real registry stays in use. It holds only what Compiler.GetFrameworkDirectory calls. Keys and
// values are read from registry.tsv beside the program's assemblies: one line a value, holding the
// key's path (under the hive's name), the value's name and its data, separated by tabs. A key or
// value that the file lacks gives null, as the registry does. The file holds one view only.
namespace Microsoft.Win32
{
    internal enum RegistryHive { LocalMachine }

    internal enum RegistryView { Registry32 }

    internal sealed class RegistryKey : IDisposable
    {
        private readonly string _path;

        private RegistryKey(in string path) => _path = path;

        public static RegistryKey OpenBaseKey(in RegistryHive hKey, in RegistryView view) => new(hKey.ToString());

        public RegistryKey? OpenSubKey(in string name)
        {
            var path = _path + "\\" + name.Trim('\\');
            return readLines().Any(l => isKey(l[0], path) || l[0].StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase)) ? new(path) : null;
        }

        public object? GetValue(string name) =>
            readLines().FirstOrDefault(l => isKey(l[0], _path) && string.Equals(l[1], name, StringComparison.OrdinalIgnoreCase))?[2];

        public void Dispose() { }

        private static bool isKey(in string linePath, in string path) => linePath.TrimEnd('\\').Equals(path, StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<string[]> readLines() =>
            File.ReadLines(Path.Combine(AppContext.BaseDirectory, "registry.tsv")).Select(l => l.Split('\t')).Where(l => l.Length == 3);
    }
}
