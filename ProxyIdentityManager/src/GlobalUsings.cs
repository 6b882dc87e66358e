// Proxy.Common.Enums holds ProxyUserCategory; the SQL Server client types run on MySqlConnector (MariaDB).
global using Proxy.Common.Enums;
global using SqlConnection = MySqlConnector.MySqlConnection;
global using SqlCommand = MySqlConnector.MySqlCommand;
global using SqlParameter = MySqlConnector.MySqlParameter;
global using SqlDataReader = MySqlConnector.MySqlDataReader;
global using SqlConnectionStringBuilder = MySqlConnector.MySqlConnectionStringBuilder;

namespace ProxyIdentityManager
{
    /// <summary>The SQL Server parameter types the database code names, as MariaDB's.</summary>
    public static class SqlDbType
    {
        public const MySqlConnector.MySqlDbType NVarChar = MySqlConnector.MySqlDbType.VarChar;
        public const MySqlConnector.MySqlDbType VarChar = MySqlConnector.MySqlDbType.VarChar;
        public const MySqlConnector.MySqlDbType Int = MySqlConnector.MySqlDbType.Int32;
        public const MySqlConnector.MySqlDbType TinyInt = MySqlConnector.MySqlDbType.UByte;
        public const MySqlConnector.MySqlDbType UniqueIdentifier = MySqlConnector.MySqlDbType.Guid;
    }
}
