#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

using System.Globalization;

#endregion

namespace RALVETO.DailyIntegration
{
    /// <summary>
    /// Defines common DB Object types for scripting by the
    /// ScriptObjectsFromDatabase method.
    /// </summary>
    public enum ScriptableDBType { Tables, Views, UserFunctions, StoredProcedures, Triggers }

    /// <summary>
    /// This class provides static methods to script out popular types of database
    /// objects from a SQL Server 2005+ database.  The primary method is a one shot
    /// call that takes a database connection and a folder path and scripts everything
    /// out to organized folders and files for easy access.
    /// </summary>
    public sealed class SqlScripting
    {
        /// <summary>
        /// Provides the ability for a calling routine to receive progress details
        /// about the DB scripting currently taking place.
        /// </summary>
        /// <param name="item">A string which details the current scripting operation.</param>
        public delegate void ShowProgress(string item);

        /// <summary>
        /// Attempts initial connection to the target database and makes the calls to
        /// each routine based on the type of object requested.
        /// </summary>
        /// <param name="serverName">The SQL Server name to connect to.</param>
        /// <param name="databaseName">The database to script objecs from.</param>
        /// <param name="loginUser">Login username.  If this is empty, Windows auth is assumed.</param>
        /// <param name="loginPassword">Login password.  If username is empty, this is discarded.</param>
        /// <param name="dboTypes">An array of enumerations specifying which DB object types to script.</param>
        /// <param name="targetPath">The path and/or file name where the scripted database objects
        /// should be placed.  Root folders for each DB name are created and subfolders are 
        /// automatically created for each DB object type.</param>
        /// <returns>List of string messages detailing progress status</returns>
        public static List<string> ScriptObjectsFromDatabase(string serverName, string databaseName, 
            string loginUser, string loginPassword, ScriptableDBType[] dboTypes, string targetPath)
        {
            // Passes a null callback, so progress is only returned in the message list and never
            // pushed to the caller.
            return ScriptObjectsFromDatabase(serverName, databaseName, loginUser, loginPassword, dboTypes, targetPath, null);
        }

