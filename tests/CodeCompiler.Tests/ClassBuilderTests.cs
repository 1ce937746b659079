/*
 * Tests the ClassBuilder base through a minimal subclass whose ToString exposes the modifiers, the
 * sorted usings and the members, so each test compares one string.
 */
using static CodeCompiler.ClassBuilder.ModifiersEm;

namespace CodeCompiler.Tests
{
    public class ClassBuilderTests
    {
        private sealed class Builder : ClassBuilder
        {
            public Builder(ModifiersEm modifiers = Public) : base("C", modifiers, "N") { }
            public override string ToString() =>
                $"{string.Join(" ", _modifiers)} [{string.Join(",", _usings.Order())}] {string.Join("/", _members)}";
        }

        [Fact]
        public void ConflictingModifiersAreRefused()
        {
            // Public with Private, and Static with Abstract, are refused by the constructor with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new Builder(Public | Private));
            Assert.Throws<ArgumentException>(() => new Builder(Static | Abstract));
            Assert.Equal("Public Static [] ", new Builder(Public | Static).ToString());
        }

        [Fact]
        public void UsingsMembersAndLinesAreCollected()
        {
            var nested = new Builder();
            nested.AddMember("a");
            var builder = new Builder();
            builder.AddUsing("System").AddUsing("System", "System.Text").AddMember(nested).AddLine(2).AddLine(0);
            // Adding "b" after AddMember leaves the result unchanged, so the nested builder's text
            // is taken when it is added.
            nested.AddMember("b");
            // "System" appears once, so duplicate usings collapse. AddLine(2) adds two empty
            // members and AddLine(0) adds none, which gives the trailing "//".
            Assert.Equal("Public [System,System.Text] Public [] a//", builder.ToString());
        }
    }
}
