/*
 * Command-line front end that parses arguments, optionally reads a password from the console, then
 * builds a DbInstaller and runs it. Main prints the logo, calls ParseCommandLine to fill its
 * locals through out parameters, and in a second stage constructs and runs the installer. An
 * ArgumentException from parsing shows the message plus usage; any other failure in either stage
 * shows the message and returns 1. Only a Run call that returns without throwing sets the exit
 * code to 0.
 */
namespace ProxyDbInstallerCmd
{
  using Proxy.Log;
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  /// <summary>
  /// Holds no fields; values pass between methods through locals and out parameters.
  /// </summary>
  class Program
  {
    /// <summary>
    /// Execute common installer operations
    /// </summary>
    /// <param name="Args">Command line arguments</param>
    /// <returns>0 for no errors</returns>
    static int Main(string[] Args)
    {
      // Initialised first because ParseCommandLine and both error paths write to
      // LogManager.PrxLog.
      LogManager.InitializeFileLogger("ProxyDbInstallerCmd");

      int RetVal = 1;

      Logo();

      DbInstaller.InstallerMode InstallMode = DbInstaller.InstallerMode.Install;
      string SqlServerAndInstance = "";
      string SqlDatabaseName = "";
      string SqlAuthentication = "";
      string SqlUsername = "";
      string SqlPassword = "";
      bool bNoBackup = false;
      Dictionary<string, string> BundleProperties = null;

      try
      {
        ParseCommandLine(Args, out InstallMode, out SqlServerAndInstance, out SqlDatabaseName, out SqlAuthentication, out SqlUsername, out SqlPassword, out BundleProperties, out bNoBackup);
        // A password of "*" switches to a prompt: keys are read with ReadKey(true) so they are not
        // echoed, and each KeyChar is appended until Enter is pressed.
        if (SqlPassword == "*")
        {
          SqlPassword = string.Empty;
          Console.Write("Password: ");
          var k = Console.ReadKey(true);
          while (k.Key != ConsoleKey.Enter)
          {
            SqlPassword += k.KeyChar.ToString();
            k = Console.ReadKey(true);
          }
          Console.WriteLine();
        }
      }
      catch (ArgumentException ex)
      {
        // ArgumentException comes from the validation in ParseCommandLine, so the usage text
        // follows the message.
        Console.WriteLine("");
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine("Error in command line: ");
        Console.WriteLine("");
        Console.WriteLine("\t{0}", ex.Message);
        Console.ResetColor();
        LogManager.PrxLog.WriteError("ProxyDbInstallerCmd fatal error: ArgumentException");
        LogManager.PrxLog.WriteException(ex);
        Console.WriteLine("");
        Usage();
        return 1;
      }
      catch (Exception ex)
      {
        // Other exceptions, for example from decoding the bundle context or reading the console,
        // are reported without usage text.
        Console.WriteLine("");
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine("Error in command line:");
        Console.WriteLine("");
        Console.WriteLine("\t{0}", ex.Message);
        Console.WriteLine("");
        Console.WriteLine("Check log file for details.");
        Console.ResetColor();
        Console.WriteLine("");
        LogManager.PrxLog.WriteError("ProxyDbInstallerCmd fatal error: Exception");
        LogManager.PrxLog.WriteException(ex);
        Console.WriteLine("");
        return 1;
      }

      try
      {
        // The mode prints by enum name, e.g. "Performing InstallOrUpgrade on ...".
        Console.Write("Performing {0} on {1} database=[ {2} ]", InstallMode, SqlServerAndInstance, SqlDatabaseName);
        LogManager.PrxLog.WriteInfo("Performing {0} on {1} {2}", InstallMode, SqlServerAndInstance, SqlDatabaseName);

        // The constructor can throw before Run, from its registry check, the database name check
        // or the install-or-upgrade probe, and lands in the same catch.
        DbInstaller dbInstaller = new DbInstaller(InstallMode, BundleProperties, SqlServerAndInstance, SqlDatabaseName, SqlAuthentication, SqlUsername, SqlPassword, bNoBackup);

        dbInstaller.Run();

        RetVal = 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine("");
        Console.WriteLine("");
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine("Error during execution: ");
        Console.WriteLine("");
        Console.WriteLine("{0}", ex.Message);

        // Walks the inner exception chain so each nested cause is printed after a blank line.
        Exception ex2 = ex.InnerException;
        while (ex2 != null)
        {
          Console.WriteLine();
          Console.WriteLine("{0}", ex2.Message);
          ex2 = ex2.InnerException;
        }

        Console.WriteLine("");
        Console.WriteLine("Check the log file for further details.");
        Console.ResetColor();
        Console.WriteLine("");

        LogManager.PrxLog.WriteError("ProxyDbInstallerCmd fatal error during exection: Exception");
        // Only the outermost message is logged; inner exceptions and stack traces are not.
        LogManager.PrxLog.WriteError(ex.Message);

        Console.WriteLine("");
        RetVal = 1;
      }

      return RetVal;
    }

