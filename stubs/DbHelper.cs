// Stand-in for Zenrolor.Codd's DbHelper, which no registry serves:
// runs one command at a time through the session's ADO.NET provider, on a connection of its own.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Zenrolor.Codd.Session
{
    public class DbHelper
    {
        private readonly DbSession session;

        private readonly List<DbParameter> parameters = new List<DbParameter>();

        public DbHelper(DbSession session)
        {
            this.session = session;
            this.CommandType = CommandType.Text;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; }

        public void ClearParameter()
        {
            this.parameters.Clear();
        }

        public void AddParameter(string name, object value)
        {
            DbParameter parameter = this.session.Factory.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            this.parameters.Add(parameter);
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public object ToScalar()
        {
            return this.Execute(command => command.ExecuteScalar());
        }

        public int ExecuteNonQuery()
        {
            return this.Execute(command => command.ExecuteNonQuery());
        }

        private T Execute<T>(Func<DbCommand, T> run)
        {
            using (DbConnection connection = this.session.Factory.CreateConnection())
            {
                connection.ConnectionString = this.session.ConnectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = this.CommandText;
                    command.CommandType = this.CommandType;
                    command.Parameters.AddRange(this.parameters.ToArray());
                    return run(command);
                }
            }
        }
    }
}
