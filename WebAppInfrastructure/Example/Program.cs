/*
 * Exercises DatabaseAccess in sequence. File logging is set up first, then the process exits with
 * code 1 if the database can't be reached. Otherwise it prints the configuration values, the PIM
 * settings, the three network configuration strings and the login gateway.
 */
using System;
using WebApp.Infrastructure;

/// <summary>Prints what DatabaseAccess reads from the product's database (named in the registry, else the default).</summary>
public static class Program
{
    public static void Main()
    {
        Proxy.Log.LogManager.InitializeFileLogger("DatabaseAccessExample");
        bool accessible = DatabaseAccess.IsSQLDatabaseAccessible();
        Console.WriteLine("Database accessible: " + accessible);
        // Environment.Exit ends the process at once with code 1, while a normal end returns 0.
        if (!accessible)
            Environment.Exit(1);
        foreach (var pair in DatabaseAccess.GetDatabaseSchemaInformation())
            Console.WriteLine("Configuration " + pair.Name + " = " + pair.Value);
        foreach (var pair in DatabaseAccess.GetAllPIMSettings())
            Console.WriteLine("PIM setting " + pair.Name + " = " + pair.Value);
        DatabaseAccess.GetNetworkConfigStrings(out string network, out string exceptions, out string trusted);
        Console.WriteLine("Local network: " + network + "; exceptions: " + exceptions + "; trusted devices: " + trusted);
        var gateway = DatabaseAccess.GetGatewayConnectInfo();
        // A null gateway prints "none" instead of its fields.
        Console.WriteLine("Login gateway: " + (gateway == null ? "none" : gateway.Protocol + " " + gateway.Specifier + ":" + gateway.Port));
    }
}
