/*
 * Holds the parts a generated class is built from: a name, a namespace, modifiers, a set of using
 * namespaces and an ordered list of member texts. The Add methods append to these collections and
 * return the same builder so calls can be chained. Turning the parts into text is left to each
 * subclass's ToString.
 */
using System.Text;
using Helpers;

namespace CodeCompiler
{
    public abstract class ClassBuilder
    {
        /// <summary>
        /// Each member is a single bit so values can be combined, for example Public | Static is 9.
        /// </summary>
        [Flags]
        public enum ModifiersEm
        {
            None = 0b_0000_0000,
            Public = 0b_0000_0001,
            Protected = 0b_0000_0010,
            Private = 0b_0000_0100,
            Static = 0b_0000_1000,
            Abstract = 0b_0001_0000,
        }

        public const string OneTab = "   ";
        protected readonly string _className;
        protected readonly IEnumerable<ModifiersEm> _modifiers;
        protected readonly string _namespaceName;

        public abstract override string ToString();

        protected ClassBuilder(in string className, in ModifiersEm modifiers, in string namespaceName)
        {
            _usings = new HashSet<string>();
            _members = new List<string>();
            _className = className;
            _modifiers = modifiers.ExpandFlagEnum().Where(m => m != ModifiersEm.None).ToList();
            // Among the expanded values, with None dropped, at most one access modifier and at
            // most one of Static or Abstract may appear.
            Should.True(_modifiers.Count(m => m == ModifiersEm.Public || m == ModifiersEm.Protected || m == ModifiersEm.Private) <= 1);
            Should.True(_modifiers.Count(m => m == ModifiersEm.Static || m == ModifiersEm.Abstract) <= 1);
            _namespaceName = namespaceName ?? string.Empty;
        }

        /// <summary>
        /// A HashSet, so adding the same namespace twice keeps one entry, while the list keeps
        /// members in the order they were added, including the empty strings from AddLine.
        /// </summary>
        protected readonly HashSet<string> _usings;
        protected readonly List<string> _members;
        
        
        public ClassBuilder AddUsing(in string nsName)
        {
            _usings.Add(nsName);
            return this;
        }
        public ClassBuilder AddUsing(params string[] namespaces)
        {
            foreach (var ns in namespaces)
                _usings.Add(ns);
            return this;
        }

        public ClassBuilder AddMember(in string member)
        {
            _members.Add(member);
            return this;
        }
        public ClassBuilder AddMember(in StringBuilder member)
        {
            _members.Add(member.ToString());
            return this;
        }
        /// <summary>
        /// A nested builder is stored as the text its ToString gives at this moment, so later
        /// changes to it are not reflected here.
        /// </summary>
        public ClassBuilder AddMember(in ClassBuilder member)
        {
            _members.Add(member.ToString());
            return this;
        }
        /// <summary>
        /// Each unit of count adds one empty member, and a count of zero or below adds nothing.
        /// </summary>
        public ClassBuilder AddLine(in int count = 1)
        {
            for (var i = 0; i < count; i++)
                _members.Add(string.Empty);
            return this;
        }
    }
}