        /// <summary>
        /// Attempts initial connection to the target database and makes the calls to
        /// each routine based on the type of object requested.  To provide notification
        /// of progress details back to the caller, a progress callback can be passed in.
        /// </summary>
        /// <param name="serverName">The SQL Server name to connect to.</param>
        /// <param name="databaseName">The database to script objecs from.</param>
        /// <param name="loginUser">Login username.  If this is empty, Windows auth is assumed.</param>
        /// <param name="loginPassword">Login password.  If username is empty, this is discarded.</param>
        /// <param name="dboTypes">An array of enumerations specifying which DB object types to script.</param>
        /// <param name="targetPath">The path and/or file name where the scripted database objects
        /// should be placed.  Root folders for each DB name are created and subfolders are 
        /// automatically created for each DB object type.</param>
        /// <param name="progressCallback">Delegate for the calling routine to receive progress details regarding the current
        /// scripting activity.</param>
        /// <returns>List of string messages detailing progress status</returns>
        public static List<string> ScriptObjectsFromDatabase(string serverName, string databaseName, 
            string loginUser, string loginPassword, ScriptableDBType[] dboTypes, string targetPath, ShowProgress progressCallback)
        {
            // Every status line is appended here and the last one is echoed to the callback, so
            // callers see the same text whether they poll the list or listen.
            List<string> messages = new List<string>();
            string currentMessage = "";

            Server myServer = null;

            try
            {
                // Set initial activity to connection
                messages.Add(string.Format(CultureInfo.InvariantCulture, "Checking database [{0}] ...", databaseName));
                if (progressCallback != null)
                    progressCallback(messages[messages.Count - 1]);

                // Try initial connection
                myServer = new Server(serverName);

                // A Server built from a name alone should not be connected yet; closing it first
                // ensures the login settings below apply to the connection opened afterwards.
                if (myServer.ConnectionContext.IsOpen)
                    myServer.ConnectionContext.Disconnect();

                // SQL authentication is used whenever a user is given, even with an empty password;
                // without a user, the integrated login default stays in place and the password is
                // ignored.
                if (!string.IsNullOrEmpty(loginUser))
                {
                    myServer.ConnectionContext.LoginSecure = false;
                    myServer.ConnectionContext.Login = loginUser;
                    myServer.ConnectionContext.Password = loginPassword;
                }

                myServer.ConnectionContext.Connect();

                // An unknown database name yields null here; nothing is scripted and the error is
                // reported below.
                if (myServer.Databases[databaseName] != null)
                {
                    ScriptingOptions so = new ScriptingOptions();
                    ScriptingOptions extrasOptions = new ScriptingOptions();

                    // The main table script leaves out declarative referential integrity, because
                    // indexes and foreign keys are scripted separately and appended below, so they
                    // are not duplicated.
                    so.DriAll = false;
                    // Each CREATE is wrapped in an existence check so the file can be rerun
                    // against a database that already holds the object.
                    so.IncludeIfNotExists = true;

                    // This second pass adds defaults, extended properties and bindings without
                    // keys or constraints, which the indexes and foreign keys loops already cover.
                    extrasOptions.DriDefaults = true;
                    extrasOptions.DriAllConstraints = false;
                    extrasOptions.DriAllKeys = false;
                    extrasOptions.ExtendedProperties = true;
                    extrasOptions.Bindings = true;
                    // The table itself is created by the main script only.
                    extrasOptions.PrimaryObject = false;

                    Database myDB = myServer.Databases[databaseName];

                    // Script out the tables, indexes, keys and triggers
                    if (dboTypes.Contains(ScriptableDBType.Tables) || dboTypes.Contains(ScriptableDBType.Triggers))
                    {
                        messages.Add("Checking tables, indexes and keys...");
                        if (progressCallback != null)
                            progressCallback(messages[messages.Count - 1]);

                        foreach (Table tb in myDB.Tables)
                        {
                            if (!tb.IsSystemObject)
                            {
                                // Per table, so one table that fails to script is logged and the
                                // loop goes on to the next.
                                try
                                {
                                    // With only Triggers requested, no table file is written; only
                                    // the trigger files below are produced.
                                    if (dboTypes.Contains(ScriptableDBType.Tables))
                                    {
                                        string objectName = string.Format(CultureInfo.InvariantCulture, "{0}_table", tb.Name);

                                        string filename = BuildSqlFilename(targetPath, serverName, databaseName, "Tables", objectName);
                                        string output = "";

                                        StringCollection script = tb.Script(so);
                                        StringCollection extrasScript = tb.Script(extrasOptions);
                                        StringCollection fileContents = new StringCollection();
                                        // The StringCollections are copied into arrays because
                                        // AddRange on StringCollection takes a string array.
                                        string[] fileArray = new string[script.Count];
                                        string[] extrasArray = new string[extrasScript.Count];
                                        script.CopyTo(fileArray, 0);
                                        extrasScript.CopyTo(extrasArray, 0);

                                        fileContents.AddRange(fileArray);
                                        fileContents.AddRange(extrasArray);

                                        if (fileContents != null && fileContents.Count > 0)
                                        {
                                            string stmt = "";
                                            // Each batch is followed by GO on its own line so
                                            // tools that split on GO run each statement
                                            // separately.
                                            foreach (string s in fileContents)
                                            {
                                                stmt += s;
                                                stmt += "\nGO\n";
                                            }
                                            output += stmt;
                                        }

                                        // Indexes follow the table in the same file, so the table
                                        // exists before they are created when the file runs top to
                                        // bottom.
                                        foreach (Index ix in tb.Indexes)
                                        {
                                            StringCollection idxContents = ix.Script();
                                            if (idxContents == null || idxContents.Count <= 0)
                                                continue;

                                            string stmt = "";
                                            foreach (string s in idxContents)
                                            {
                                                stmt += s;
                                                stmt += "\nGO\n";
                                            }
                                            output += stmt;
                                        }

                                        // Foreign keys come last in the table file; they can still
                                        // refer to tables in other files that must be created
                                        // first.
                                        foreach (ForeignKey fk in tb.ForeignKeys)
                                        {
                                            StringCollection fkContents = fk.Script();
                                            if (fkContents == null || fkContents.Count <= 0)
                                                continue;

                                            string stmt = "";
                                            foreach (string s in fkContents)
                                            {
                                                stmt += s;
                                                stmt += "\nGO\n";
                                            }
                                            output += stmt;
                                        }

                                        string errorMsg = "";
                                        // Only the status message is reported; the error text is
                                        // received but not added to the messages.
                                        FileHandler.WriteFile(filename, output, out currentMessage, out errorMsg);

                                        if (currentMessage.Length > 0)
                                        {
                                            messages.Add(currentMessage);
                                            if (progressCallback != null)
                                                progressCallback(messages[messages.Count - 1]);
                                        }
                                    }

                                    // Do triggers
                                    if (dboTypes.Contains(ScriptableDBType.Triggers))
                                    {
                                        // One file per trigger, named after table and trigger, so
                                        // triggers with the same name on different tables do not
                                        // overwrite each other.
                                        foreach (Trigger trig in tb.Triggers)
                                        {
                                            if (trig.IsEncrypted)
                                                continue; // Can't script out when encrypted

                                            StringCollection trigContents = trig.Script();
                                            if (trigContents == null || trigContents.Count <= 0)
                                                continue;

                                            string stmt = "";
                                            foreach (string s in trigContents)
                                            {
                                                stmt += s;
                                                stmt += "\nGO\n";
                                            }

                                            string objectName = string.Format(CultureInfo.InvariantCulture, "{0}_trigger_{1}", tb.Name, trig.Name);

                                            string filename = BuildSqlFilename(targetPath, serverName, databaseName, "TableTriggers", objectName);
                                            string errorMsg = "";
                                            FileHandler.WriteFile(filename, stmt, out currentMessage, out errorMsg);
                                            if (currentMessage.Length > 0)
                                            {
                                                messages.Add(currentMessage);
                                                if (progressCallback != null)
                                                    progressCallback(messages[messages.Count - 1]);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Sometimes, schemabinding can cause scripting to fail.
                                    currentMessage = "Error in Scripting SQL :" + ex.Message;
                                    messages.Add(currentMessage);
                                    if (progressCallback != null)
                                        progressCallback(messages[messages.Count - 1]);
                                }
                            }
                        }
                    }

                    // Stored Procedures
                    if (dboTypes.Contains(ScriptableDBType.StoredProcedures))
                    {
                        messages.Add("Checking stored procedures...");
                        if (progressCallback != null)
                            progressCallback(messages[messages.Count - 1]);

                        // System and encrypted procedures are skipped; encrypted bodies cannot be
                        // scripted.
                        foreach (StoredProcedure sp in myDB.StoredProcedures)
                        {
                            if (!sp.IsSystemObject && !sp.IsEncrypted)
                            {
                                try
                                {
                                    StringCollection sprocContents = sp.Script();
                                    if (sprocContents != null && sprocContents.Count > 0)
                                    {
                                        string stmt = "";
                                        foreach (string s in sprocContents)
                                        {
                                            stmt += s;
                                            stmt += "\nGO\n";
                                        }

                                        string filename = BuildSqlFilename(targetPath, serverName, databaseName, "StoredProcedures", sp.Name);
                                        string errorMsg = "";
                                        FileHandler.WriteFile(filename, stmt, out currentMessage, out errorMsg);

                                        if (currentMessage.Length > 0)
                                        {
                                            messages.Add(currentMessage);
                                            if (progressCallback != null)
                                                progressCallback(messages[messages.Count - 1]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    currentMessage = "Error in Scripting SQL :" + ex.Message;
                                    messages.Add(currentMessage);
                                    if (progressCallback != null)
                                        progressCallback(messages[messages.Count - 1]);
                                }
                            }
                        }
                    }

                    // User Functions
                    if (dboTypes.Contains(ScriptableDBType.UserFunctions))
                    {
                        messages.Add("Checking user functions...");
                        if (progressCallback != null)
                            progressCallback(messages[messages.Count - 1]);
                        foreach (UserDefinedFunction uf in myDB.UserDefinedFunctions)
                        {
                            if (!uf.IsSystemObject && !uf.IsEncrypted)
                            {
                                try
                                {
                                    StringCollection udfContents = uf.Script();
                                    if (udfContents != null && udfContents.Count > 0)
                                    {
                                        string stmt = "";
                                        foreach (string s in udfContents)
                                        {
                                            stmt += s;
                                            stmt += "\nGO\n";
                                        }

                                        string filename = BuildSqlFilename(targetPath, serverName, databaseName, "UserFunctions", uf.Name);
                                        string errorMsg = "";
                                        FileHandler.WriteFile(filename, stmt, out currentMessage, out errorMsg);

                                        if (currentMessage.Length > 0)
                                        {
                                            messages.Add(currentMessage);
                                            if (progressCallback != null)
                                                progressCallback(messages[messages.Count - 1]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    currentMessage = "Error in Scripting SQL :" + ex.Message;
                                    messages.Add(currentMessage);
                                    if (progressCallback != null)
                                        progressCallback(messages[messages.Count - 1]);
                                }
                            }
                        }
                    }

                    // Views
                    if (dboTypes.Contains(ScriptableDBType.Views))
                    {
                        messages.Add("Checking views...");
                        if (progressCallback != null)
                            progressCallback(messages[messages.Count - 1]);

                        // Views are scripted last, after tables and functions.
                        foreach (View vw in myDB.Views)
                        {
                            if (!vw.IsSystemObject && !vw.IsEncrypted)
                            {
                                try
                                {
                                    StringCollection viewContents = vw.Script();
                                    if (viewContents != null && viewContents.Count > 0)
                                    {
                                        string stmt = "";
                                        foreach (string s in viewContents)
                                        {
                                            stmt += s;
                                            stmt += "\nGO\n";
                                        }

                                        string filename = BuildSqlFilename(targetPath, serverName, databaseName, "Views", vw.Name);
                                        string errorMsg = "";
                                        FileHandler.WriteFile(filename, stmt, out currentMessage, out errorMsg);

                                        if (currentMessage.Length > 0)
                                        {
                                            messages.Add(currentMessage);
                                            if (progressCallback != null)
                                                progressCallback(messages[messages.Count - 1]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    currentMessage = "Error in Scripting SQL :" + ex.Message;
                                    messages.Add(currentMessage);
                                    if (progressCallback != null)
                                        progressCallback(messages[messages.Count - 1]);
                                }
                            }
                        }
                    }
                }
                else
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Database [{0}] not found", databaseName));
            }
            catch (Exception ex)
            {
                currentMessage = "Error in Scripting SQL :" + ex.Message;
                messages.Add(currentMessage);
                if (progressCallback != null)
                    progressCallback(messages[messages.Count - 1]);
                // A run that failed does not go on to report completion.
                return messages;
            }
            finally
            {
                // Runs on both the return and the error path, so the connection is closed either
                // way.
                if (myServer != null && myServer.ConnectionContext.IsOpen)
                    myServer.ConnectionContext.Disconnect();
            }

            messages.Add(string.Format(CultureInfo.InvariantCulture, "Scripting complete for database [{0}]", databaseName));
            if (progressCallback != null)
                progressCallback(messages[messages.Count - 1]);
            return messages;
        }

        /// <summary>
        /// Builds a filename for the desired SQL output.
        /// </summary>
        /// <param name="root">The root of the path</param>
        /// <param name="serverName">The server from where the DB originates</param>
        /// <param name="databaseName">The name of the database</param>
        /// <param name="type">The type of object being scripted</param>
        /// <param name="name">The name of the object being scripted</param>
        /// <returns></returns>
        private static string BuildSqlFilename(string root, string serverName, 
            string databaseName, string type, string name)
        {
            // Path layout is root\server\database\type\name.sql, for example C:\out, SRV, Db,
            // Views, v1 gives C:\out\SRV\Db\Views\v1.sql.
            string value = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}\\{3}\\{4}.sql",
                root, serverName, databaseName, type, name);

            // Collapses the doubled separator made when root ends with a backslash, so "C:\out\"
            // still gives "C:\out\SRV\...". The first character is left out of it, so a network
            // root keeps its leading UNC "\\".
            value = value.Substring(0, 1) + value.Substring(1).Replace("\\\\", "\\");
            return value;
        }
    }
}
