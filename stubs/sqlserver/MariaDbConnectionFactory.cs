// Stand-in for SQL Server: opens a MySqlConnector connection to the MariaDB server that
// stubs/start runs, on the same "Connection" string. Program.cs registers it in place of
// DbConnectionFactory when the setting "Database" is "MariaDb".
using MySqlConnector;
using System.Data;

namespace MktProApi.Infrastructure
{
    public class MariaDbConnectionFactory : IDbConnectionFactory
    {
        private readonly IConfiguration _configuration;

        public MariaDbConnectionFactory(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public IDbConnection CreateConnection()
        {
            return new MySqlConnection(
                _configuration.GetConnectionString("Connection"));
        }
    }
}
