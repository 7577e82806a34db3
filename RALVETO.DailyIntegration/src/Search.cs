/*
 * Lists files matching a pattern under a directory tree, finds the lines that contain a string,
 * and rewrites a file with one text replaced. Setters store the directory, pattern and search
 * string in fields that FindAllReferences and RetrieveFilesList then read, so the pattern must be
 * set before either is called. Files are read whole and split on LF into lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace RALVETO.DailyIntegration
{
    public class Search
    {
        private List<String> _filesList = new List<string>();
        private string filePatternFilter = "";
        private string findwhat = "";
        /// <summary>
        /// Stays null until FindAllItems runs with a non-blank search string.
        /// </summary>
        private DataTable findResults;
        private string targetRootDirectory = "";
        public List<String> FilesList
        {
            get { return _filesList; }
            set { _filesList = value; }
        }

        public string TargetDirectory
        {
            get { return targetRootDirectory; }
            set { targetRootDirectory = value; }
        }

        public string TargetFileFilter
        {
            set { filePatternFilter = value; }
        }

        public string TargetString
        {
            set { findwhat = value; }
        }


        /// <summary>
        /// The target and directory arguments replace any values set through the properties.
        /// </summary>
        public DataTable FindAllReferences(string target, string sourceDir)
        {
            findwhat = target;
            targetRootDirectory = sourceDir;

            FindAllItems();

            return findResults;
        }


        /// <summary>
        /// Reuses one list: it clears and refills the same instance and returns it, so a list
        /// returned earlier changes on the next call. Subdirectories are searched too.
        /// </summary>
        public List<String> RetrieveFilesList(string sourceDir)
        {
            FilesList.Clear();
            string[] sFiles = Directory.GetFiles(sourceDir, filePatternFilter, SearchOption.AllDirectories);
            FilesList.AddRange(sFiles);
            return FilesList;
        }

        /// <summary>
        /// Removes every trailing CR and LF, one character per pass, so "abc\r\n\n" becomes "abc";
        /// an empty line comes back unchanged.
        /// </summary>
        private static string StripEol(String line)
        {
            var stripped = true;
            while (stripped && line.Length > 0)
            {
                if (line.EndsWith("\r", StringComparison.CurrentCulture) ||
                    line.EndsWith("\n", StringComparison.CurrentCulture))
                {
                    line = line.Substring(0, line.Count()-1);
                }
                else
                {
                    stripped = false;
                    return line;
                }
            }
            return line;
        }

        /// <summary>
        /// Replaces every occurrence of oldPattern on each line, then joins the lines with CRLF and
        /// writes the whole file back. A read failure leaves the file untouched.
        /// </summary>
        public void ModifyItem(string fileName, string oldPattern, string newPattern)
        {
            string readError = "";
            string[] lines = ParseFile(fileName, out readError);
            if (readError.Length > 0)
                return;

            string content = "";
            for (int item = 0; item < lines.Length; item++)
            {
                if (lines[item].Contains(oldPattern))
                    lines[item] = lines[item].Replace(oldPattern, newPattern);

                // Lines from ParseFile keep the CR of a CRLF ending; stripping it before adding
                // "\r\n" keeps endings from doubling.
                lines[item] = StripEol(lines[item]);
                content = content + lines[item] + "\r\n";
            }
            FileHandler.WriteFile(fileName, content, out readError);

        }

        public static DataTable CreateDataTable(string tableName, IEnumerable<string> items)
        {
            var output = new DataTable(tableName);
            output.Columns.Add(new DataColumn("Item", typeof(string)));
            DataRow row;
            foreach (string item in items)
            {
                row = output.NewRow();
                row[0] = item;
                output.Rows.Add(row);
            }

            return output;
        }


        /// <summary>
        /// Columns 0, 1 and 2 here hold the file name, the 1-based line number and the trimmed line
        /// text that FindAllItems fills in.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            return new DataTable
                       {Columns = {new DataColumn("File Name", typeof(string)), new DataColumn("Line", typeof(int)), new DataColumn("Target", typeof(string))}};
        }

        private void FindAllItems()
        {
            if (findwhat.Trim().Length == 0)
                return;
            findResults = CreateDataTable();
            if (!TargetDirectory.EndsWith("\\", StringComparison.CurrentCulture))
                TargetDirectory += "\\";
            RetrieveFilesList(TargetDirectory);

            foreach (string fileName in FilesList)
            {
                string error = "";
                string[] lines = ParseFile(fileName, out error);
                if (error.Length > 0)
                {
                    // An unreadable file is skipped, and the scan goes on to the later files.
                    continue;
                }
                for (int item = 0; item < lines.Count(); item++)
                {
                    // Matching is case-sensitive, and a line is added only once however many times
                    // the string occurs in it.
                    if (lines[item].IndexOf(findwhat, StringComparison.CurrentCulture) <= -1)
                        continue;
                    DataRow dr = findResults.NewRow();
                    dr[0] = fileName;
                    dr[1] = item + 1;
                    // Trim also removes the CR left behind by splitting on LF only.
                    dr[2] = lines[item].Trim();
                    findResults.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// A missing file yields an empty array with no error, so callers treat it as a file with
        /// no lines; only an exception while reading sets error.
        /// </summary>
        private static string[] ParseFile(string fileName, out string error)
        {
            error = "";
            if (File.Exists(fileName))
            {
                try
                {
                    using (var r = new StreamReader(fileName))
                    {
                        var contents = r.ReadToEnd();
                        r.Close();
                        string[] lines = contents.Split("\n".ToCharArray());
                        return lines;
                    }
                }
                catch (Exception ex)
                {
                    error = "Error parsing file: " + ex.Message;
                }
            }
            return new string[0];
        }
    }
}
