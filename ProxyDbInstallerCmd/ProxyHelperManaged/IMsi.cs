namespace ProxyHelperManaged
{
  using System;

  /// <summary>Message box style flags of a dialog the installer host shows (Win32 MB_* values).</summary>
  [Flags]
  public enum MessageBoxFlags : uint
  {
    MB_OK = 0,
    MB_ICONERROR = 0x10
  }

  /// <summary>
  /// The installer session a helper runs in: its log, its properties and its dialogs. Tools that
  /// run outside an installer give their own implementation.
  /// </summary>
  public interface IMsi
  {
    string FormatString(string LineToWrite);
    uint GetInstallDiagnosticValue(string Name, uint DefaultValue);
    string GetProperty(string PropertyName, bool Format = false);
    bool SetProperty(string PropertyName, string PropertyValue);
    void Log(Exception exc);
    void Log(string Format, params object[] Arguments);
    void ReportDiagnostic(string Caption, string MessageFmt, params object[] Arguments);
    uint ShowErrorDialog(MessageBoxFlags MBFlags, string Format, params object[] Arguments);
  }
}
