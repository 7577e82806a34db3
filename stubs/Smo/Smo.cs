// Stand-in for SQL Server Management Objects (Microsoft.SqlServer.Management.Smo): a database's
// tables, indexes, foreign keys, triggers, views, procedures and functions, read from PostgreSQL's
// catalog and scripted by PostgreSQL's own definition functions, since no SQL Server can be had
// here. Only the members that SqlScripting calls are present.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(string name)
        {
            ConnectionContext = new ServerConnection(name);
            Databases = new DatabaseCollection(ConnectionContext);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public DatabaseCollection Databases { get; private set; }
    }

    public class DatabaseCollection
    {
        private readonly ServerConnection server;

        internal DatabaseCollection(ServerConnection server)
        {
            this.server = server;
        }

        /// <summary>
        /// The named PostgreSQL database, or null when the server has none of that name.
        /// </summary>
        public Database this[string name]
        {
            get
            {
                if (server.Query("postgres", "SELECT 1 FROM pg_database WHERE datname = $1", name).Count == 0)
                    return null;
                return new Database(server, name);
            }
        }
    }

    /// <summary>
    /// A PostgreSQL database; its objects are those outside pg_catalog and information_schema.
    /// </summary>
    public class Database
    {
        private const string Relations = "SELECT c.oid, c.relname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
            "WHERE c.relkind::text = $1 AND n.nspname NOT IN ('pg_catalog', 'information_schema') ORDER BY 2";
        private const string Routines = "SELECT p.oid, p.proname FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace " +
            "WHERE p.prokind::text = $1 AND n.nspname NOT IN ('pg_catalog', 'information_schema') ORDER BY 2";

        private readonly ServerConnection server;
        private readonly string name;

        internal Database(ServerConnection server, string name)
        {
            this.server = server;
            this.name = name;
        }

        public List<Table> Tables
        {
            get { return Objects(Relations, (oid, n) => new Table(this, oid, n), "r"); }
        }

        public List<View> Views
        {
            get { return Objects(Relations, (oid, n) => new View(this, oid, n), "v"); }
        }

        public List<StoredProcedure> StoredProcedures
        {
            get { return Objects(Routines, (oid, n) => new StoredProcedure(this, oid, n), "p"); }
        }

        public List<UserDefinedFunction> UserDefinedFunctions
        {
            get { return Objects(Routines, (oid, n) => new UserDefinedFunction(this, oid, n), "f"); }
        }

        internal List<object[]> Query(string sql, params object[] values)
        {
            return server.Query(name, sql, values);
        }

        /// <summary>
        /// One object for each (oid, name) row of a catalog query.
        /// </summary>
        internal List<T> Objects<T>(string sql, Func<uint, string, T> create, object value)
        {
            return Query(sql, value).Select(row => create((uint)row[0], (string)row[1])).ToList();
        }
    }

    /// <summary>
    /// A named object whose script is the definition that PostgreSQL gives for its oid.
    /// </summary>
    public abstract class ScriptedObject
    {
        private readonly string definition;

        internal ScriptedObject(Database database, uint oid, string name, string definition)
        {
            Database = database;
            Oid = oid;
            Name = name;
            this.definition = definition;
        }

        internal Database Database { get; private set; }

        internal uint Oid { get; private set; }

        public string Name { get; private set; }

        public bool IsSystemObject
        {
            // Always false in this stub; real SMO reports whether the object is a system object.
            // Here system schemas are left out by the catalog queries instead.
            get { return false; }
        }

        public bool IsEncrypted
        {
            // Always false in this stub; real SMO reports whether a view, procedure or function
            // was created WITH ENCRYPTION.
            get { return false; }
        }

        public StringCollection Script()
        {
            return Script(definition, Oid);
        }

        internal StringCollection Script(string sql, params object[] values)
        {
            StringCollection script = new StringCollection();
            foreach (object[] row in Database.Query(sql, values))
                script.Add((string)row[0]);
            return script;
        }
    }

    public class Table : ScriptedObject
    {
        private const string CreateTable = "SELECT 'CREATE TABLE ' || CASE WHEN $2 THEN 'IF NOT EXISTS ' ELSE '' END || $1::regclass || ' (' || chr(10) || " +
            "coalesce(string_agg(chr(9) || quote_ident(a.attname) || ' ' || format_type(a.atttypid, a.atttypmod) || " +
            "CASE WHEN a.attnotnull THEN ' NOT NULL' ELSE '' END, ',' || chr(10) ORDER BY a.attnum), '') || chr(10) || ')' " +
            "FROM pg_attribute a WHERE a.attrelid = $1 AND a.attnum > 0 AND NOT a.attisdropped";
        private const string SetDefaults = "SELECT 'ALTER TABLE ' || $1::regclass || ' ALTER COLUMN ' || quote_ident(a.attname) || ' SET DEFAULT ' || " +
            "pg_get_expr(d.adbin, d.adrelid) FROM pg_attribute a JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum " +
            "WHERE a.attrelid = $1 AND $2 AND NOT a.attisdropped ORDER BY a.attnum";

        internal Table(Database database, uint oid, string name)
            : base(database, oid, name, null)
        {
        }

        public List<Index> Indexes
        {
            get { return Database.Objects("SELECT indexrelid, indexrelid::regclass::text FROM pg_index WHERE indrelid = $1 ORDER BY 2", (oid, n) => new Index(Database, oid, n), Oid); }
        }

        public List<ForeignKey> ForeignKeys
        {
            get { return Database.Objects("SELECT oid, conname FROM pg_constraint WHERE conrelid = $1 AND contype = 'f' ORDER BY 2", (oid, n) => new ForeignKey(Database, oid, n), Oid); }
        }

        public List<Trigger> Triggers
        {
            get { return Database.Objects("SELECT oid, tgname FROM pg_trigger WHERE tgrelid = $1 AND NOT tgisinternal ORDER BY 2", (oid, n) => new Trigger(Database, oid, n), Oid); }
        }

        /// <summary>
        /// CREATE TABLE from the columns, their types and NOT NULL, with IF NOT EXISTS as the options
        /// ask. Without PrimaryObject, only the defaults that DriDefaults asks for, as ALTER TABLE.
        /// The other options change nothing on PostgreSQL.
        /// </summary>
        public StringCollection Script(ScriptingOptions options)
        {
            if (!options.PrimaryObject)
                return Script(SetDefaults, Oid, options.DriDefaults);
            return Script(CreateTable, Oid, options.IncludeIfNotExists);
        }
    }

    public class Index : ScriptedObject
    {
        internal Index(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT pg_get_indexdef($1)")
        {
        }
    }

    public class ForeignKey : ScriptedObject
    {
        internal ForeignKey(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT 'ALTER TABLE ' || conrelid::regclass || ' ADD CONSTRAINT ' || quote_ident(conname) || ' ' || pg_get_constraintdef(oid) FROM pg_constraint WHERE oid = $1")
        {
        }
    }

    public class Trigger : ScriptedObject
    {
        internal Trigger(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT pg_get_triggerdef($1)")
        {
        }
    }

    public class View : ScriptedObject
    {
        internal View(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT 'CREATE VIEW ' || $1::regclass || ' AS' || chr(10) || pg_get_viewdef($1)")
        {
        }
    }

    public class StoredProcedure : ScriptedObject
    {
        internal StoredProcedure(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT pg_get_functiondef($1)")
        {
        }
    }

    public class UserDefinedFunction : ScriptedObject
    {
        internal UserDefinedFunction(Database database, uint oid, string name)
            : base(database, oid, name, "SELECT pg_get_functiondef($1)")
        {
        }
    }

    /// <summary>
    /// The options that SqlScripting sets; only PrimaryObject, IncludeIfNotExists and DriDefaults
    /// change a PostgreSQL table script.
    /// </summary>
    public class ScriptingOptions
    {
        public bool PrimaryObject { get; set; } = true;
        /// <summary>
        /// DriAll, DriAllConstraints, DriAllKeys, ExtendedProperties and Bindings are stored but
        /// never read in this stub, whereas real SMO uses them to decide what a script includes.
        /// </summary>
        public bool DriAll { get; set; }
        public bool IncludeIfNotExists { get; set; }
        public bool DriDefaults { get; set; }
        public bool DriAllConstraints { get; set; }
        public bool DriAllKeys { get; set; }
        public bool ExtendedProperties { get; set; }
        public bool Bindings { get; set; }
    }
}
