namespace Proxy;
public class Constants
{

    /// <summary>
    /// Current schema version of this release; the other version constants in this class are
    /// compared against numbers on the same scale, so keep them no higher than this value.
    /// </summary>
    public const int DATABASE_SCHEMA_VERSION = 1005196;

    /* The earliest schema version that can be upgraded to this release. */
    public const int DATABASE_SCHEMA_OLDEST_UPGRADE_VERSION = 1003333;

    /* Compatible schema versions handshake with the gateway for this WebConsole version. */
    public const int GATEWAY_DATABASE_COMPATIBILITY = 1005170;

    /* Compatible schema versions this version of the server expects from WebConsole */
    public const int WEBCONSOLE_DATABASE_COMPATIBILITY = 1005170;

    /* Compatible schema versions this version of the server expects from AuthenticationManager */
    public const int AUTHENTICATIONMANAGER_DATABASE_COMPATIBILITY = 1004971;

    /* Compatible schema versions this version of the server expects from WebAPIs */
    public const int WEBAPPLICATIONS_DATABASE_COMPATIBILITY = 1004971;

}
