// Stand-in for the Zenrolor equipment host's SQLite connection settings, which no registry serves.
namespace Zenrolor.Equips.Connection.Sqlite
{
    public class ConnType
    {
        public string SQLiteFileFullPath { get; set; }
    }
}
