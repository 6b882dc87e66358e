/*
 * Declares a COM interface with a fixed GUID, exposed through IUnknown only (no IDispatch late
 * binding), for writing report output: headings at three levels, messages, and labelled values.
 */
using System.Runtime.InteropServices;

namespace Proxy.Utility.NorroTix
{
   [Guid("F632355D-2910-11E2-A0AC-005056C00008")]
   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   public interface IEvvorioReportFile
   {
      void OutputMinorHeading(string Label);

      void OutputSectionHeading(string Annotation, string Label, int Indent = 0);

      void OutputMessage(string Label);

      void OutputString(string Label, string Value, int Indent = 0);

      void OutputBoolean(string Label, bool Value, int Indent = 0);

      /// <summary>
      /// Value is a C# int, so it is 32-bit.
      /// </summary>
      void OutputLong(string Label, int Value, int Indent = 0);

      void OutputMajorHeading(string Label);
   }
}
