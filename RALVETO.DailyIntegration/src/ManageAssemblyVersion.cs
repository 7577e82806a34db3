/*
 * Finds AssemblyInfo source files under a folder, reads name, version and description from built
 * assemblies in a folder, and rewrites version attributes in AssemblyInfo sources. File discovery
 * and line rewriting go through a Search instance: FindAllReferences returns matching lines as
 * rows with the file name in column 0 and the line text in column 2, and ModifyItem is handed a
 * file, its old line text and the new text. UpdateVersions rewrites first and then searches again,
 * so its report shows the lines as they read after the changes. A missing folder comes back as an
 * ordinary list entry or table row, not as an exception.
 */
#region Namespaces

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Globalization;

#endregion

namespace RALVETO.DailyIntegration
{
    public sealed class ManageAssemblyVersion
    {
        /// <summary>
        /// Returns the .cs and .vb AssemblyInfo files that Search finds from path; a missing folder
        /// gives a one-item list holding an error message, which looks like any other entry to a
        /// caller.
        /// </summary>
        public static List<string> GetFilesToTouch(string path)
        {
            Search manager = new Search();
            if (!Directory.Exists(path))
                return new List<string>() { "Specified path does not exist." };

            manager.TargetDirectory = path;
            manager.TargetFileFilter = "AssemblyInfo.*";
            List<string> result = manager.RetrieveFilesList(path);

            // Filter down to just the vb and cs files. (In the rare event other generic AssemblyInfo files are present)
            result = result.Where(s => s.EndsWith(".cs", StringComparison.CurrentCulture) || s.EndsWith(".vb", StringComparison.CurrentCulture)).ToList();
            // The culture-aware EndsWith above is case-sensitive, so AssemblyInfo.CS or
            // AssemblyInfo.VB is dropped here.
            return result;
        }

