/*
 * Reads and writes whole text files, reporting failures through string error outputs instead of
 * exceptions. The four-argument WriteFile first reads any existing file and compares it with the
 * new content through AreFilesEquivalent, ignoring spaces, tabs and line breaks, so an existing
 * file is rewritten only when something else differs. The three-argument WriteFile does the actual
 * write. No state is shared between calls.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace RALVETO.DailyIntegration
{
    public sealed class FileHandler
    {
        /// <summary>
        /// Returns the whole file text, or an empty string with a message in error when opening or
        /// reading throws; callers test error.Length rather than the returned text.
        /// </summary>
        public static string ReadFile(string fileName, out string error)
        {
            var content = "";
            error = "";
            try
            {
                // The using block closes the file even when reading it fails.
                using (var reader = new StreamReader(fileName))
                {
                    content = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                error = "Error reading file: " + ex.Message;
            }
            return content;
        }

        /// <summary>
        /// Recreates the file from scratch: makes any missing parent directory, clears a read-only
        /// flag so the delete can go through, deletes the old file, then writes content. Returns
        /// true only when the write and close finish; every other path ends at the final return
        /// false with error set.
        /// </summary>
        public static bool WriteFile(string filePath, string content, out string error)
        {
            error = "";
            try
            {
                var dir = Path.GetDirectoryName(filePath);
                if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(filePath))
                {
                    if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                FileStream fs = new FileStream(filePath, FileMode.Create);
                StreamWriter writer = new StreamWriter(fs);
                try
                {
                    writer.Write(content);
                    writer.Flush();
                    writer.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    error = "Error writing file: " + ex.Message;
                }
                finally
                {
                    // Closes the file when writing failed too; after Close above it does nothing.
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Appends to any error set by the inner catch, as when closing the file fails after a
                // failed write.
                error += "Error writing file: " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Writes only when needed and reports a one-line status naming the file. When the existing
        /// file matches the content apart from whitespace, nothing is written and it returns true
        /// with an empty status. When the file cannot be read, status repeats the read error. For
        /// example, existing "a b\r\n" and new "ab" leave the file as it is.
        /// </summary>
        public static bool WriteFile(string filePath, string content, out string status, out string error)
        {
            // errors and warnings stay empty here, so each status is just the message and the file
            // name.
            string errors = error = "";
            string warnings = "";
            string fileName = Path.GetFileName(filePath);
            if (File.Exists(filePath))
            {
                string fileContents = ReadFile(filePath, out error);
                if (error.Length > 0)
                {
                    status = error;
                    return false;
                }
                if (AreFilesEquivalent(content, false, fileContents, false, false))
                {
                    status = "";
                    return true;
                }

                bool success = WriteFile(filePath, content, out error);
                if (!success)
                    status = string.Format(CultureInfo.InvariantCulture, "{0}ERROR updating script: {1}{2}", errors, fileName, warnings);
                else
                    status = string.Format(CultureInfo.InvariantCulture, "{0}Updating script: {1}{2}", errors, fileName, warnings);
                return success;
            }
            else
            {
                bool success = WriteFile(filePath, content, out error);
                if (!success)
                    status = string.Format(CultureInfo.InvariantCulture, "{0}ERROR writing script: {1}{2}", errors, fileName, warnings);
                else
                    status = string.Format(CultureInfo.InvariantCulture, "{0}Creating script: {1}{2}", errors, fileName, warnings);
                return success;
            }
        }

        /// <summary>
        /// Compares two texts, each given directly or as a path to read. A path to a missing file
        /// counts as empty text, so two missing paths compare equal, while a read failure makes the
        /// result false. Without includeWhitespace, spaces, tabs, CR and LF are removed before an
        /// ordinal, case-sensitive comparison.
        /// </summary>
        public static bool AreFilesEquivalent(string a, bool aIsPath, string b, bool bIsPath, bool includeWhitespace)
        {
            string aContent = "";
            string bContent = "";
            string readError = "";
            if (aIsPath)
            {
                if (File.Exists(a))
                {
                    aContent = ReadFile(a, out readError);
                    if (readError.Length > 0)
                        return false;
                }
                else
                    aContent = "";
            }
            else
                aContent = a;

            bContent = "";
            if (bIsPath)
            {
                if (File.Exists(b))
                {
                    bContent = ReadFile(b, out readError);
                    if (readError.Length > 0)
                        return false;
                }
                else
                    bContent = "";
            }
            else
                bContent = b;

            if (!includeWhitespace)
            {
                aContent = aContent.Replace(" ", "").Replace("\n", "").Replace("\r", "").Replace("\t", "");
                bContent = bContent.Replace(" ", "").Replace("\n", "").Replace("\r", "").Replace("\t", "");
            }
            return String.CompareOrdinal(aContent, bContent) == 0;
        }
    }
}
