/// <summary>
/// Holds two internal string constants naming tool versions; nothing else.
/// </summary>
internal class DbInstallerCmd_ProcessedByFody
{
    internal const string FodyVersion = "6.6.4.0";
    internal const string Costura = "5.7.0";
}
