/*
 * Tests the package's dialog, its saved settings and its connection checks against a live
 * PostgreSQL server and a login server started in-process. The scripting and settings tests write
 * real data through ConfigurationFactory and PostgreSql, then read the results back from disk, the
 * dialog's message list or the loaded configuration. Each database-backed test drops its database
 * in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using PriraTec.SQL_Sourcery;
using Xunit;

namespace SQLSourcery.Tests
{
    /// <summary>
    /// The package, its dialog and its settings. One class, so that the tests that save the
    /// settings file beside the package's assembly run one after another.
    /// </summary>
    public class PackageTests
    {
        /// <summary>
        /// Lazy, so the login server starts only when a connection-check test first reads
        /// StandIn.Value, and at most once per test run.
        /// </summary>
        private static readonly Lazy<string> StandIn = new Lazy<string>(StartSqlServerStandIn);

        /// <summary>
        /// Starts the SQL Server login stand-in on a free loopback port; gives its Data Source.
        /// </summary>
        private static string StartSqlServerStandIn()
        {
            // Binding to port 0 makes the system choose a free port. The listener is stopped at
            // once so that SqlServerStandIn can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(() => SqlServerStandIn.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            // Polls for up to about five seconds (50 tries, 100 ms apart) until the port accepts a
            // connection. Once the tries run out, it falls through and returns the Data Source
            // anyway.
            for (int attempt = 0; attempt < 50; attempt++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Uses the "host,port" Data Source form, for example "localhost,54321".
            return PostgreSql.Host + "," + port;
        }

        /// <summary>
        /// The settings file sits beside the assembly that defines Configuration, with its
        /// extension swapped; for example, "Package.dll" becomes "Package.config".
        /// </summary>
        private static readonly string SettingsPath = Path.ChangeExtension(typeof(Configuration).Assembly.Location, ".config");

        /// <summary>
        /// Builds every login in these tests the same way: false for the fourth argument and
        /// PostgreSql.User as the user, so only the database, server and password vary.
        /// </summary>
        private static string SqlLogin(string database, string server, string password)
        {
            return ProvisionDatabase.BuildConnectionString(database, server, false, PostgreSql.User, password);
        }

        [Fact]
        public void MenuCommandOpensTheDialog()
        {
            // A WinForms timer ticks on the thread that runs the message loop, so
            // VsHost.Program.Main must be pumping messages for the check to run. Once a Form1 is
            // found, the timer stops and the form closes, which lets Main return and the assertion
            // run.
            Form1 shown = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    shown = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                    if (shown != null)
                    {
                        timer.Stop();
                        shown.Close();
                    }
                };
                timer.Start();
                VsHost.Program.Main();
            }
            Assert.NotNull(shown);
        }

        [Fact]
        public void ScriptButtonScriptsTheCheckedTypesOfActiveConnections()
        {
            string database = PostgreSql.CreateDatabase("CREATE TABLE t (id integer); CREATE VIEW v AS SELECT id FROM t; CREATE FUNCTION f() RETURNS integer LANGUAGE sql AS 'SELECT 1';");
            string target = PostgreSql.NewFolder();
            try
            {
                // Only tables and views are checked, so the function f in the database must not
                // produce a script.
                Configuration config = new Configuration { TargetSqlDirectory = target, ScriptTables = true, ScriptViews = true };
                config.SqlConnections.Add(new RegisteredSqlConnection { SqlConnectionString = SqlLogin(database, PostgreSql.Host, PostgreSql.Password), IsActive = true });
                // The inactive connection, to the postgres database, must yield no files; the
                // exact file list below checks this.
                config.SqlConnections.Add(new RegisteredSqlConnection { SqlConnectionString = SqlLogin("postgres", PostgreSql.Host, PostgreSql.Password), IsActive = false });
                // Form1 receives no configuration in its constructor, so the settings file saved
                // here is how this test supplies its options, and the save must come first.
                ConfigurationFactory.SaveConfiguration(config);

                using (Form1 form = new Form1())
                {
                    form.Show();
                    ((Button)form.Controls.Find("buttonScript", true)[0]).PerformClick();
                    ListBox messages = (ListBox)form.Controls.Find("listBoxMessages", true)[0];

                    Assert.Contains("Creating script: t_table.sql", messages.Items.Cast<string>());
                    Assert.Contains("Creating script: v.sql", messages.Items.Cast<string>());
                    form.Close();
                }
                string[] files = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
                // Output goes to target/host/database/TypeFolder/name.sql. Tables get a "_table"
                // suffix; views use the bare name. Sorting gives a fixed order for comparison.
                Assert.Equal(new[] { Path.Combine(target, PostgreSql.Host, database, "Tables", "t_table.sql"), Path.Combine(target, PostgreSql.Host, database, "Views", "v.sql") },
                    files.OrderBy(f => f));
            }
            finally
            {
                PostgreSql.DropDatabase(database);
            }
        }

        [Fact]
        public void SavedConfigurationLoadsWithItsConnectionsAndOptions()
        {
            // Every option left unset should load back as false; the assertions below rely on
            // this.
            Configuration config = new Configuration { TargetSqlDirectory = "/tmp/scripts", ScriptTriggers = true, ScriptUserFunctions = true, Tfs2010Password = "tfs-secret" };
            config.SqlConnections.Add(new RegisteredSqlConnection { SqlConnectionString = SqlLogin("Sales", "db1", "x"), IsActive = true });
            ConfigurationFactory.SaveConfiguration(config);
            // The password must not appear as plain text in the file, yet it loads back equal
            // below, so it is stored in some other form.
            Assert.DoesNotContain("tfs-secret", File.ReadAllText(SettingsPath));

            Configuration loaded = ConfigurationFactory.LoadConfiguration();
            RegisteredSqlConnection connection = Assert.Single(loaded.SqlConnections);
            Assert.Equal(SqlLogin("Sales", "db1", "x"), connection.SqlConnectionString);
            Assert.True(connection.IsActive);
            Assert.Equal("/tmp/scripts", loaded.TargetSqlDirectory);
            Assert.True(loaded.ScriptTriggers && loaded.ScriptUserFunctions);
            Assert.False(loaded.ScriptTables || loaded.ScriptViews || loaded.ScriptStoredProcedures);
            Assert.Equal("tfs-secret", loaded.Tfs2010Password);
        }

        [Fact]
        public void SavingToALockedSettingsFileFails()
        {
            // FileShare.None holds an exclusive lock, so the save's own open fails. OpenOrCreate
            // lets the test work even before any settings file exists.
            using (File.Open(SettingsPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                Assert.Throws<IOException>(() => ConfigurationFactory.SaveConfiguration(new Configuration()));
        }

        [Fact]
        public void RegisteredConnectionReadsItsPartsOrDefaults()
        {
            // A named instance with a backslash must come back whole as the server name.
            RegisteredSqlConnection login = new RegisteredSqlConnection { SqlConnectionString = SqlLogin("Sales", "db1\\SQLEXPRESS", "p@ss") };
            Assert.Equal("db1\\SQLEXPRESS", login.ServerName);
            Assert.Equal("Sales", login.DatabaseName);
            Assert.Equal(PostgreSql.User, login.LoginUser);
            Assert.Equal("p@ss", login.LoginPassword);
            // A password containing '=' is read back whole, not cut at the sign.
            Assert.Equal("p=ss", new RegisteredSqlConnection { SqlConnectionString = SqlLogin("Sales", "db1", "p=ss") }.LoginPassword);

            // With no server, database or login keys, the server defaults to "(local)" and the
            // other parts default to empty strings.
            RegisteredSqlConnection bare = new RegisteredSqlConnection { SqlConnectionString = "Trusted_Connection=Yes" };
            Assert.Equal("(local)", bare.ServerName);
            Assert.Equal("", bare.DatabaseName);
            Assert.Equal("", bare.LoginUser);
            Assert.Equal("", bare.LoginPassword);
        }

        [Fact]
        public void ConnectionIsValidOnlyForAGoodLoginToAnExistingDatabase()
        {
            // Three cases: a correct login passes, a wrong password fails, and a missing database
            // fails even with a correct password.
            Assert.True(ProvisionDatabase.IsConnectionStringValid(SqlLogin("postgres", StandIn.Value, PostgreSql.Password)));
            Assert.False(ProvisionDatabase.IsConnectionStringValid(SqlLogin("postgres", StandIn.Value, "wrong")));
            Assert.False(ProvisionDatabase.IsConnectionStringValid(SqlLogin("sourcery_no_such_database", StandIn.Value, PostgreSql.Password)));
            // Blank database: refused before any connection, so even an unreachable server gives false at once.
            Assert.False(ProvisionDatabase.IsConnectionStringValid(SqlLogin("", "localhost,1", PostgreSql.Password)));
        }
    }
}
