using System;
using System.Data;

using RALVETO.DailyIntegration;

namespace StampVersions
{
    /// <summary>
    /// The library's example: stamps a version into every AssemblyInfo.cs and .vb under a folder
    /// and prints the version lines as they read afterwards.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: StampVersions.exe <folder> <version>");
                return 1;
            }

            DataTable updates = ManageAssemblyVersion.UpdateVersionsAndDisplay(args[0], args[1]);
            foreach (DataRow row in updates.Rows)
                Console.WriteLine(row[0]);
            return 0;
        }
    }
}
