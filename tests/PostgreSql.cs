/*
 * Gives the tests a PostgreSQL server to use: fixed credentials, an uniquely named database
 * created and dropped per test, one-off SQL execution, and empty temporary folders. Every
 * statement runs on its own short-lived connection.
 */
using System;
using System.IO;

using Npgsql;

namespace SQLSourcery.Tests
{
    /// <summary>
    /// The PostgreSQL that stubs/postgres.sh starts: host from SOURCERY_PGHOST (localhost by
    /// default), role and password "sourcery".
    /// </summary>
    internal static class PostgreSql
    {
        /// <summary>
        /// The environment variable wins if set; otherwise "localhost".
        /// </summary>
        public static readonly string Host = Environment.GetEnvironmentVariable("SOURCERY_PGHOST") ?? "localhost";
        public const string User = "sourcery";
        public const string Password = "sourcery";

        /// <summary>
        /// A new database holding what the SQL makes; the caller drops it.
        /// </summary>
        public static string CreateDatabase(string sql)
        {
            // "sourcery_test_" plus the first 12 hex digits of a GUID. The "N" format is lowercase
            // hex with no hyphens, so the name needs no quoting in SQL.
            string name = "sourcery_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Runs against the existing postgres database, since the new one cannot be connected
            // to before it exists.
            Execute("postgres", "CREATE DATABASE " + name);
            // The whole SQL string runs as one command, so a schema of several semicolon-separated
            // statements is set up in one call.
            Execute(name, sql);
            return name;
        }

        public static void DropDatabase(string name)
        {
            // IF EXISTS makes a repeat drop harmless. FORCE ends any sessions still open on the
            // database, which a plain DROP would refuse.
            Execute("postgres", "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
        }

        public static void Execute(string database, string sql)
        {
            // Pooling=false makes disposal end the server session, so no idle connection stays
            // attached to a database that is about to be dropped.
            string connection = string.Format("Host={0};Username={1};Password={2};Database={3};Pooling=false", Host, User, Password, database);
            using (NpgsqlConnection con = new NpgsqlConnection(connection))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static string NewFolder()
        {
            // A GUID name keeps every test's output folder separate and empty at the start.
            string path = Path.Combine(Path.GetTempPath(), "sourcery-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
