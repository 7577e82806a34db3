/*
 * Saves a settings object as XML in a file beside the running assembly and reads it back.
 * LoadConfiguration first writes a default Configuration through SaveConfiguration when the file
 * is absent, then deserializes it, so the first load also creates the file. Configuration holds
 * connection entries, a target directory, TFS settings and per-object-type scripting flags. The
 * TFS password never goes into the XML in clear: only an encrypted companion property is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace PriraTec.SQL_Sourcery
{
    //Several helper methods
    public sealed class ConfigurationFactory
    {
        //Where is the file located?
        private static string ConfigPath
        {
            get
            {
                // The path comes from the executing assembly's own file, e.g. SQL_Sourcery.dll
                // becomes SQL_Sourcery.config, so each install location keeps its own settings.
                string DLLLocation = Assembly.GetExecutingAssembly().Location;
                return Path.ChangeExtension(DLLLocation, ".config");
            }

        }

        //Save the settings
        public static Configuration SaveConfiguration(Configuration config)
        {
            try
            {
                string path = ConfigPath;

                XmlSerializer serializer = new XmlSerializer( config.GetType() );
                // FileMode.Create replaces any existing file, so each save rewrites the whole
                // object; FileShare.Read lets other readers open the file during the write.
                using ( FileStream stream = File.Open( path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read ) )
                {
                    serializer.Serialize( stream, config );
                    stream.Flush();
                    stream.Close();
                }
            }
            catch
            {
                // A failed save reaches the caller, so the settings are not lost unseen.
                throw;
            }
            return config;
        }

        //Load the file
        public static Configuration LoadConfiguration()
        {
            Configuration config;
            try
            {
                string path = ConfigPath;

                config = new Configuration();
                // On first run the defaults are written out so the read below has a file; if that
                // save throws, the catch below returns defaults instead.
                if (!File.Exists(path))
                    SaveConfiguration(config);

                XmlSerializer serializer = new XmlSerializer(config.GetType());
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Deserializing calls the Tfs2010PasswordProtected setter, which decrypts into
                    // Tfs2010Password; data encrypted under another Windows user fails at that
                    // point.
                    config = (Configuration)serializer.Deserialize(stream);
                    stream.Flush();
                    stream.Close();
                }
                return config;
            }
            catch
            {

            }

            // Reached after any failure, such as malformed XML or an undecryptable password: the
            // caller gets an all-default Configuration and sees no error.
            return new Configuration();
        }
    }

    //Provides information as to connections and connection specific settings
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// Initialized here so a new Configuration, including the default one written on first
        /// load, has an empty list rather than null.
        /// </summary>
        public List<RegisteredSqlConnection> SqlConnections = new List<RegisteredSqlConnection>();


        public string TargetSqlDirectory
        {
            get;
            set;
        }
        /// <summary>
        /// Every bool setting, the Script flags below included, defaults to false, so a freshly
        /// created settings file enables neither TFS nor any scripting.
        /// </summary>
        public bool EnableTfs2010SourceControl
        {
            get;
            set;
        }
        public string Tfs2010Repository
        {
            get;
            set;
        }
        public string Tfs2010Username
        {
            get;
            set;
        }
        [XmlIgnore]
        public string Tfs2010Password
        {
            get;
            set;
        }
        /// <summary>
        /// Tfs2010Password as the settings file holds it: encrypted for the current Windows user
        /// (DPAPI), in base64.
        /// </summary>
        public string Tfs2010PasswordProtected
        {
            // Encrypts on every read, so XmlSerializer writes only ciphertext while the ignored
            // Tfs2010Password stays out; a null password stays null in both directions.
            get { return Tfs2010Password == null ? null : Convert.ToBase64String( ProtectedData.Protect( Encoding.UTF8.GetBytes( Tfs2010Password ), null, DataProtectionScope.CurrentUser ) ); }
            set { Tfs2010Password = value == null ? null : Encoding.UTF8.GetString( ProtectedData.Unprotect( Convert.FromBase64String( value ), null, DataProtectionScope.CurrentUser ) ); }
        }


        /// <summary>
        /// Script tables?
        /// </summary>
        public bool ScriptTables
        {
            get;
            set;
        }

        /// <summary>
        /// Script Views?
        /// </summary>
        public bool ScriptViews
        {
            get;
            set;
        }

        /// <summary>
        /// Script stored procedures?
        /// </summary>
        public bool ScriptStoredProcedures
        {
            get;
            set;
        }

        /// <summary>
        /// Script table triggers?
        /// </summary>
        public bool ScriptTriggers
        {
            get;
            set;
        }
        /// <summary>
        /// Script User Defined Functions
        /// </summary>
        public bool ScriptUserFunctions
        {
            get;
            set;
        }
    }
}
