/*
 * Lets consumers obtain an IDbConnection without depending on a specific database provider.
 */
using System.Data;

namespace MktProApi.Infrastructure
{
    public interface IDbConnectionFactory
    {
        IDbConnection CreateConnection();
    }
}
