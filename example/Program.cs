using CodeCompiler;

// Builds a public static class whose method returns the expression given on the command line,
// compiles it for the running .NET and prints the source and the result.
var expression = args.Length > 0 ? args[0] : "Math.Sqrt(2) * 3";
var builder = new SourceClassBuilder("Expression", ClassBuilder.ModifiersEm.Public | ClassBuilder.ModifiersEm.Static, "Example");
builder.AddUsing("System").AddMember($"public static object Evaluate() => {expression};");
var source = builder.ToString();
Console.WriteLine(source);

var assembly = Compiler.CreateCSharpCompiler(true).AddDefaultReferences(Console.WriteLine).CompileToAssembly(source, null, Console.WriteLine);
if (assembly is null)
    return 1;
Console.WriteLine($"Result: {assembly.GetType("Example.Expression")!.GetMethod("Evaluate")!.Invoke(null, null)}");
return 0;
