/*
 * Turns report calls into plain lines on the given writer, indented by Indent spaces where given.
 * Headings start with a blank line made from the writer's own NewLine. Issues are only collected;
 * the caller prints PossibleIssues itself.
 */
using System.Collections.Generic;
using System.IO;

namespace Proxy.Utility.NorroTix.Example
{
    /// <summary>A report file that writes plain text lines; possible issues are kept for the end.</summary>
    public class TextReportFile : IPrxReportFile2
    {
        private readonly TextWriter _out;

        public readonly List<string> PossibleIssues = new List<string>();

        public TextReportFile(TextWriter output)
        {
            _out = output;
        }

        public void OutputMajorHeading(string Label) => _out.WriteLine($"{_out.NewLine}==== {Label} ====");

        public void OutputMinorHeading(string Label) => _out.WriteLine($"{_out.NewLine}--- {Label} ---");

        public void OutputSectionHeading(string Annotation, string Label, int Indent = 0) =>
            _out.WriteLine(new string(' ', Indent) + $"[{Annotation}] {Label}".TrimEnd());

        public void OutputMessage(string Label) => _out.WriteLine(Label);

        public void OutputString(string Label, string Value, int Indent = 0) => _out.WriteLine(new string(' ', Indent) + $"{Label}: {Value}");

        /// <summary>
        /// Booleans are written as "Yes" or "No".
        /// </summary>
        public void OutputBoolean(string Label, bool Value, int Indent = 0) => OutputString(Label, Value ? "Yes" : "No", Indent);

        public void OutputLong(string Label, int Value, int Indent = 0) => OutputString(Label, Value.ToString(), Indent);

        public void AddPossibleIssue(string Issue) => PossibleIssues.Add(Issue);
    }
}
