// Stands in for Visual Studio, the host that loads the package and cannot run here. It does
// Visual Studio's part and no more: it creates SQL_SourceryPackage, runs its Initialize as
// SetSite would, and invokes the package's command 256 (Tools > SQL Sourcery...), which opens
// the dialog.

using System;
using System.ComponentModel.Design;
using System.Reflection;

using Microsoft.VisualStudio.Shell;
using PriraTec.SQL_Sourcery;

namespace VsHost
{
    public static class Program
    {
        /// <summary>
        /// guidSQL_SourceryCmdSet, as the command table names it.
        /// </summary>
        private static readonly Guid CommandSet = new Guid("0bcb3d4c-a693-4908-b127-0cc7755148f8");

        [STAThread]
        public static void Main()
        {
            SQL_SourceryPackage package = new SQL_SourceryPackage();
            typeof(Package).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(package, null);

            IMenuCommandService commands = (IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService));
            commands.FindCommand(new CommandID(CommandSet, 256)).Invoke();
        }
    }
}