    /// <summary>
    /// Parse the command line args into properties that can be used by the rest of this installer.
    /// </summary>
    /// <remarks>
    /// If you add anything here, be sure to update the corresponding Usage() method below!
    /// </remarks>
    /// <param name="Args">Console application command line arguments passed into main</param>
    /// <param name="InstallMode">The install mode</param>
    /// <param name="SqlServerAndInstance">The SQL Server and Instance</param>
    /// <param name="SqlDatabaseName">The SQL Database Name</param>
    /// <param name="SqlAuthentication">The SQL Authentication mode</param>
    /// <param name="SqlUsername">The SQL Username</param>
    /// <param name="SqlPassword">The SQL Password</param>
    /// <param name="BundleProperties">In memory (not database) bundle properties are returned here</param>
    /// <param name="bNoBackup">Upgrade DB without backup</param>
    static void ParseCommandLine(string[] Args, out DbInstaller.InstallerMode InstallMode, out string SqlServerAndInstance, out string SqlDatabaseName, out string SqlAuthentication, out string SqlUsername, out string SqlPassword, out Dictionary<string, string> BundleProperties, out bool bNoBackup)
    {
      // Server and database start as null so their absence can be detected after the loop;
      // authentication "0" is any value other than "1", which DbInstaller treats as Windows
      // authentication.
      InstallMode = DbInstaller.InstallerMode.Install;
      SqlServerAndInstance = null;
      SqlDatabaseName = null;
      SqlAuthentication = "0";
      SqlUsername = "";
      SqlPassword = "";
      BundleProperties = null;
      bNoBackup = false;

      if (Args.Length < 1)
      {
        // An empty argument list ends as an ArgumentException, so Main shows usage.
        throw new System.ArgumentException("Not enough arguments");
      }

      int i = 0;

      // The operation must be the first argument and matches case-insensitively, while the
      // switches below match case-sensitively.
      string OperationMode = Args[i].ToLower();
      switch (OperationMode)
      {
        case "install":
          InstallMode = DbInstaller.InstallerMode.Install;
          break;
        case "remove":
          InstallMode = DbInstaller.InstallerMode.Remove;
          break;
        case "upgrade":
          InstallMode = DbInstaller.InstallerMode.Upgrade;
          break;
        case "installorupgrade":
          InstallMode = DbInstaller.InstallerMode.InstallOrUpgrade;
          break;
        default:
          throw new System.ArgumentException("Unknown command '" + Args[0] + "'");
      }

      i++;

      // Switches and positional arguments may appear in any order after the operation; a switch
      // with a value advances i to consume it.
      for (; i < Args.Length; i++)
      {
        string StringArgument = Args[i];

        if (StringArgument[0] == '/')
        {
          // The argument starts with / so it's interpreted as a switch
          if (StringArgument == "/bundlecontext")
          {
            // Consumes the next argument as the encoded context, or throws if none is left.
            i++;          
            if (i < Args.Length)
            {
              ProxyHelperManaged.InstallUtil InstUtil = new ProxyHelperManaged.InstallUtil();
              // Bundle values replace anything parsed so far, and later positional arguments only
              // fill fields still null. Example: "install /bundlecontext X srv db" with server and
              // database in the bundle ignores srv and db, while a later /username still overrides
              // the bundle's username.
              BundleProperties = InstUtil.DecodeBundleContext(Args[i]);

              if (BundleProperties.ContainsKey("PROXY_SQLSERVER_SERVER"))
              {
                SqlServerAndInstance = BundleProperties["PROXY_SQLSERVER_SERVER"];
              }

              if (BundleProperties.ContainsKey("PROXY_SQLSERVER_DATABASE"))
              {
                // Logs only that the property arrived, not its value; the authentication value is
                // logged at 593.
                LogManager.PrxLog.WriteInfo("got bundle property PROXY_SQLSERVER_DATABASE");
                SqlDatabaseName = BundleProperties["PROXY_SQLSERVER_DATABASE"];
              }

              if (BundleProperties.ContainsKey("PROXY_SQLSERVER_USERNAME"))
              {
                LogManager.PrxLog.WriteInfo("got bundle property PROXY_SQLSERVER_USERNAME");
                SqlUsername = BundleProperties["PROXY_SQLSERVER_USERNAME"];
              }

              if (BundleProperties.ContainsKey("PROXY_SQLSERVER_PASSWORD"))
              {
                LogManager.PrxLog.WriteInfo("got bundle property PROXY_SQLSERVER_PASSWORD");
                SqlPassword = BundleProperties["PROXY_SQLSERVER_PASSWORD"];
              }

              if (BundleProperties.ContainsKey("PROXY_SQLSERVER_AUTHENTICATION"))
              {
                SqlAuthentication = BundleProperties["PROXY_SQLSERVER_AUTHENTICATION"];
                LogManager.PrxLog.WriteInfo("got bundle property PROXY_SQLSERVER_AUTHENTICATION: {0}", SqlAuthentication);
              }
            }
            else
            {
              throw new System.ArgumentException("Missing bundlecontext parameter");
            }
          }
          else if (StringArgument == "/username")
          {
            i++;
            if (i < Args.Length)
            {
              SqlUsername = Args[i];
            }
            else
            {
              throw new System.ArgumentException("Missing username parameter");
            }
          }
          else if (StringArgument == "/password")
          {
            i++;
            if (i < Args.Length)
            {
              SqlPassword = Args[i];
            }
            else
            {
              throw new System.ArgumentException("Missing password parameter");
            }
          }
          else if (StringArgument == "/sqlauth")
          {
            // /sqlauth takes no value and sets "1", which DbInstaller maps to SQL authentication.
            SqlAuthentication = "1";
          }
          else if (StringArgument == "/nobackup")
          {
            bNoBackup = true;
          }
          else
          {
            throw new System.ArgumentException(String.Format("Unknown switch {0} specified", StringArgument));
          }
        }
        else
        {
          // The first positional argument fills the server and the second the database; any
          // further ones are ignored.
          if (SqlServerAndInstance == null)
          {
            SqlServerAndInstance = StringArgument;
          }
          else if (SqlDatabaseName == null)
          {
            SqlDatabaseName = StringArgument;
          }
        }
      }

      // Either positional arguments or the bundle context must have supplied both values by now.
      if (SqlServerAndInstance == null)
      {
        throw new System.ArgumentException("Missing SQL Server and Instance parameter");
      }

      if (SqlDatabaseName == null)
      {
        throw new System.ArgumentException("Missing SQL Database Name parameter");
      }
    }

