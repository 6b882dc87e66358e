namespace BrineLio.Core
{
    /// <summary>How the connection window authenticates: with the signed-in account's name and access credentials, or by asking the user.</summary>
    public enum ConnectionWindowAuthMode
    {
        UserName,
        PromptForCredentials
    }
}
