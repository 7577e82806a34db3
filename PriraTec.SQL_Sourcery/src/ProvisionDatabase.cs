/*
 * Provides SQL Server connection helpers. GetAvailableSQLInstances asks SqlDataSourceEnumerator
 * for visible instances and adds "(local)" aliases for this machine. GetDefaultSQLInstance and
 * GetMasterConnectionString narrow that list to local instances and pick one by a fixed priority;
 * the second wraps its pick in a Windows-authenticated master connection string.
 * GetAvailableDatabases uses that string to list user databases, and IsConnectionStringValid tests
 * a string by opening it. GuidList holds the identifiers used by the Visual Studio package.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.Sql;
using System.Net.NetworkInformation;

using System.Collections.Specialized;

namespace PriraTec.SQL_Sourcery
{
    /// <summary>
    /// This class is tasked with getting SQL information from the database
    /// </summary>
    public static class ProvisionDatabase
    {
        /// <summary>
        /// Connect to a SQL instance
        /// </summary>
        public static string BuildConnectionString
        (
            string databaseName, 
            string instanceName, 
            bool bWindowsAuthentication, 
            string username, 
            string password
        )
        {
            // Values are inserted as given. Windows authentication ignores username and password;
            // with SQL authentication, Persist Security Info=true keeps the password in the opened
            // connection's ConnectionString. An empty databaseName yields "Initial Catalog=;",
            // which IsConnectionStringValid rejects.
            string connection = "";
            if ( !bWindowsAuthentication )
                connection = string.Format( "Data Source={0};Initial Catalog={1};User ID={2};Password={3}; Persist Security Info=true", instanceName, databaseName, username, password );
            else
                connection = string.Format( "Data Source={0};Initial Catalog={1};Trusted_Connection=Yes", instanceName, databaseName );

            return connection;
        }
        /// <summary>
        /// Get the list of databases
        /// </summary>
        public static string[] GetAvailableDatabases()
        {
            try
            {
                // System databases left out of the result; the match is exact and case-sensitive.
                string[] dbToRemove = new string[] { "master", "tempdb", "model", "msdb" };

                string dbList = "";
                StringCollection filteredList = new StringCollection();
                filteredList.AddRange( dbToRemove );


                DataTable dt = new DataTable();
                // GetMasterConnectionString runs instance discovery, so a network enumeration
                // happens before every database listing.
                SqlConnection con = new SqlConnection( GetMasterConnectionString() );
                SqlDataAdapter da = new SqlDataAdapter( "select name from sys.databases", con );
                try
                {
                    // Fill opens and closes the connection itself and returns the row count that
                    // bounds the loop.
                    int i = da.Fill( dt );

                    for ( int j = 0; j < i; j++ )
                    {
                        string name = dt.Rows[j][0].ToString();

                        if ( !filteredList.Contains( name ) )
                        {
                            // Names are joined with '|' and split on return; when only system
                            // databases exist, the result is a single empty string rather than an
                            // empty array.
                            if ( dbList == "" )
                                dbList += name;
                            else
                                dbList += ( "|" +name );
                        }
                    }
                }
                catch
                {
                    // A failed query, e.g. an unreachable instance or missing permission, gives an
                    // empty array, as does any failure caught by the outer try.
                    return new string[] { };
                }

                return ( dbList.Split( "|".ToCharArray() ) );
            }
            catch
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Get the list of sql instances
        /// </summary>
        public static string[] GetAvailableSQLInstances()
        {
            // GetDataSources queries the network for instances, so this call can be slow.
            SqlDataSourceEnumerator instanceList = SqlDataSourceEnumerator.Instance;
            DataTable table = instanceList.GetDataSources();

            string result = "";
            string localResult = "";
            for ( int i = 0; i < table.Rows.Count; i++ )
            {
                DataRow row = table.Rows[i];
                // Column 0 holds the server name and column 1 the instance name, which is empty
                // for a default instance.
                string sqlServerName = row[0].ToString();
                string instanceName = row[1].ToString();

                string fullname = "";

                if ( instanceName.Trim().Length > 0 )
                    fullname = ( sqlServerName + "\\" + instanceName );
                else
                    fullname = sqlServerName;

                //For the local items, we want to create the (local) alias
                if ( sqlServerName.ToUpper() == Environment.MachineName.ToUpper() )
                {
                    // Instances on this machine go into localResult with the machine name replaced
                    // by "(local)", and also into result below under their real name, so they
                    // appear twice.
                    if ( localResult.Length == 0 )
                        localResult += fullname.Replace( sqlServerName, "(local)" );
                    else
                        localResult += ( "|" + fullname.Replace( sqlServerName, "(local)" ) );
                }

                if ( result.Trim().Length == 0 )
                    result += fullname;
                else
                    result += ( "|" + fullname );
            }

            //Prepend all the local names to the final result
            if ( localResult.Length > 0 && result.Length > 0 )
                result = localResult + "|" + result;

            // Collapses doubled separators left by empty names; with no rows at all the split
            // returns one empty string.
            result = result.Replace( "||", "|" );

            // Example: on machine DEV, rows (DEV, SQLEXPRESS) and (DB01, empty) give {
            // "(local)\SQLEXPRESS", "DEV\SQLEXPRESS", "DB01" }.
            return result.Split("|".ToCharArray());
        }


        /// <summary>
        /// Returns the best SQL instance to connect to on the running machine when connections are not available
        /// </summary>
        public static string GetDefaultSQLInstance()
        {
            // StartsWith compares case-sensitively against the upper-cased machine name, so by
            // this test only names reported in upper case count as local.
            string keyInstance = Environment.MachineName.ToUpper();
            string[] availablesql = ProvisionDatabase.GetAvailableSQLInstances();
            string instance = "";

            //Easy case: Filter down all sql instances to those that start with the current machinename
            StringCollection instances = new StringCollection();
            for (int i = 0; i < availablesql.Length; i++)
            {
                instance = availablesql[i];
                if (instance.StartsWith(keyInstance) || instance.StartsWith(".") || instance.StartsWith("(local)"))
                {
                    instances.Add(instance);
                }
            }


            //Harder case: Now pick the VERY best instance of 

            //.\
            //.
            //(local)
            //machinename
            //.\SQLEXPRESS
            //(local)\SQLEXPRESS
            //machinename\SQLEXPRESS

            string instanceToUse = ".\\";
            string lowermachine = Environment.MachineName.ToLower();
            string upperMachine = Environment.MachineName;

            // A single candidate is returned in its original case. Otherwise the candidates are
            // lower-cased and checked in the order listed above, and ".\" is kept when none match,
            // including when no candidate exists. Example: { "(local)\SQLEXPRESS",
            // "DEV\SQLEXPRESS" } on DEV has no bare entry, so "(local)\SQLEXPRESS" is chosen.
            if (instances.Count == 1)
                instanceToUse = instances[0];
            else
            {
                //Lowercase the instance list
                for (int index = 0; index < instances.Count; index++)
                    instances[index] = instances[index].ToLower();

                if (instances.Contains(".\\"))
                    instanceToUse = ".\\";
                else if (instances.Contains("."))
                    instanceToUse = ".";
                else if (instances.Contains("(local)"))
                    instanceToUse = "(local)";
                else if (instances.Contains(lowermachine))
                    instanceToUse = lowermachine;
                else if (instances.Contains(".\\sqlexpress"))
                    instanceToUse = ".\\SQLEXPRESS";
                else if (instances.Contains("(local)\\sqlexpress"))
                    instanceToUse = "(local)\\SQLEXPRESS";
                else if (instances.Contains(lowermachine + "\\sqlexpress"))
                    instanceToUse = upperMachine + "\\SQLEXPRESS";   
            }

            return instanceToUse;
        }
        public static string GetMasterConnectionString()
        {
            // Runs the same selection as GetDefaultSQLInstance, so a change to the priority has to
            // be made in both methods.
            string keyInstance = Environment.MachineName.ToUpper();
            string[] availablesql = ProvisionDatabase.GetAvailableSQLInstances();
            string instance = "";

            //Easy case: Filter down all sql instances to those that start with the current machinename
            StringCollection instances = new StringCollection();
            for (int i = 0; i < availablesql.Length; i++)
            {
                instance = availablesql[i];
                if (instance.StartsWith(keyInstance) || instance.StartsWith(".") || instance.StartsWith("(local)"))
                {
                    instances.Add(instance);
                }
            }


            //Harder case: Now pick the VERY best instance of 

            //.\
            //.
            //(local)
            //machinename
            //.\SQLEXPRESS
            //(local)\SQLEXPRESS
            //machinename\SQLEXPRESS

            string instanceToUse = ".\\";
            string lowermachine = Environment.MachineName.ToLower();
            string upperMachine = Environment.MachineName;

            if (instances.Count == 1)
                instanceToUse = instances[0];
            else
            {
                //Lowercase the instance list
                for (int index = 0; index < instances.Count; index++)
                    instances[index] = instances[index].ToLower();

                if (instances.Contains(".\\"))
                    instanceToUse = ".\\";
                else if (instances.Contains("."))
                    instanceToUse = ".";
                else if (instances.Contains("(local)"))
                    instanceToUse = "(local)";
                else if (instances.Contains(lowermachine))
                    instanceToUse = lowermachine;
                else if (instances.Contains(".\\sqlexpress"))
                    instanceToUse = ".\\SQLEXPRESS";
                else if (instances.Contains("(local)\\sqlexpress"))
                    instanceToUse = "(local)\\SQLEXPRESS";
                else if (instances.Contains(lowermachine + "\\sqlexpress"))
                    instanceToUse = upperMachine + "\\SQLEXPRESS";
            }

            // Always targets master with Windows authentication, e.g. "Data Source=.\;Initial
            // Catalog=master;Trusted_Connection=Yes" when no listed instance matches.
            return "Data Source=" + instanceToUse + ";Initial Catalog=master;Trusted_Connection=Yes";
        }


        public static bool IsConnectionStringValid(string connection)
        {
            // Rejects without connecting the empty-catalog string that BuildConnectionString
            // produces for an empty database name; a null argument throws here, outside the try.
            if(connection.Contains("Initial Catalog=;"))
                return false;

            SqlConnection con = null;
            bool retVal = false;
            try
            {
                con = new SqlConnection(connection);
                // Any failure to parse or open, including timeouts and login errors, makes the
                // result false, and the exception is discarded.
                con.Open();
                retVal = true;
            }
            catch
            {
                
            }
            finally
            {
                // Closes the connection if it reached Connecting or Open, so the test does not
                // leave it open.
                if( con != null )
                {
                    if( ( con.State ) == ConnectionState.Connecting || ( con.State ) == ConnectionState.Open )
                        con.Close();
                }
            }

            return retVal;
        }

        public static string TestProjectConnectionString(string connection)
        {
            // Returns the input unchanged when it opens and null otherwise, so callers can use the
            // result directly or check it for null.
            if (IsConnectionStringValid(connection))
            {
                return connection;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Identifiers for the Visual Studio package. The strings are const so SQL_SourceryPackage can
    /// use one in its Guid attribute, and the command-set Guid pairs with the command id 256
    /// registered there.
    /// </summary>
    static class GuidList
    {
        public const string guidSQL_SourceryPkgString = "94bf5598-e037-4a0d-aa06-c864e7d9193d";
        public const string guidSQL_SourceryCmdSetString = "0bcb3d4c-a693-4908-b127-0cc7755148f8";

        public static readonly Guid guidSQL_SourceryCmdSet = new Guid(guidSQL_SourceryCmdSetString);
    };
}
