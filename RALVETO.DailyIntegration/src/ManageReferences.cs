/*
 * Static wrappers that set up a new Search for each call, either to list files under a root
 * directory or to find lines containing a string, and return the results as a DataTable or Set.
 */
using System.Collections.Generic;
using System.Data;
using RALVETO.DailyIntegration;
using System.Globalization;
using System.IO;

namespace RALVETO.DailyIntegration
{
    public sealed class ManageReferences
    {
        /// <summary>
        /// Builds a one-column table whose column takes the table's name, with one row per item in
        /// list order and duplicates kept.
        /// </summary>
        public static DataTable ListToTable(List<string> items, string tableName)
        {
            DataTable output = new DataTable(tableName);
            output.Columns.Add(new DataColumn(tableName, typeof(string)));
            DataRow row;
            foreach (string item in items)
            {
                row = output.NewRow();
                row[0] = item;
                output.Rows.Add(row);
            }
            return output;
        }

        public static DataTable FindFiles(string root, string filePattern)
        {
            Search search = new Search();
            // A missing root gives an empty table rather than an error.
            if (!Directory.Exists(root))
            {
                return ListToTable(new List<string>(), "MatchingFiles");
            }

            search.TargetDirectory = root;
            search.TargetFileFilter = filePattern;
            List<string> items = search.RetrieveFilesList(root);

            return ListToTable(items, "Matching Files");
        }

        public static Set FindFileSet(string root, string filePattern, out string error)
        {
            error = "";
            Search search = new Search();
            Set output = new Set();
            // Here a missing root is reported through error, and an empty set is returned.
            if (!Directory.Exists(root))
            {
                error = string.Format(CultureInfo.InvariantCulture, "Root directory does not exist: [{0}]", root);
                return output;
            }

            search.TargetDirectory = root;
            search.TargetFileFilter = filePattern;
            List<string> items = search.RetrieveFilesList(root);
            output.AddRange(items);

            return output;
        }


        /// <summary>
        /// The root is not checked first. If target is blank or only whitespace, the returned table
        /// is null, because the fresh Search never builds one.
        /// </summary>
        public static DataTable FindReferences(string target, string root, string filePattern)
        {
            Search search = new Search();
            search.TargetDirectory = root;
            search.TargetFileFilter = filePattern;
            search.TargetString = target;
            DataTable findResults = search.FindAllReferences(target, root);
            return findResults;
        }

    }
}
