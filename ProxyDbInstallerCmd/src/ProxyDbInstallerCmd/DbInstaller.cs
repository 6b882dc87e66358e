namespace ProxyDbInstallerCmd
{
  using Microsoft.Win32;
  using Proxy.Log;
  using ProxyDbHelper;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Installs the Proxy Server database.
  /// </summary>
  class DbInstaller
  {
    /// <summary>
    /// The DbInstaller installer action
    /// </summary>
    public enum InstallerMode
    {
      Install = 0,
      Upgrade,
      InstallOrUpgrade,
      Remove
    }

    /// <summary>
    /// The mode we're operating in
    /// </summary>
    private DatabaseInstaller.Mode mode;

    /// <summary>
    /// Bundle properties passed in by the installer
    /// </summary>
    private Dictionary<string, string> bundleProperties;

    /// <summary>
    /// SQL Server and instance
    /// </summary>
    private string sqlServerAndInstance;

    /// <summary>
    /// SQL database name
    /// </summary>
    private string sqlDatabaseName;

    /// <summary>
    /// See /username parameter
    /// </summary>
    private string sqlUsername;

    /// <summary>
    /// See /password parameter
    /// </summary>
    private string sqlPassword;

    /// <summary>
    /// See /sqlauth parameter
    /// </summary>
    private SqlAuthenticationType sqlAuthType;

    /// <summary>
    /// See /nobackup parameter
    /// </summary>
    private bool noBackup;

    /// <summary>
    /// Common database installer
    /// </summary>
    private DatabaseInstaller dbInstaller;

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    /// <param name="InstallMode">Installer operation</param>
    /// <param name="BundleProperties">Bundle properties</param>
    /// <param name="SqlServerAndInstance">SqlServerAndInstance or empty</param>
    /// <param name="SqlDatabaseName">SqlDatabaseName or empty</param>
    /// <param name="SqlAuthentication">SqlAuthenticationType or null</param>
    /// <param name="SqlUsername">SqlUsername or empty</param>
    /// <param name="SqlPassword">SqlPassword or empty</param>
    /// <param name="argNoBackup">true to disable database backup before upgrade</param>
    public DbInstaller(InstallerMode InstallMode, Dictionary<string, string> BundleProperties, String SqlServerAndInstance, String SqlDatabaseName, String SqlAuthentication, String SqlUsername, String SqlPassword, bool argNoBackup)
    {
      bundleProperties = BundleProperties;
      string VC2013RedistributableVersion = null;

      // A missing key or a missing "Bld" value leaves the version null, which the check below
      // treats as not installed.
      using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
      {
        // Always look in the Wow6432Node for the x86 runtime.
        VC2013RedistributableVersion = baseKey.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\12.0\VC\Runtimes\x86", false)?.GetValue("Bld")?.ToString();
      }

      // An empty or absent runtime version stops construction before anything touches the
      // database.
      if (string.IsNullOrEmpty(VC2013RedistributableVersion))
      {
        throw new Exception("Visual C++ 2013 Redistributable Package must be installed before running this utility.  Get it at https://www.microsoft.com/en-us/download/details.aspx?id=40784.");
      }

      // Validation runs before any field is set, so a rejected name throws out of the constructor
      // with nothing assigned.
      Util.ValidateDatabaseName(SqlDatabaseName, true);

      // These fields must be set before the switch below, because DetermineInstallOrUprade reads
      // them to connect to the server.
      sqlServerAndInstance = SqlServerAndInstance;
      sqlDatabaseName = SqlDatabaseName;
      sqlAuthType = SqlAuthenticationType.Windows;
      sqlUsername = SqlUsername;
      sqlPassword = SqlPassword;
      noBackup = argNoBackup;

      // Only the exact string "1" selects SQL authentication; null, "0" or any other value keeps
      // Windows authentication.
      if (SqlAuthentication == "1")
      {
        sqlAuthType = SqlAuthenticationType.Sql;
      }

      switch (InstallMode)
      {
        case InstallerMode.Install:
          mode = DatabaseInstaller.Mode.Install;
          break;
        case InstallerMode.Upgrade:
          mode = DatabaseInstaller.Mode.Upgrade;
          break;
        case InstallerMode.Remove:
          mode = DatabaseInstaller.Mode.Remove;
          break;
        case InstallerMode.InstallOrUpgrade:
          // Picks Install or Upgrade by probing the database, so this mode connects to the server
          // during construction.
          DetermineInstallOrUprade();
          break;
      }

      dbInstaller = new DatabaseInstaller(mode, sqlServerAndInstance, sqlDatabaseName, sqlAuthType, SqlUsername, SqlPassword, noBackup);
      dbInstaller.ProgressMessage += DbInstaller_ProgressMessage;
    }

    void DbInstaller_ProgressMessage(object sender, string e)
    {
      // The caller prints its heading with Console.Write and no newline, so each message starts on
      // a fresh line and the last one is left without a trailing newline.
      Console.WriteLine();
      Console.Write("{0}", e);
    }

    /// <summary>
    /// Run the DB installer
    /// </summary>
    public void Run()
    {
      // The parameter is always defined and stays empty unless the bundle supplies a thumbprint.
      // bundleProperties is null when no /bundlecontext was given.
      dbInstaller.SetParameter("__SECRETCERTTHUMBPRINT", "");

      if ((bundleProperties != null) && bundleProperties.ContainsKey("PROXY_SECRETCERTTHUMBPRINT"))
      {
        dbInstaller.SetParameter("__SECRETCERTTHUMBPRINT", bundleProperties["PROXY_SECRETCERTTHUMBPRINT"]);
      }

      dbInstaller.Run();
    }

    /// <summary>
    /// Determine if we should install or upgrade
    /// </summary>
    private void DetermineInstallOrUprade()
    {
      // If the database is empty of interesting objects, we'll install, else upgrade
      if (Util.ValidateEmptyDatabaseNoSMO(sqlServerAndInstance, sqlDatabaseName, sqlAuthType, sqlUsername, sqlPassword))
      {
        // Since the database seems to be completely empty, let's install
        mode = DatabaseInstaller.Mode.Install;

        LogManager.PrxLog.WriteInfo("Will perform new database install.");
      }
      else
      {
        // The DB isn't empty of interesting objects, so let's upgrade
        mode = DatabaseInstaller.Mode.Upgrade;

        LogManager.PrxLog.WriteInfo("Will perform database upgrade.");
      }
    }

  }
}