        /// <summary>
        /// Builds an "Assemblies" table with one row per loadable .dll or .exe directly in path;
        /// subfolders are not searched, since GetFiles is called with its default top-level option.
        /// </summary>
        public static DataTable GetManifest(string path)
        {
            // Validate path
            List<string> searchPaths = new List<string>();

            DataTable result = new DataTable("Assemblies");
            // Ensures a trailing separator, e.g. "C:\bin" becomes "C:\bin\".
            if (!path.EndsWith(@"\", StringComparison.CurrentCulture))
                path += @"\";

            if (!Directory.Exists(path))
            {
                // A missing folder yields a table with only an Error column and one message row,
                // so callers must check the columns before reading the three data columns.
                result.Columns.Add(new DataColumn("Error"));
                DataRow row = result.NewRow();
                row[0] = "Specified assembly path does not exist.";
                result.Rows.Add(row);
                return result;
            }

            searchPaths.AddRange(Directory.GetFiles(path, "*.dll"));
            searchPaths.AddRange(Directory.GetFiles(path, "*.exe"));


            result.Columns.Add(new DataColumn("Assembly Name"));
            result.Columns.Add(new DataColumn("Assembly Version"));
            result.Columns.Add(new DataColumn("Description"));
            foreach (string assemblyFile in searchPaths)
            {
                // Any load or read failure, such as a native DLL that is not a managed assembly,
                // reaches the empty catch and the file gets no row.
                try
                {
                    Assembly assembly = Assembly.LoadFile(assemblyFile);
                    string name = assembly.GetName().Name;
                    string version = assembly.GetName().Version.ToString();
                    string desc = "";

                    // Get the description from the AssemblyDescriptionAttribute
                    object[] attributes = assembly.GetCustomAttributes(false);
                    foreach (object attr in attributes)
                    {
                        // Matches on the full type name and keeps the first description found;
                        // with no such attribute desc stays empty.
                        if (attr.GetType().ToString() != "System.Reflection.AssemblyDescriptionAttribute")
                            continue;

                        desc = ((AssemblyDescriptionAttribute)attr).Description;
                        break;
                    }

                    DataRow row = result.NewRow();
                    row[0] = name;
                    row[1] = version;
                    row[2] = desc;

                    result.Rows.Add(row);
                }
                catch 
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites each AssemblyVersion, AssemblyFileVersion and AssemblyFileVersionAttribute line
        /// that Search finds under path to the given version, then returns "file -line" entries for
        /// the version lines found afterwards.
        /// </summary>
        public static List<string> UpdateVersions(string path, string version)
        {
            // Figure out what AssemblyInfo files are in the path
            Search manager = new Search();
            List<string> report = new List<string>();

            if (!Directory.Exists(path))
                return new List<string>() { "Specified path does not exist." };

            manager.TargetDirectory = path;
            manager.TargetFileFilter = "AssemblyInfo.*";
            List<string> result = manager.RetrieveFilesList(path);

            // Filter down to just the vb and cs files. (In the rare event other generic AssemblyInfo files are present)
            result = result.Where(s => s.EndsWith(".cs", StringComparison.CurrentCulture) || s.EndsWith(".vb", StringComparison.CurrentCulture)).ToList();        // Now that we know which files to modify, update each of 
            // the AssemblyVersion, AssemblyFileVersion and 
            // AssemblyFileVersionAttribute fields as necessary

            // Look for the value in either VB or C# file syntax
            DataTable results = manager.FindAllReferences("AssemblyVersion(", path);
            foreach (DataRow dr in results.Rows)
            {
                // Lowercased so the extension tests accept upper-case names; ModifyItem still
                // receives the original-case dr[0].
                string filename = dr[0].ToString().ToLower(CultureInfo.InvariantCulture);
                string lineText = dr[2].ToString();

                string newText = "";
                if(filename.ToLower(CultureInfo.InvariantCulture).EndsWith("vb", StringComparison.CurrentCulture))
                {
                    newText = string.Format(CultureInfo.InvariantCulture, "<Assembly: AssemblyVersion(\"{0}\")>", version);
                }
                else if (filename.ToLower(CultureInfo.InvariantCulture).EndsWith("cs", StringComparison.CurrentCulture))
                {
                    newText = string.Format(CultureInfo.InvariantCulture, "[assembly: AssemblyVersion( \"{0}\" )]", version);
                }

                // Hits in other files, including names that end in cs or vb without a dot, are
                // left untouched.
                if(filename.EndsWith(".cs", StringComparison.CurrentCulture) || filename.EndsWith(".vb", StringComparison.CurrentCulture))
                    manager.ModifyItem(dr[0].ToString(), lineText, newText);
            }

            // With "(" right after the name, this search does not match
            // AssemblyFileVersionAttribute( lines, which the next pass handles.
            results = manager.FindAllReferences("AssemblyFileVersion(", path);
            foreach (DataRow dr in results.Rows)
            {
                string filename = dr[0].ToString().ToLower(CultureInfo.InvariantCulture);
                string lineText = dr[2].ToString();

                string newText = "";
                if (filename.ToLower(CultureInfo.InvariantCulture).EndsWith("vb", StringComparison.CurrentCulture))
                {
                    newText = string.Format(CultureInfo.InvariantCulture, "<Assembly: AssemblyFileVersion(\"{0}\")>", version);
                }
                else if (filename.ToLower(CultureInfo.InvariantCulture).EndsWith("cs", StringComparison.CurrentCulture))
                {
                    newText = string.Format(CultureInfo.InvariantCulture, "[assembly: AssemblyFileVersion( \"{0}\" )]", version);
                }

                if (filename.EndsWith(".cs", StringComparison.CurrentCulture) || filename.EndsWith(".vb", StringComparison.CurrentCulture))
                    manager.ModifyItem(dr[0].ToString(), lineText, newText);
            }

            results = manager.FindAllReferences("AssemblyFileVersionAttribute(", path);
            foreach (DataRow dr in results.Rows)
            {
                string filename = dr[0].ToString().ToLower(CultureInfo.InvariantCulture);
                string lineText = dr[2].ToString();

                string newText = "";
                if (filename.ToLower(CultureInfo.InvariantCulture).EndsWith("vb", StringComparison.CurrentCulture))
                {
                    // The attribute form is written back in the shorter AssemblyFileVersion syntax
                    // rather than kept as AssemblyFileVersionAttribute.
                    newText = string.Format(CultureInfo.InvariantCulture, "<Assembly: AssemblyFileVersion(\"{0}\")>", version);
                }
                else if (filename.ToLower(CultureInfo.InvariantCulture).EndsWith("cs", StringComparison.CurrentCulture))
                {
                    newText = string.Format(CultureInfo.InvariantCulture, "[assembly: AssemblyFileVersion( \"{0}\" )]", version);
                }

                if (filename.EndsWith(".cs", StringComparison.CurrentCulture) || filename.EndsWith(".vb", StringComparison.CurrentCulture))
                    manager.ModifyItem(dr[0].ToString(), lineText, newText);
            }

            // Gather a list of what changed and return that.
            results = manager.FindAllReferences("AssemblyVersion(", path);
            // Searching again after all rewrites lists AssemblyVersion lines first, then
            // AssemblyFileVersion lines.
            foreach (DataRow dr in results.Rows)
            {
                string filename = dr[0].ToString().ToLower(CultureInfo.InvariantCulture);
                string lineText = dr[2].ToString();

                if (!filename.EndsWith(".cs", StringComparison.CurrentCulture) && !filename.EndsWith(".vb", StringComparison.CurrentCulture))
                    continue;   // Move on

                // Gives the lowercased path, a space, a dash and the line text, e.g.
                // "c:\src\assemblyinfo.cs -" followed by the matched line.
                string writable = string.Format(CultureInfo.InvariantCulture, "{0} -{1}", filename, lineText);
                report.Add(writable);
            }

            results = manager.FindAllReferences("AssemblyFileVersion(", path);
            foreach (DataRow dr in results.Rows)
            {
                string filename = dr[0].ToString().ToLower(CultureInfo.InvariantCulture);
                string lineText = dr[2].ToString();

                if (!filename.EndsWith(".cs", StringComparison.CurrentCulture) && !filename.EndsWith(".vb", StringComparison.CurrentCulture))
                    continue;   // Move on

                string writable = string.Format(CultureInfo.InvariantCulture, "{0} -{1}", filename, lineText);
                report.Add(writable);
            }

            return report;
        }

        /// <summary>
        /// Passes the UpdateVersions list to ListToTable with the caption "Version Updates"; for a
        /// missing folder that list holds only the error message.
        /// </summary>
        public static DataTable UpdateVersionsAndDisplay(string path, string version)
        {
            return ManageReferences.ListToTable(UpdateVersions(path, version), "Version Updates");
        }
    }
}