    /// <summary>
    /// Output the copyright logo to the console
    /// </summary>
    static void Logo()
    {
      // Uses the branded notice from the resource and falls back to a fixed literal when it is
      // empty.
      string CopyrightNotice = BrandInfoManaged.Resource1.BrandedCopyrightNoticeComplete;
      if (string.IsNullOrEmpty(CopyrightNotice))
      {
        CopyrightNotice = "Copyright (c) Northwind Systems, Inc. All rights reserved.";
      }

      // The version printed is that of the executing assembly.
      string VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();

      Console.WriteLine("{0}", CopyrightNotice);
      Console.WriteLine("Version {0} includes database schema # {1}", VersionString, 1004362);
      Console.WriteLine();
    }

    /// <summary>
    /// Output the usage to the console
    /// </summary>
    static void Usage() 
    {
      // The product name in the operation descriptions comes from the brand resource rather than a
      // literal.
      Console.WriteLine("Usage:");
      Console.WriteLine("");
      Console.WriteLine("DbInstallerCmd <install|upgrade|remove|installorupgrade>");
      Console.WriteLine("               <sql server and instance> <sql database name>");
      Console.WriteLine("               [/sqlauth] [/username sql-username] [/password sql-password|*]");
      Console.WriteLine("               [/nobackup]");
      Console.WriteLine("");
      Console.WriteLine("Operations:");
      Console.WriteLine(" install - Install a new database. The database will be created if not already");
      Console.WriteLine("           present. If present, it must be empty.");
      Console.WriteLine(" upgrade - Upgrade an existing database. The database must exist and must");
      Console.WriteLine("           already contain a valid " + BrandInfoManaged.Resource1.ProductName + " Server schema.");
      Console.WriteLine(" remove  - Delete an existing database. The database must exist and must");
      Console.WriteLine("           already contain a valid " + BrandInfoManaged.Resource1.ProductName + " Server schema.");
      Console.WriteLine(" installorupgrade - Install new database if not already present, or upgrade an");
      Console.WriteLine("           existing database if a valid " + BrandInfoManaged.Resource1.ProductName + " Server schema is already present.");
      Console.WriteLine("");
    }

  }
}
