namespace ProxyHelperManaged
{
  using Microsoft.Win32;
  using System;
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// Bundle context: Base64 of UTF-8 text holding one NAME=VALUE pair per line (split at the first
  /// '='; blank lines are skipped, a later duplicate name wins).
  /// </summary>
  public partial class InstallUtil
  {
    public Dictionary<string, string> DecodeBundleContext(string BundleContext)
    {
      var result = new Dictionary<string, string>();
      string text = Encoding.UTF8.GetString(Convert.FromBase64String(BundleContext ?? ""));
      foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
      {
        int eq = line.IndexOf('=');
        if (eq <= 0)
        {
          throw new FormatException("Bundle context entry without NAME=VALUE: " + line);
        }
        result[line.Substring(0, eq)] = line.Substring(eq + 1);
      }
      return result;
    }

    /// <summary>
    /// Writes every pair as a string value of HKLM\KeyPath, creating the key when needed.
    /// </summary>
    public void SavePersistentData(string KeyPath, Dictionary<string, string> Data)
    {
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
      {
        foreach (var pair in Data)
        {
          key.SetValue(pair.Key, pair.Value ?? "", RegistryValueKind.String);
        }
      }
    }
  }
}
