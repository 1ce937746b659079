/*
 * Renders the collected usings, namespace, class header and members as C# source text. Each
 * Braket.Curly scope writes an opening brace line, and its closing brace when disposed, so the
 * class's brace closes before the namespace's.
 */
using System.Text;
using CodeCompiler;

/// <summary>
/// Lays out the usings, the namespace and the class with its modifiers and members.
/// </summary>
internal class SourceClassBuilder : ClassBuilder
{
    public SourceClassBuilder(in string className, in ModifiersEm modifiers, in string namespaceName) : base(in className, in modifiers, in namespaceName) { }

    public override string ToString()
    {
        var sb = new StringBuilder();
        foreach (var ns in _usings)
            sb.AppendLine($"using {ns};");
        sb.AppendLine($"namespace {_namespaceName}");
        using (Braket.Curly(sb))
        {
            // _modifiers joins as "Public Static", so lower-casing yields the C# keywords "public
            // static".
            sb.AppendLine($"{OneTab}{string.Join(" ", _modifiers).ToLowerInvariant()} class {_className}");
            using (Braket.Curly(sb, OneTab))
                foreach (var member in _members)
                    sb.AppendLine(OneTab + OneTab + member);
        }
        return sb.ToString();
    }
}
