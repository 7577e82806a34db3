/*
 * Runs SqlScripting.ScriptObjectsFromDatabase against real PostgreSQL databases and checks the
 * script files it writes and the messages it returns. The tests cover a full schema, a second
 * unchanged run, one object failing mid-run, an unknown database and a wrong password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RALVETO.DailyIntegration;
using Xunit;

namespace SQLSourcery.Tests
{
    public class SqlScriptingTests
    {
        /// <summary>
        /// One object of each scriptable kind: a table with a primary key, a default and an index,
        /// a foreign key, a trigger with its trigger function, a view, a procedure and a function.
        /// </summary>
        private const string Schema = @"
CREATE TABLE parent (id integer PRIMARY KEY, name text NOT NULL DEFAULT 'none');
CREATE INDEX parent_name_idx ON parent (name);
CREATE TABLE child (id integer PRIMARY KEY, parent_id integer REFERENCES parent (id));
CREATE FUNCTION touch() RETURNS trigger LANGUAGE plpgsql AS $$BEGIN RETURN NEW; END$$;
CREATE TRIGGER parent_touch BEFORE UPDATE ON parent FOR EACH ROW EXECUTE FUNCTION touch();
CREATE VIEW parent_names AS SELECT name FROM parent;
CREATE PROCEDURE add_parent(p integer) LANGUAGE sql AS $$INSERT INTO parent (id) VALUES (p)$$;
CREATE FUNCTION parent_count() RETURNS bigint LANGUAGE sql AS $$SELECT count(*) FROM parent$$;";

        /// <summary>
        /// Every value of the enum, so each object type is requested.
        /// </summary>
        private static readonly ScriptableDBType[] AllTypes = (ScriptableDBType[])Enum.GetValues(typeof(ScriptableDBType));

        private static List<string> Script(string database, string password, string target)
        {
            return SqlScripting.ScriptObjectsFromDatabase(PostgreSql.Host, database, PostgreSql.User, password, AllTypes, target);
        }

        [Fact]
        public void ScriptsEveryObjectTypeIntoItsFolderOnce()
        {
            string database = PostgreSql.CreateDatabase(Schema);
            string target = PostgreSql.NewFolder();
            try
            {
                List<string> messages = Script(database, PostgreSql.Password, target);
                string folder = Path.Combine(target, PostgreSql.Host, database);
                Func<string, string, string> read = (type, name) => File.ReadAllText(Path.Combine(folder, type, name + ".sql"));

                // Columns come first, then defaults as separate ALTER statements, then indexes,
                // including the one the primary key creates. Each statement ends with a "GO" line.
                Assert.Equal(
                    "CREATE TABLE IF NOT EXISTS parent (\n\tid integer NOT NULL,\n\tname text NOT NULL\n)\nGO\n" +
                    "ALTER TABLE parent ALTER COLUMN name SET DEFAULT 'none'::text\nGO\n" +
                    "CREATE INDEX parent_name_idx ON public.parent USING btree (name)\nGO\n" +
                    "CREATE UNIQUE INDEX parent_pkey ON public.parent USING btree (id)\nGO\n", read("Tables", "parent_table"));
                // Swapping each GO separator for a semicolon and running the script in a new
                // database proves it is valid SQL. The copy is dropped at once.
                string copy = PostgreSql.CreateDatabase(read("Tables", "parent_table").Replace("\nGO\n", ";\n"));
                PostgreSql.DropDatabase(copy);
                Assert.EndsWith("ALTER TABLE child ADD CONSTRAINT child_parent_id_fkey FOREIGN KEY (parent_id) REFERENCES parent(id)\nGO\n", read("Tables", "child_table"));
                Assert.Equal("CREATE TRIGGER parent_touch BEFORE UPDATE ON public.parent FOR EACH ROW EXECUTE FUNCTION touch()\nGO\n", read("TableTriggers", "parent_trigger_parent_touch"));
                Assert.StartsWith("CREATE VIEW parent_names AS\n", read("Views", "parent_names"));
                Assert.StartsWith("CREATE OR REPLACE PROCEDURE public.add_parent(IN p integer)", read("StoredProcedures", "add_parent"));
                Assert.StartsWith("CREATE OR REPLACE FUNCTION public.parent_count()", read("UserFunctions", "parent_count"));
                // Seven scripts are written in total, and the final message names the database.
                Assert.Equal(7, messages.Count(m => m.StartsWith("Creating script: ")));
                Assert.Equal(string.Format("Scripting complete for database [{0}]", database), messages.Last());

                // A second run on the unchanged database must report no scripts, add no files and
                // leave this view script's write time unchanged.
                DateTime written = File.GetLastWriteTimeUtc(Path.Combine(folder, "Views", "parent_names.sql"));
                List<string> again = Script(database, PostgreSql.Password, target);
                Assert.DoesNotContain(again, m => m.Contains(" script: "));
                Assert.Equal(7, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Length);
                Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(folder, "Views", "parent_names.sql")));
            }
            finally
            {
                PostgreSql.DropDatabase(database);
            }
        }

        [Fact]
        public void FunctionThatFailsToScriptIsReportedAndTheRestGoOn()
        {
            string database = PostgreSql.CreateDatabase("CREATE FUNCTION f1() RETURNS integer LANGUAGE sql AS 'SELECT 1'; " +
                "CREATE FUNCTION f2() RETURNS integer LANGUAGE sql AS 'SELECT 2'; CREATE FUNCTION f3() RETURNS integer LANGUAGE sql AS 'SELECT 3'; CREATE VIEW v AS SELECT 1 AS one;");
            try
            {
                // f2 is dropped once f1 is written, so f2 fails to script.
                List<string> messages = SqlScripting.ScriptObjectsFromDatabase(PostgreSql.Host, database, PostgreSql.User, PostgreSql.Password,
                    new[] { ScriptableDBType.UserFunctions, ScriptableDBType.Views }, PostgreSql.NewFolder(),
                    item => { if (item == "Creating script: f1.sql") PostgreSql.Execute(database, "DROP FUNCTION f2()"); });

                // One failed object is reported as an error, and scripting goes on to f3 and to
                // the view, which is a different type.
                Assert.Contains(messages, m => m.StartsWith("Error in Scripting SQL :"));
                Assert.Contains("Creating script: f3.sql", messages);
                Assert.Contains("Creating script: v.sql", messages);
            }
            finally
            {
                PostgreSql.DropDatabase(database);
            }
        }

        [Fact]
        public void UnknownDatabaseWritesNothingAndIsReported()
        {
            string target = PostgreSql.NewFolder();
            List<string> messages = Script("sourcery_no_such_database", PostgreSql.Password, target);

            // Nothing at all is written, not even the host folder, when the database is missing.
            Assert.Empty(Directory.GetFileSystemEntries(target));
            Assert.Equal("Error in Scripting SQL :Database [sourcery_no_such_database] not found", messages.Last());
        }

        [Fact]
        public void WrongPasswordIsReported()
        {
            string target = PostgreSql.NewFolder();
            List<string> messages = Script("postgres", "wrong", target);

            // The server's own error text is carried into the message.
            Assert.Contains(messages, m => m.StartsWith("Error in Scripting SQL :") && m.Contains("password authentication failed"));
            Assert.Empty(Directory.GetFileSystemEntries(target));
        }
    }
}
