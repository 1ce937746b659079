using System;
using System.Text;

namespace CodeCompiler
{
    /// <summary>
    /// Класс для отображения кода. Он автоматически контроллирует отступы и фигурные скобки. В конструкторе он добавляет фигурную откравающую скобку, а в методе Dispose - закрывающую.
    /// </summary>
    public class Braket : IDisposable
    {
        /// <summary>
        /// The target builder is shared and written into directly. Nested Brakets on the same
        /// builder append in call order.
        /// </summary>
        private readonly StringBuilder _stringBuilder;
        private readonly string _bra;
        private readonly string _ket ;
        private readonly string _tab;
        private readonly bool _isOneLine;

        /// <summary>
        /// Use this with using, so the closing brace is written when the block ends. The braces sit
        /// on their own lines.
        /// </summary>
        public static Braket Curly(in StringBuilder stringBuilder,in string? tab = null) => new(in stringBuilder, "{", "}", false, in tab);
        /// <summary>
        /// Round brackets stay on the current line. With tab "   ", the output is "   (" and later
        /// "   )" with no line breaks.
        /// </summary>
        public static Braket Round(in StringBuilder stringBuilder,in string? tab = null) => new(in stringBuilder, "(", ")", true, in tab);
        /// <summary>
        /// Создаёт экземпляр <see cref="Braket"/>. Помимо скобок, Braket разрешает перенос строк с скобками
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="bra">Начало. Можно использовать <see langword="null"/>, но в таком случае <see cref="Braket"/> будет ничем не отличим от <see cref="StringBuilder"/>.</param>
        /// <param name="ket">Конец.</param>
        /// <param name="isOneLine">Отдельная строка для следующего кода.</param>
        /// <param name="tab">
        /// <para>Элемент отступа. Присутствует в любом случае, на нулевом уровне является <see cref="string.Empty"/>. Таким образом можно сквозно контроллировать отступы в структурах вложенности.</para>
        /// <para>Если вы хотите контроллировать отступы по вложенности, задавайте добавочный элемент в каждом уровне.</para>
        /// </param>
        public Braket(in StringBuilder stringBuilder,in string bra,in string ket, in bool isOneLine,in string? tab = null)
        {
            _stringBuilder = stringBuilder;
            _bra = bra;
            _ket = ket;
            // A null tab means no indent. The same tab is written before both the opening and the
            // closing bracket, so the pair lines up.
            _tab = tab ?? string.Empty;
            _isOneLine = isOneLine;
            _stringBuilder.Append(_tab);
            if (_isOneLine)
                _stringBuilder.Append(_bra);
            else
                _stringBuilder.AppendLine(_bra);
        }
        /// <summary>
        /// Добавляет закрывающую скобку
        /// </summary>
        public void Dispose()
        {
            // Every call appends another closing bracket. Disposing twice writes it twice, so
            // dispose exactly once.
            _stringBuilder.Append(_tab);
            if (_isOneLine)
                _stringBuilder.Append(_ket);
            else
                _stringBuilder.AppendLine(_ket);
        }
    }
}
