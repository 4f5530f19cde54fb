// Stand-in for Zenrolor.Codd's DbSession, which no registry serves: the provider and connection string of one database.
using System.Data.Common;

namespace Zenrolor.Codd.Session
{
    public class DbSession
    {
        public DbSession(DbProviderFactory factory, string connectionString)
        {
            this.Factory = factory;
            this.ConnectionString = connectionString;
        }

        public DbProviderFactory Factory { get; private set; }

        public string ConnectionString { get; private set; }
    }
}
