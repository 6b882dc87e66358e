using System;
using System.Configuration;
using System.IO;

/// <summary>
/// Writes a configuration file that declares the ClickOnce client's UI-state section by its type
/// name and sets FullScreenSwitch by number, then reads the section back through the library.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var file = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetTempPath(), "uistate.config") };
        File.WriteAllText(file.ExeConfigFilename, "<configuration><configSections>" +
            "<section name=\"UIState\" type=\"ProxyClickOnce.UIStateSection, ProxyClickOnce\" /></configSections>" +
            "<UIState FullScreenSwitch=\"2\" /></configuration>");
        Console.WriteLine(File.ReadAllText(file.ExeConfigFilename));

        var section = ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None).GetSection("UIState");
        Console.WriteLine(section.GetType() + ": FullScreenSwitch = " + section.ElementInformation.Properties["FullScreenSwitch"].Value);
    }
}
