/*
 * Checks the text that Braket's Curly and Round scopes write into a StringBuilder.
 */
using System.Text;

namespace CodeCompiler.Tests
{
    public class BraketTests
    {
        [Fact]
        public void CurlyWritesEachBraceOnItsOwnLineAndClosesOnDispose()
        {
            var sb = new StringBuilder();
            using (Braket.Curly(sb))
            {
                using (Braket.Curly(sb, ClassBuilder.OneTab))
                    sb.AppendLine(ClassBuilder.OneTab + ClassBuilder.OneTab + "x();");
            }
            var nl = Environment.NewLine;
            // The expected text shows each OneTab as three spaces. The inner braces take the
            // indent passed to Curly, the body line adds its own two tabs, and the inner closing
            // brace comes before the outer one.
            Assert.Equal($"{{{nl}   {{{nl}      x();{nl}   }}{nl}}}{nl}", sb.ToString());
        }

        [Fact]
        public void RoundKeepsBothBracketsOnTheCurrentLine()
        {
            var sb = new StringBuilder("f");
            // Round appends both brackets to the current line without any newline.
            using (Braket.Round(sb))
                sb.Append("a, b");
            Assert.Equal("f(a, b)", sb.ToString());
        }
    }
}
