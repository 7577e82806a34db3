using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace PriraTec.SQL_Sourcery
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    ///
    /// The entry point for the activation of the dialog is the MenuItemCallback() method.
    /// You can find out more about the hierarchy of command handling (QueryStatus/Exec) and how to provide
    /// commands in the MenuCommand class documentation.
    /// </summary>
    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
    [PackageRegistration( UseManagedResourcesOnly = true )]
    // Register this package:
    [InstalledProductRegistration( "#110", "#112", "1.0", IconResourceID = 400 )]
    // Register the menu resource
    [ProvideMenuResource( "Menus.ctmenu", 1 )]

    [Guid( GuidList.guidSQL_SourceryPkgString )]
    public sealed class SQL_SourceryPackage : Package
    {
        /// <summary>
        /// Default constructor of the SQL_SourceryPackage class.
        /// </summary>
        public SQL_SourceryPackage()
        {
            Trace.WriteLine( string.Format( System.Globalization.CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString() ) );
        }
        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        protected override void Initialize()
        {
            Trace.WriteLine( string.Format( System.Globalization.CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString() ) );
            // The base initialization runs first so that GetService can return the shell services
            // used below.
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService( typeof( IMenuCommandService ) ) as OleMenuCommandService;
            // The command service can be missing, and in that case no command is registered.
            if ( null != mcs )
            {
                // Create the command for the menu item
                CommandID toolwndCommandID = new CommandID( GuidList.guidSQL_SourceryCmdSet, 256 );
                MenuCommand menuToolWin = new MenuCommand( new EventHandler( MenuItemCallback ), toolwndCommandID );
                mcs.AddCommand( menuToolWin );
            }
        }

        /// <summary>
        /// The method gets called when the command is invoked and shows the dialog.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void MenuItemCallback( object sender, EventArgs e )
        {
            using ( Form1 SQLWin = new Form1() )
            {
                // The dialog is modal, so the IDE is blocked until it closes.
                SQLWin.ShowDialog();
            }
        }
    }
}
