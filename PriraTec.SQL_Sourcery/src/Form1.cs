/*
 * Holds one Configuration for the dialog's whole life. Form1_Load fills it and the controls, the
 * handlers edit it, and Script and closing save it. The checked list holds the very
 * RegisteredSqlConnection objects that are in config.SqlConnections, so adding, removing or
 * checking an item changes the configuration at once, and ReadForm only has to copy the folder and
 * the object-type boxes. Script saves first, then runs SqlScripting for each active connection in
 * turn, and the lines it reports appear in the message list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using RALVETO.DailyIntegration;

namespace PriraTec.SQL_Sourcery
{
    /// <summary>
    /// The package's dialog: the registered connections, the object types to script and the
    /// target folder, kept in the Configuration; Script hands each active connection to
    /// SqlScripting.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Stays null until Form1_Load runs; every handler below assumes Load has already set it.
        /// </summary>
        private Configuration config;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load( object sender, EventArgs e )
        {
            config = ConfigurationFactory.LoadConfiguration();
            // Each item is shown checked exactly when its IsActive is true, so the list starts out
            // matching the saved state.
            foreach ( RegisteredSqlConnection connection in config.SqlConnections )
                checkedListBoxConnections.Items.Add( connection, connection.IsActive );

            textBoxTargetDirectory.Text = config.TargetSqlDirectory;
            checkBoxTables.Checked = config.ScriptTables;
            checkBoxViews.Checked = config.ScriptViews;
            checkBoxStoredProcedures.Checked = config.ScriptStoredProcedures;
            checkBoxTriggers.Checked = config.ScriptTriggers;
            checkBoxUserFunctions.Checked = config.ScriptUserFunctions;
        }

        /// <summary>
        /// Takes the form's values into the configuration.
        /// </summary>
        private void ReadForm()
        {
            // Connections are not copied here, since the list handlers already keep
            // config.SqlConnections up to date.
            config.TargetSqlDirectory = textBoxTargetDirectory.Text;
            config.ScriptTables = checkBoxTables.Checked;
            config.ScriptViews = checkBoxViews.Checked;
            config.ScriptStoredProcedures = checkBoxStoredProcedures.Checked;
            config.ScriptTriggers = checkBoxTriggers.Checked;
            config.ScriptUserFunctions = checkBoxUserFunctions.Checked;
        }

        private void buttonFindServers_Click( object sender, EventArgs e )
        {
            comboBoxServer.Items.Clear();
            comboBoxServer.Items.AddRange( ProvisionDatabase.GetAvailableSQLInstances() );
            // The default instance is written into the box's text even when it is not among the
            // listed items.
            comboBoxServer.Text = ProvisionDatabase.GetDefaultSQLInstance();
        }

        private void comboBoxDatabase_DropDown( object sender, EventArgs e )
        {
            comboBoxDatabase.Items.Clear();
            // The list is rebuilt every time the drop-down opens. The call takes no server
            // argument, so what it shows does not depend on comboBoxServer as this code reads it.
            comboBoxDatabase.Items.AddRange( ProvisionDatabase.GetAvailableDatabases() );
        }

        private void buttonAdd_Click( object sender, EventArgs e )
        {
            string connectionString = ProvisionDatabase.TestProjectConnectionString( ProvisionDatabase.BuildConnectionString(
                comboBoxDatabase.Text, comboBoxServer.Text, checkBoxWindowsAuthentication.Checked, textBoxUser.Text, textBoxPassword.Text ) );
            // A null result means the test connection failed; nothing is added and the fields stay
            // as typed.
            if ( connectionString == null )
            {
                MessageBox.Show( this, "The connection could not be opened.", Text );
                return;
            }

            // A new connection starts active, and it is added checked so that the list matches
            // IsActive.
            RegisteredSqlConnection connection = new RegisteredSqlConnection { SqlConnectionString = connectionString, IsActive = true };
            config.SqlConnections.Add( connection );
            checkedListBoxConnections.Items.Add( connection, true );
        }

        private void buttonRemove_Click( object sender, EventArgs e )
        {
            RegisteredSqlConnection connection = (RegisteredSqlConnection)checkedListBoxConnections.SelectedItem;
            config.SqlConnections.Remove( connection );
            // The same object is removed from the configuration and from the list, so the two stay
            // in step.
            checkedListBoxConnections.Items.Remove( connection );
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so the new state is read from e.NewValue
        /// and not from the list.
        /// </summary>
        private void checkedListBoxConnections_ItemCheck( object sender, ItemCheckEventArgs e )
        {
            ( (RegisteredSqlConnection)checkedListBoxConnections.Items[e.Index] ).IsActive = e.NewValue == CheckState.Checked;
        }

        private void buttonScript_Click( object sender, EventArgs e )
        {
            // The form is read and saved before the run, so the run and the saved file use the
            // same values.
            ReadForm();
            SaveConfiguration();

            // The types are collected in a fixed order: tables, views, procedures, triggers,
            // functions. If no box is checked, an empty array is still passed on.
            List<ScriptableDBType> types = new List<ScriptableDBType>();
            if ( config.ScriptTables )
                types.Add( ScriptableDBType.Tables );
            if ( config.ScriptViews )
                types.Add( ScriptableDBType.Views );
            if ( config.ScriptStoredProcedures )
                types.Add( ScriptableDBType.StoredProcedures );
            if ( config.ScriptTriggers )
                types.Add( ScriptableDBType.Triggers );
            if ( config.ScriptUserFunctions )
                types.Add( ScriptableDBType.UserFunctions );

            foreach ( RegisteredSqlConnection connection in config.SqlConnections )
            {
                // Connections are scripted one after another on the UI thread, and each progress
                // line comes back through ShowProgress.
                if ( connection.IsActive )
                    SqlScripting.ScriptObjectsFromDatabase( connection.ServerName, connection.DatabaseName, connection.LoginUser,
                        connection.LoginPassword, types.ToArray(), config.TargetSqlDirectory, ShowProgress );
            }
        }

        private void ShowProgress( string item )
        {
            listBoxMessages.Items.Add( item );
            // Forces an immediate repaint, because the scripting loop runs on the UI thread and
            // would otherwise hold back every paint until it ends.
            listBoxMessages.Update();
        }

        private void Form1_FormClosing( object sender, FormClosingEventArgs e )
        {
            ReadForm();
            // A failed save only shows a message; the form still closes.
            SaveConfiguration();
        }

        /// <summary>
        /// Saves the configuration; a save that fails is shown to the user.
        /// </summary>
        private void SaveConfiguration()
        {
            // The exception is caught so that a failed save cannot stop a Script run or block the
            // form from closing.
            try
            {
                ConfigurationFactory.SaveConfiguration( config );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( this, "The settings could not be saved: " + ex.Message, Text );
            }
        }
    }
}
