/*
 * Tests the RALVETO.DailyIntegration helpers against real files. Each test works under a folder
 * from PostgreSql.NewFolder and builds its input files with Write. The tests cover FileHandler
 * reading and writing scripts, ManageReferences searching for text and files,
 * ManageAssemblyVersion finding, reading and stamping assembly versions, and the list and table
 * operations in Sets.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using Npgsql;
using RALVETO.DailyIntegration;
using Xunit;

namespace SQLSourcery.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Creates any missing parent folders first, so nested relative paths such as "Sub/A.cs"
        /// can be written straight away. Returns the full path.
        /// </summary>
        private static string Write(string root, string relativePath, string content)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void WriteFileCreatesUpdatesAndSkipsWhitespaceOnlyChanges()
        {
            string path = Path.Combine(PostgreSql.NewFolder(), "Views", "v1.sql");
            string status, error;

            Assert.True(FileHandler.WriteFile(path, "SELECT 1\nGO\n", out status, out error));
            Assert.Equal("Creating script: v1.sql", status);
            // This content differs only in whitespace (a double space, CRLF, a tab, no final
            // newline), so the status is empty and the first text stays on disk.
            Assert.True(FileHandler.WriteFile(path, "SELECT  1\r\n\tGO", out status, out error));
            Assert.Equal("", status);
            Assert.Equal("SELECT 1\nGO\n", File.ReadAllText(path));
            // A real change in content rewrites the file and reports it as an update.
            Assert.True(FileHandler.WriteFile(path, "SELECT 2", out status, out error));
            Assert.Equal("Updating script: v1.sql", status);
            Assert.Equal("SELECT 2", File.ReadAllText(path));
        }

        [Fact]
        public void ReadFileOfMissingFileGivesError()
        {
            string error;
            // A missing file gives an empty string rather than an exception, and the reason comes
            // back in error.
            Assert.Equal("", FileHandler.ReadFile(Path.Combine(PostgreSql.NewFolder(), "missing.sql"), out error));
            Assert.StartsWith("Error reading file: ", error);
        }

        [Fact]
        public void FindReferencesGivesFileOneBasedLineAndTrimmedText()
        {
            string root = PostgreSql.NewFolder();
            Write(root, "Sub/A.cs", "class A\r\n{\r\n    int target = 1;  \r\n}\r\n");
            Write(root, "B.txt", "target");

            DataRow row = Assert.Single(ManageReferences.FindReferences("target", root, "*.cs").Rows.Cast<DataRow>());
            Assert.EndsWith("Sub/A.cs", (string)row[0]);
            Assert.Equal(3, row[1]);
            Assert.Equal("int target = 1;", row[2]);
        }

        [Fact]
        public void FindReferencesGoesOnPastAnUnreadableFile()
        {
            string root = PostgreSql.NewFolder();
            Write(root, "A.cs", "target");
            Write(root, "B.cs", "target");
            string[] files = Directory.GetFiles(root, "*.cs");

            // The file listed first is locked, as by another program.
            using (File.Open(files[0], FileMode.Open, FileAccess.Read, FileShare.None))
            {
                DataRow row = Assert.Single(ManageReferences.FindReferences("target", root, "*.cs").Rows.Cast<DataRow>());
                // The single row comes from the other file, which shows that the search continues
                // after the failed read.
                Assert.Equal(Path.GetFileName(files[1]), Path.GetFileName((string)row[0]));
            }
        }

        [Fact]
        public void FindFilesListsMatchesAndFindFileSetReportsMissingRoot()
        {
            string root = PostgreSql.NewFolder();
            Write(root, "a.cs", "");
            Write(root, "Sub/b.cs", "");
            Write(root, "c.txt", "");

            // FindFiles searches subfolders, so b.cs is included and c.txt is not. The names are
            // sorted before comparing because the listing order is not assumed.
            List<string> files = Sets.ListFromTableColumn(ManageReferences.FindFiles(root, "*.cs"), false);
            Assert.Equal(new[] { "a.cs", "b.cs" }, files.Select(Path.GetFileName).OrderBy(n => n));

            string missing = Path.Combine(root, "missing"), error;
            // A missing root gives an empty set, and the error quotes the path in brackets.
            Assert.Empty(ManageReferences.FindFileSet(missing, "*.cs", out error));
            Assert.Equal("Root directory does not exist: [" + missing + "]", error);
        }

        [Fact]
        public void GetFilesToTouchKeepsOnlyCsAndVb()
        {
            string root = PostgreSql.NewFolder();
            Write(root, "Proj/Properties/AssemblyInfo.cs", "");
            Write(root, "VbProj/My Project/AssemblyInfo.vb", "");
            Write(root, "Docs/AssemblyInfo.txt", "");

            // Only AssemblyInfo files ending in .cs or .vb are kept; the .txt file is ignored.
            Assert.Equal(new[] { "AssemblyInfo.cs", "AssemblyInfo.vb" }, ManageAssemblyVersion.GetFilesToTouch(root).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void GetManifestReadsAssembliesAndReportsMissingPath()
        {
            string root = PostgreSql.NewFolder();
            File.Copy(typeof(NpgsqlConnection).Assembly.Location, Path.Combine(root, "Npgsql.dll"));

            DataRow row = Assert.Single(ManageAssemblyVersion.GetManifest(root).Rows.Cast<DataRow>());
            Assert.Equal("Npgsql", row["Assembly Name"]);
            Assert.Equal("8.0.9.0", row["Assembly Version"]);
            Assert.StartsWith("Npgsql is the open source", (string)row["Description"]);

            // A missing path gives a table with a single Error column instead of throwing.
            DataTable missing = ManageAssemblyVersion.GetManifest(Path.Combine(root, "missing"));
            Assert.Equal("Error", missing.Columns[0].ColumnName);
            Assert.Equal("Specified assembly path does not exist.", missing.Rows[0][0]);
        }

        [Fact]
        public void UpdateVersionsStampsMixedCaseCsAndVbFiles()
        {
            string root = PostgreSql.NewFolder();
            string cs = Write(root, "Proj/Properties/AssemblyInfo.cs",
                "using System.Reflection;\n[assembly: AssemblyVersion(\"1.0.0.0\")]\n[assembly: AssemblyFileVersion(\"1.0.0.0\")]\n");
            string vb = Write(root, "VbProj/My Project/AssemblyInfo.vb",
                "Imports System.Reflection\n<Assembly: AssemblyVersion(\"1.0.0.0\")>\n<Assembly: AssemblyFileVersionAttribute(\"1.0.0.0\")>\n");

            List<string> report = ManageAssemblyVersion.UpdateVersions(root, "2.3.4.5");

            // C# lines are rewritten with CRLF and with spaces inside the parentheses.
            Assert.StartsWith("using System.Reflection;\r\n[assembly: AssemblyVersion( \"2.3.4.5\" )]\r\n[assembly: AssemblyFileVersion( \"2.3.4.5\" )]\r\n", File.ReadAllText(cs));
            // VB lines keep no spaces, and AssemblyFileVersionAttribute comes out as
            // AssemblyFileVersion.
            Assert.StartsWith("Imports System.Reflection\r\n<Assembly: AssemblyVersion(\"2.3.4.5\")>\r\n<Assembly: AssemblyFileVersion(\"2.3.4.5\")>\r\n", File.ReadAllText(vb));
            // Only the two source files remain, so stamping leaves no extra files behind.
            Assert.Equal(2, Directory.GetFiles(root, "*", SearchOption.AllDirectories).Length);
            // Four report lines, two stamped attributes per file, with the file paths lower-cased.
            Assert.Equal(4, report.Count);
            Assert.Contains(report, r => r.EndsWith("proj/properties/assemblyinfo.cs -[assembly: AssemblyFileVersion( \"2.3.4.5\" )]"));
            Assert.Contains(report, r => r.EndsWith("vbproj/my project/assemblyinfo.vb -<Assembly: AssemblyVersion(\"2.3.4.5\")>"));
        }

        [Fact]
        public void SetOperationsKeepFirstSeenOrderWithoutDuplicates()
        {
            List<string> a = new List<string> { "x", "y", "x", "z" };
            List<string> b = new List<string> { "z", "w", "y", "w" };

            // Worked: a has x,y,x,z and b has z,w,y,w. The intersection keeps a's order without
            // repeats (y,z); the union adds w after a's distinct items; the difference leaves only
            // x.
            Assert.Equal(new[] { "y", "z" }, Sets.Intersection(a, b));
            Assert.Equal(new[] { "x", "y", "z", "w" }, Sets.Union(a, b));
            Assert.Equal(new[] { "x" }, Sets.Difference(a, b));
        }

        [Fact]
        public void TableColumnListsTrimAndDropDuplicatesUnlessAllowed()
        {
            // Each of " a" and "a " trims to "a". The table gets the name Table1 and one column
            // named List.
            DataTable table = Sets.TableFromList(" ", new List<string> { " a", "a ", "b" });

            Assert.Equal("Table1", table.TableName);
            Assert.Equal(new[] { "a", "b" }, Sets.ListFromTableColumn(table, false));
            Assert.Equal(new[] { "a", "a", "b" }, Sets.ListFromTableColumn(table, "List", true));
            // A column that does not exist gives an empty list rather than an error.
            Assert.Empty(Sets.ListFromTableColumn(table, "Missing", false));
        }
    }
}
