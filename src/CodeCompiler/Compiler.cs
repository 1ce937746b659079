using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.Win32;
using System.Reflection;
using Helpers;

namespace CodeCompiler
{
    /// <summary>
    /// Компилирует файл C# или Visual Basic в файл .DLL или в объект <see cref="Assembly"/>.
    /// </summary>
    public class Compiler
    {
        #region Static specification
        /// <summary>
        /// This must stay above the core default-reference fields, because getDefaultCoreReferences
        /// reads it during static initialisation. Moving it lower would leave it null there.
        /// </summary>
        public static readonly string CoreFrameworkDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);
        /// <summary>
        /// The registry is read on each use, that is only when a .NET Framework compiler is created.
        /// </summary>
        public static string NetFrameworkDirectory => GetFrameworkDirectory();
        /// <summary>
        /// Возвращает список добавленных ссылок
        /// </summary>
        public IEnumerable<PortableExecutableReference> References => _References;
        /// <summary>
        /// Получает папку фреймворка, определяя её через Регистр
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static string GetFrameworkDirectory()
        {
            // The 32-bit registry view is opened explicitly, so the same key is read from both
            // 32-bit and 64-bit processes.
            using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var subKey = localMachineKey.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (subKey == null)
                    throw new Exception("not found the 'LocalMachine\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\' key.");
                var res = subKey.GetValue("InstallPath") as string;
                if (res == null)
                    throw new Exception("the 'LocalMachine\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\\\InstallPath' value is not exist or empty.");
                return res;
            }
        }

        /// <summary>
        /// These are bare file names, resolved later through the reference folders. The framework
        /// directory is searched first.
        /// </summary>
        private static readonly IEnumerable<string> defaultReferences = new[] { "mscorlib.dll", "System.dll", "System.Core.dll", "System.Net.Http.dll" };
        /// <summary>
        /// Union removes duplicates, so a name already present is not listed twice.
        /// </summary>
        public static readonly IEnumerable<string> DefaultCSharpReferences = defaultReferences.Union(new[] { "Microsoft.CSharp.dll" });
        public static readonly IEnumerable<string> DefaultVisualBasicReferences = defaultReferences.Union(new[] { "Microsoft.VisualBasic.dll" });
        /// <summary>
        /// These are full paths inside the running runtime's folder, so AddAssembly takes them as
        /// explicit paths and does not search for them.
        /// </summary>
        public static readonly IEnumerable<string> DefaultCoreCSharpReferences = getDefaultCoreReferences().Union(new [] { "Microsoft.CSharp.dll" });
        public static readonly IEnumerable<string> DefaultCoreVisualBasicReferences = getDefaultCoreReferences().Union(new [] { "Microsoft.VisualBasic.dll", "Microsoft.VisualBasic.Core.dll" });
        private static IEnumerable<string> getDefaultCoreReferences()
        {
            var folder = CoreFrameworkDirectory + Path.DirectorySeparatorChar;
            return new[] {
                folder + "System.Private.CoreLib.dll",
                folder + "System.Runtime.dll",
                folder + "System.Console.dll",
                folder + "netstandard.dll",
                folder + "System.Text.RegularExpressions.dll",
                folder + "System.Linq.dll",
                folder + "System.Linq.Expressions.dll",
                folder + "System.IO.dll",
                folder + "System.Net.Primitives.dll",
                folder + "System.Net.Http.dll",
                folder + "System.Private.Uri.dll",
                folder + "System.Reflection.dll",
                folder + "System.ComponentModel.Primitives.dll",
                folder + "System.Globalization.dll",
                folder + "System.Collections.Concurrent.dll",
                folder + "System.Collections.NonGeneric.dll",
            };
        }
        #endregion
        #region CreateCompiler
        /// <summary>
        /// Создаёт компилятор файлов *.cs
        /// </summary>
        /// <param name="isCore">если <see langword="true"/>, настраивает работу с .Net Core. В противном случае работает с .Net Framework</param>
        /// <param name="parseOptions"></param>
        /// <param name="compilationOptions"></param>
        /// <param name="defaultReferences">Референсы по умолчанию. При создании компилятора можно <see langword="null"/>, тогда берётся список по вышеописанным моделям. Но при работе с компилятором можно вызывать метод <see cref="Compiler.AddDefaultReferences"/>.</param>
        public static Compiler CreateCSharpCompiler(in bool isCore, in CSharpParseOptions? parseOptions = null, in CSharpCompilationOptions? compilationOptions = null, in IEnumerable<string>? defaultReferences = null) =>
            new(in isCore, parseOptions ?? CSharpParseOptions.Default, compilationOptions ?? new(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release), in defaultReferences);


        /// <summary>
        /// Создаёт компилятор для файлов *.vb
        /// </summary>
        /// <param name="isCore">если <see langword="true"/>, настраивает работу с .Net Core. В противном случае работает с .Net Framework</param>
        /// <param name="parseOptions"></param>
        /// <param name="compilationOptions"></param>
        /// <param name="defaultReferences">Референсы по умолчанию. При создании компилятора можно <see langword="null"/>, тогда берётся список по вышеописанным моделям. Но при работе с компилятором можно вызывать метод <see cref="Compiler.AddDefaultReferences"/>.</param>
        public static Compiler CreateVisualBasicCompiler(in bool isCore,in VisualBasicParseOptions? parseOptions = null, in VisualBasicCompilationOptions? compilationOptions = null, in IEnumerable<string>? defaultReferences = null) =>
            new(
                in isCore,
                parseOptions ?? VisualBasicParseOptions.Default,
                compilationOptions ?? new(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release),
                in defaultReferences
                );
        #endregion

        #region init
        private readonly bool _isCSharp;
        private readonly bool _isCore;
        private readonly CSharpParseOptions? _csParseOptions = null;
        private readonly VisualBasicParseOptions? _vbParseOptions = null;
        private readonly CSharpCompilationOptions? _csCompilationOptions = null;
        private readonly VisualBasicCompilationOptions? _vbCompilationOptions = null;
        private readonly string _frameworkDirectory;
        private readonly List<string> _referencesFolders = new();
        private readonly HashSet<PortableExecutableReference> _References = new();
        private readonly IEnumerable<string> _defaultReferences;
        private readonly IList<string> _defaultReferencesFilesPath = new List<string>();
        private Compiler(in bool isCore,in CSharpParseOptions parseOptions, in CSharpCompilationOptions csCompilationOptions,in  IEnumerable<string>? defaultReferences)
        {
            _isCore = isCore;
            _isCSharp = true;
            _csParseOptions = parseOptions;
            _csCompilationOptions = csCompilationOptions;
            // The framework directory is always the first search folder, until
            // ClearReferencesFolders or InsertReferencesFolderAsFirst changes the order.
            _frameworkDirectory = isCore ? CoreFrameworkDirectory : NetFrameworkDirectory;
            _referencesFolders.Add(_frameworkDirectory);
            // A caller-supplied list replaces the language defaults entirely; it is not merged
            // with them.
            _defaultReferences = defaultReferences ?? (isCore ? DefaultCoreCSharpReferences : DefaultCSharpReferences);
        }

        private Compiler(in bool isCore,in VisualBasicParseOptions parseOptions, in VisualBasicCompilationOptions vbCompilationOptions,in IEnumerable<string>? defaultReferences)
        {
            _isCore = isCore;
            _isCSharp = false;
            _vbParseOptions = parseOptions;
            _vbCompilationOptions = vbCompilationOptions;
            _frameworkDirectory = isCore ? CoreFrameworkDirectory : NetFrameworkDirectory;
            _referencesFolders.Add(_frameworkDirectory);
            _defaultReferences = defaultReferences ?? (isCore ? DefaultCoreVisualBasicReferences : DefaultVisualBasicReferences);
        }
        #endregion

        #region Core process
        /// <summary>
        /// Only the file name without its extension becomes the assembly name. For example,
        /// "C:\out\Lib.dll" gives "Lib". References are read at this moment, so references added
        /// later affect only later compilations.
        /// </summary>
        private Compilation _createCompilation(in string source, in string dllPathOrCsName)
        {
            string assemblyName = Path.GetFileNameWithoutExtension(dllPathOrCsName);
            SyntaxTree codeTree = _isCSharp ?
                Microsoft.CodeAnalysis.CSharp.SyntaxFactory.ParseSyntaxTree(source, _csParseOptions) :
                Microsoft.CodeAnalysis.VisualBasic.SyntaxFactory.ParseSyntaxTree(source, _vbParseOptions);

            return
                _isCSharp ?
                CSharpCompilation.Create(assemblyName)
                .WithOptions(_csCompilationOptions)
                .WithReferences(References)
                .AddSyntaxTrees(codeTree)
                :
                VisualBasicCompilation.Create(assemblyName)
                .WithOptions(_vbCompilationOptions)
                .WithReferences(References)
                .AddSyntaxTrees(codeTree);
        }
        /// <summary>
        /// Компилирует файл
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dllPath"></param>
        /// <param name="addMessageToLog">если null, то сообщения не записываются</param>
        /// <returns></returns>
        public bool CompileToDll(in string source, in string dllPath, in Action<string>? addMessageToLog = null)
        {
            Compilation compilation = _createCompilation(in source, in dllPath);
            // Emitting to a path can create the file even when compilation fails.
            Microsoft.CodeAnalysis.Emit.EmitResult result = compilation.Emit(dllPath);
            if (result.Success)
                return true;
            // Only an empty leftover file is removed. A non-empty file at that path stays in
            // place.
            if (File.Exists(dllPath) && new FileInfo(dllPath).Length == 0)
                File.Delete(dllPath);
            foreach (var diagnostic in result.Diagnostics)
                addMessageToLog?.Invoke(diagnostic.ToString());
            return false;
        }
        /// <summary>
        /// Компилирует файл
        /// </summary>
        /// <param name="source">код для компиляции</param>
        /// <param name="csName">имя для файла сборки, именно имя. Можно с пустым расширением.</param>
        /// <param name="addMessageToLog">метод логирования, если null, то сообщения не записываются</param>
        /// <returns></returns>
        public Assembly? CompileToAssembly(in string source, in string? csName = null, in Action<string>? addMessageToLog = null)
        {
            // Without a name, the assembly is called "Script".
            Compilation compilation = _createCompilation(in source, csName ?? "Script.cs");
            using (var ms = new MemoryStream())
            {
                Microsoft.CodeAnalysis.Emit.EmitResult result = compilation.Emit(ms);
                if (result.Success)
                {
                    // Every successful call loads a new assembly into the current context, and it
                    // stays loaded for the life of the process.
                    return Assembly.Load(ms.ToArray());
                }
                
                foreach (var diagnostic in result.Diagnostics)
                {
                    addMessageToLog?.Invoke(diagnostic.ToString());
                }

                return null;
            }
        }
        #endregion Core process

        /// <summary>
        /// Возвращает путь к .DLL, если компилятор может найти указанную эту .DLL по порядку:
        /// <list type="number">
        /// <item><description>По полному пути, если указан полный путь</description></item>
        /// <item><description>Ищет указанную .DLL сначала в папке указанной по умолчанию </description></item>
        /// <item><description>Затем идут папки, добавленные через <see cref="AddReferencesFolder(in string)"/>. </description></item>
        /// </list>
        /// Компилятор использует время жизни объекта для запоминания референсов. Т.е. если компилятор изменяет ссылки, то уже добавленные остаются в компиляторе и используются для всех компиляций.
        /// </summary>
        /// <param name="assemblyDll">Имя файла, полный или не полный путь</param>
        /// <returns>Если в результаты поиска файл с указанным именем не получается найти, то возвращается <see langword="null"/>.</returns>
        public PortableExecutableReference? AddAssembly(in string assemblyDll)
        {
            #region check and get file path

            if (string.IsNullOrWhiteSpace(assemblyDll))
                return null;
            // For bare names, this value is replaced inside the search loop.
            var file = Path.GetFullPath(assemblyDll);
            if (Helpers.FileHelper.IsFullPath(assemblyDll))
            {
                // path is given explicitly -> just reference it
                if (!File.Exists(assemblyDll))
                    return null;
            }
            else
            {
                // path is not given; search it in the reference folders
                var fileName = Path.GetFileName(assemblyDll);
                // Folders are searched in list order and the first match wins. If nothing matches,
                // file holds the last folder's candidate, and the check below rejects it.
                foreach (var folder in _referencesFolders)
                {
                    file = Path.Combine(folder, fileName);
                    if (File.Exists(file))
                        break;
                }

                if (!File.Exists(file))
                    return null;
            }
            #endregion
            // Duplicates are detected by comparing FilePath strings exactly, so the same file
            // reached by differently written paths is added twice.
            var reference = References.FirstOrDefault(r => r.FilePath == file);
            if (reference != null)
                return reference;
            try
            {
                reference = MetadataReference.CreateFromFile(file);
                _References.Add(reference);
                return reference;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Добавляет папку поиска для референсов. Это относится только к тем референсам, которые указаны как имена файлов.
        /// </summary>
        public bool AddReferencesFolder(in string referencesFolder)
        {
            // Relative folders are rejected. Duplicates are reported as success without being
            // added again.
            if (Directory.Exists(referencesFolder) && Helpers.FileHelper.IsFullPath(referencesFolder))
            {
                if (!_referencesFolders.Contains(referencesFolder))
                    _referencesFolders.Add(referencesFolder);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Добавляет папку поиска для референсов двумя способами: во-первых, если такая папка уже есть, он переносится первой, во-вторых в противном случае он добавляется первой.
        /// </summary>
        public bool InsertReferencesFolderAsFirst(in string referencesFolder)
        {
            if (!Directory.Exists(referencesFolder) || !FileHelper.IsFullPath(referencesFolder))
                return false;
            // Remove followed by Insert moves an existing entry to the front instead of
            // duplicating it.
            _referencesFolders.Remove(referencesFolder);
            _referencesFolders.Insert(0, referencesFolder);
            return true;
        }
        /// <summary>
        /// Очищает список добавленных папок.
        /// </summary>
        public void ClearReferencesFolders() => _referencesFolders.Clear();

        /// <summary>
        /// Добавляет сборку по указанном типу и возвращает <code>true</code>. Если такой сборка уже была добавлена, метод ничего не делает и возращается <code>true</code>. В случае ошибки, возвращается <code>false</code>.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool AddAssembly(Type type, in Action<string>? addMessageToLog = null)
        {
            try
            {
                // An assembly with no file location fails in CreateFromFile and is reported
                // through the log and a false result.
                if (References.Any(r => r.FilePath == type.Assembly.Location))
                    return true;
                var reference = MetadataReference.CreateFromFile(type.Assembly.Location);
                _References.Add(reference);
            }
            catch (Exception ex)
            {
                addMessageToLog?.Invoke($"CodeCompiler: cannot add assembly for the '{type.FullName}' (exception: {ex.Message}).");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Добавляет требуемые сборки с указанным путём. Возвращает <code>true</code>, если все сборки успешно добавились, и <code>false</code>, если хоть одну не удалось добавить.
        /// </summary>
        /// <param name="addMessageToLog"></param>
        /// <param name="assemblies"></param>
        /// <returns></returns>
        public bool AddAssemblies(in Action<string>? addMessageToLog = null, params string[] assemblies)
        {
            var result = true;
            // Every assembly is attempted even after a failure. The result is false if any one of
            // them failed.
            foreach (var assembly in assemblies)
                if (AddAssembly(in assembly) is null)
                {
                    result = false;
                    addMessageToLog?.Invoke($"CodeCompiler: cannot add the '{assembly}' assembly.");
                }
            return result;
        }
        /// <summary>
        /// Добавляет сборки по умолчанию, заданные при создании компилятора.
        /// </summary>
        /// <returns></returns>
        public Compiler AddDefaultReferences(in Action<string>? addMessageToLog = null)
        {
            // The recorded default paths are rebuilt on each call, which decides what
            // RemoveNonDefaultReferences keeps.
            _defaultReferencesFilesPath.Clear();
            foreach (var assembly in _defaultReferences)
            {
                // A default that was already added returns its existing reference, so it is still
                // recorded as a default.
                var reference = AddAssembly(in assembly);
                if (reference is null)
                    addMessageToLog?.Invoke($"CodeCompiler: cannot add the '{assembly}' assembly.");
                else
                    _defaultReferencesFilesPath.Add(reference.FilePath!);
            }
            return this;
        }

        /// <summary>
        /// Удаляет все ссылки, кроме тех, что были добавлены по умоляанию
        /// </summary>
        public void RemoveNonDefaultReferences() => _References.RemoveWhere(r => !_defaultReferencesFilesPath.Contains(r.FilePath));





    }
}
