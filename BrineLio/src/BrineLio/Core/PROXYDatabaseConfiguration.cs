using System.Configuration;

namespace BrineLio.Core
{
    /// <summary>The product database the console's direct SQL uses: the connection string RemoteControlGatewayDb of Web.config.</summary>
    public static class PROXYDatabaseConfiguration
    {
        public static string GetDatabaseConnectionString()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["RemoteControlGatewayDb"];
            if (settings == null)
                throw new ConfigurationErrorsException("The connection string RemoteControlGatewayDb is missing.");
            return settings.ConnectionString;
        }
    }
}
