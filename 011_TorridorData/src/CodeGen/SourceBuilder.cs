using System.Text;

namespace Torridor.Data;

/// <summary>Generated C# source, written line by line at the current indent.</summary>
public sealed class SourceBuilder
{
    private readonly StringBuilder _text = new();
    private int _indent;

    public void AppendLine(string line = "") => _text.Append(' ', line.Length == 0 ? 0 : _indent * 4).Append(line).Append('\n');

    public void AddIndent() => _indent++;

    public void RemoveIndent() => _indent--;

    public override string ToString() => _text.ToString();
}
