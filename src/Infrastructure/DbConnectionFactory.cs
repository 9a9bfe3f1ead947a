/*
 * Builds a new, unopened SqlConnection on each call from the connection string named "Connection",
 * and the caller owns and disposes it.
 */
using Microsoft.Data.SqlClient;
using System.Data;

namespace MktProApi.Infrastructure
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly IConfiguration _configuration;

        public DbConnectionFactory(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public IDbConnection CreateConnection()
        {
            return new SqlConnection(
                _configuration.GetConnectionString("Connection"));
        }
    }
}
