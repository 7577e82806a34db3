// Stand-in for SQL Server Management Objects' ServerConnection (Microsoft.SqlServer.Management.Common):
// the login that SqlScripting sets on a Server, opened on PostgreSQL through Npgsql, since no SQL
// Server can be had here. Only the members that the project calls are present.

using System.Collections.Generic;

using Npgsql;
using NpgsqlTypes;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>
    /// The login to one server. The server name's host part (before any ',' or '\') is the
    /// PostgreSQL host, on PostgreSQL's own port.
    /// </summary>
    public class ServerConnection
    {
        private readonly string serverName;
        private NpgsqlConnection connection;

        public ServerConnection(string serverName)
        {
            this.serverName = serverName;
            LoginSecure = true;
        }

        /// <summary>
        /// True: the current OS user, as Npgsql takes it by default. False: Login and Password.
        /// </summary>
        public bool LoginSecure { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool IsOpen
        {
            get { return connection != null; }
        }

        /// <summary>
        /// Opens the server's "postgres" database; a failed login throws.
        /// </summary>
        public void Connect()
        {
            NpgsqlConnection opened = new NpgsqlConnection(ConnectionString("postgres"));
            opened.Open();
            connection = opened;
        }

        public void Disconnect()
        {
            connection.Close();
            connection = null;
        }

        /// <summary>
        /// The Npgsql connection string to one database of this server, with this login.
        /// </summary>
        public string ConnectionString(string database)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = serverName.Split(',', '\\')[0];
            builder.Database = database;
            builder.Pooling = false;
            if (!LoginSecure)
            {
                builder.Username = Login;
                builder.Password = Password;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Runs a catalog query on one database; the values are bound as $1, $2, ...
        /// </summary>
        internal List<object[]> Query(string database, string sql, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            using (NpgsqlConnection con = new NpgsqlConnection(ConnectionString(database)))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con))
            {
                foreach (object value in values)
                {
                    NpgsqlParameter parameter = new NpgsqlParameter { Value = value };
                    if (value is uint)
                        parameter.NpgsqlDbType = NpgsqlDbType.Oid;
                    cmd.Parameters.Add(parameter);
                }
                con.Open();
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
