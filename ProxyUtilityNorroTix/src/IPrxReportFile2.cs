using System.Runtime.InteropServices;

namespace Proxy.Utility.NorroTix
{
   /// <summary>Version 2 of IEvvorioReportFile: the same outputs plus a list of possible issues.</summary>
   [ComVisible(true)]
   [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
   public interface IPrxReportFile2 : IEvvorioReportFile
   {
      void AddPossibleIssue(string Issue);
   }
}
