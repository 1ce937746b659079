/*
 * Drives Compiler end to end. It builds C# and Visual Basic compilers for the running .NET or for
 * .NET Framework, compiles to in-memory assemblies or DLL files, and manages references and
 * reference folders. Diagnostics go to _log, and Call invokes a static method of a compiled
 * assembly through reflection.
 */
namespace CodeCompiler.Tests
{
    public class CompilerTests
    {
        private const string CSharpSource = "public static class Calc { public static int Twice(int x) => x * 2; }";
        /// <summary>
        /// Collects every message passed to the logging callbacks; several tests assert it stays
        /// empty.
        /// </summary>
        private readonly List<string> _log = new();

        private Compiler CSharp() => Compiler.CreateCSharpCompiler(true).AddDefaultReferences(_log.Add);

        /// <summary>
        /// The null-forgiving operators make a failed compile, or a missing type or method, surface
        /// as an exception in the test.
        /// </summary>
        private static object? Call(System.Reflection.Assembly? assembly, string type, string method, params object[] args) =>
            assembly!.GetType(type)!.GetMethod(method)!.Invoke(null, args);

        [Fact]
        public void CSharpForTheRunningDotNetCompilesToAnAssembly()
        {
            var compiler = CSharp();
            // AddDefaultReferences reported nothing, so every default reference was found.
            Assert.Empty(_log);
            Assert.Equal(42, Call(compiler.CompileToAssembly(CSharpSource), "Calc", "Twice", 21));

            // Invalid source makes CompileToAssembly return null and send "error CS" diagnostics
            // to the log.
            Assert.Null(compiler.CompileToAssembly("public class Broken { int }", null, _log.Add));
            Assert.Contains(_log, m => m.Contains("error CS"));
        }

        [Fact]
        public void VisualBasicForTheRunningDotNetCompilesAModule()
        {
            var compiler = Compiler.CreateVisualBasicCompiler(true).AddDefaultReferences(_log.Add);
            // The source is split into lines with \n, and & concatenates, so Show(5) returns
            // "n=5".
            var source = "Public Module Calc\n Public Function Show(x As Integer) As String\n  Return \"n=\" & x\n End Function\nEnd Module";
            var assembly = compiler.CompileToAssembly(source, null, _log.Add);
            Assert.Empty(_log);
            Assert.Equal("n=5", Call(assembly, "Calc", "Show", 5));
        }

        [Fact]
        public void CompilersForDotNetFrameworkReferenceMscorlib()
        {
            var csharp = Compiler.CreateCSharpCompiler(false).AddDefaultReferences(_log.Add).CompileToAssembly(CSharpSource, null, _log.Add);
            var vb = Compiler.CreateVisualBasicCompiler(false).AddDefaultReferences(_log.Add)
                .CompileToAssembly("Public Module Calc\n Public Function Twice(x As Integer) As Integer\n  Return x * 2\n End Function\nEnd Module", null, _log.Add);
            Assert.Empty(_log);
            foreach (var assembly in new[] { csharp, vb })
            {
                Assert.Equal(42, Call(assembly, "Calc", "Twice", 21));
                // The references reveal the target: the .NET Framework builds bind to mscorlib,
                // not System.Runtime.
                var references = assembly!.GetReferencedAssemblies().Select(a => a.Name).ToList();
                Assert.Contains("mscorlib", references);
                Assert.DoesNotContain("System.Runtime", references);
            }
        }

        [Fact]
        public void CompileToDllWritesAFileOnlyWhenTheSourceCompiles()
        {
            var compiler = CSharp();
            // Unique names under the temp folder keep repeated runs from colliding.
            var good = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
            var bad = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
            try
            {
                Assert.True(compiler.CompileToDll(CSharpSource, good, _log.Add));
                Assert.True(new FileInfo(good).Length > 0);
                // The assembly takes its name from the output file name without its extension.
                Assert.Equal(Path.GetFileNameWithoutExtension(good), System.Reflection.AssemblyName.GetAssemblyName(good).Name);

                // A failed compile returns false, logs its errors and leaves no file, so only good
                // needs deleting in finally.
                Assert.False(compiler.CompileToDll("class {", bad, _log.Add));
                Assert.NotEmpty(_log);
                Assert.False(File.Exists(bad));
            }
            finally
            {
                File.Delete(good);
            }
        }

        [Fact]
        public void BareNamesAreSearchedInTheReferenceFoldersInOrder()
        {
            // Both folders hold the same DLL under one bare name, so the path AddAssembly returns
            // shows which folder was searched first.
            var first = Directory.CreateTempSubdirectory().FullName;
            var second = Directory.CreateTempSubdirectory().FullName;
            try
            {
                foreach (var folder in new[] { first, second })
                    File.Copy(typeof(Compiler).Assembly.Location, Path.Combine(folder, "Probe.dll"));
                var compiler = CSharp();
                Assert.True(compiler.AddReferencesFolder(first));
                Assert.True(compiler.AddReferencesFolder(second));
                // Folders added with AddReferencesFolder are searched in the order they were
                // added, so first wins.
                Assert.Equal(Path.Combine(first, "Probe.dll"), compiler.AddAssembly("Probe.dll")!.FilePath);
                // second was already in the list, yet inserting it again returns true and moves
                // the next lookup there.
                Assert.True(compiler.InsertReferencesFolderAsFirst(second));
                Assert.Equal(Path.Combine(second, "Probe.dll"), compiler.AddAssembly("Probe.dll")!.FilePath);

                // A relative folder path is refused: both methods return false.
                var relative = Path.GetRelativePath(Environment.CurrentDirectory, first);
                Assert.False(compiler.AddReferencesFolder(relative));
                Assert.False(compiler.InsertReferencesFolderAsFirst(relative));
            }
            finally
            {
                Directory.Delete(first, true);
                Directory.Delete(second, true);
            }
        }

        [Fact]
        public void ReferencesAreAddedOnceAndNonDefaultsRemoved()
        {
            var compiler = CSharp();
            // The default references' paths, compared after the others are removed.
            var defaults = compiler.References.Select(r => r.FilePath).ToList();
            // A path to a file that does not exist gives null instead of throwing.
            Assert.Null(compiler.AddAssembly(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll")));

            Assert.True(compiler.AddAssembly(typeof(FactAttribute)));
            // Adding the same assembly again still returns true but keeps a single reference.
            Assert.True(compiler.AddAssembly(typeof(FactAttribute)));
            Assert.Single(compiler.References, r => r.FilePath == typeof(FactAttribute).Assembly.Location);

            // AddAssemblies returns false when any name fails. System.Xml.dll is still added, and
            // only the missing name is logged, with exactly this message.
            Assert.False(compiler.AddAssemblies(_log.Add, "System.Xml.dll", "Missing.dll"));
            Assert.Equal(new[] { "CodeCompiler: cannot add the 'Missing.dll' assembly." }, _log);
            Assert.Contains(compiler.References, r => Path.GetFileName(r.FilePath) == "System.Xml.dll");

            // Drops the xunit and System.Xml references, restoring the default list in its
            // original order.
            compiler.RemoveNonDefaultReferences();
            Assert.Equal(defaults, compiler.References.Select(r => r.FilePath));
        }
    }
}
