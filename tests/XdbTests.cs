/*
 * xUnit tests that start the built xdb as a separate dotnet process in a fresh temporary folder,
 * with parameters and files written there, and then check its exit code, standard output, standard
 * error, log file and, where the run reaches the database, the rows in the table. The tests that
 * load data share the table items and truncate it first. config() itself runs xdb -encrypt twice,
 * so any test that uses it needs a working build as well as the test database.
 */
using System;
using System.Diagnostics;
using System.IO;

using Npgsql;
using Xunit;

namespace VELLERO.CommunicationGrid.xdb.Tests {
    /// <summary>
    /// Runs the built xdb as a process on files the tests write. The database is the one that
    /// XDB_TEST_CONNECT names (tests/run.sh creates it with the table items).
    /// </summary>
    public class XdbTests : IDisposable {

        /// <summary>
        /// Read once for the class; only the tests that call config() or query() use it.
        /// </summary>
        static readonly string sConnect = Environment.GetEnvironmentVariable("XDB_TEST_CONNECT");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it with every file written there.
        /// </summary>
        readonly string sDir = Directory.CreateTempSubdirectory("xdb").FullName;

        public void Dispose() {
            Directory.Delete(sDir, true);
        }

        /// <summary>
        /// Runs xdb in the test's folder: exit code, standard output, standard error
        /// </summary>
        (int iCode, string sOut, string sErr) run(params string[] args) {
            // With the folder as the working directory, relative names such as grid.tsv and
            // xdb.log given to xdb resolve inside it.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") {
                WorkingDirectory = sDir, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "xdb.dll"));
            foreach (string sArg in args) {
                info.ArgumentList.Add(sArg);
            }
            using (Process process = Process.Start(info)) {
                // Standard error is read in the background while standard output is read here, so
                // a child that fills one pipe cannot block while the test waits on the other.
                var errTask = process.StandardError.ReadToEndAsync();
                string sOut = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, sOut, errTask.Result);
            }
        }

        /// <summary>
        /// Returns the bare name, since xdb runs in sDir and resolves it there.
        /// </summary>
        string write(string sName, string sText) {
            File.WriteAllText(Path.Combine(sDir, sName), sText);
            return sName;
        }

        /// <summary>
        /// Configuration of the test database, user and password encrypted by xdb -encrypt
        /// </summary>
        string config(string sTable) {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(sConnect);
            // Trim drops the line end; Encrypt draws a random nonce, so the text differs on every
            // run.
            string sUser = run("-encrypt", builder.Username).sOut.Trim();
            string sPassword = run("-encrypt", builder.Password).sOut.Trim();
            // The connection string keeps only these placeholders; the real user and password go
            // into the encrypted attributes.
            builder.Username = "{user}";
            builder.Password = "{password}";
            // missing.tsv is never written, so a load can only succeed through -input.
            return write("conf.xml", "<configuration><connectionstring connect=\"" + builder + "\" user=\"" + sUser +
                "\" password=\"" + sPassword + "\"/><input name=\"missing.tsv\"/><table name=\"" + sTable + "\"/></configuration>");
        }

        /// <summary>
        /// A statement without a result, such as TRUNCATE, yields an empty string.
        /// </summary>
        static string query(string sSql) {
            using (NpgsqlConnection conn = new NpgsqlConnection(sConnect)) {
                conn.Open();
                return Convert.ToString(new NpgsqlCommand(sSql, conn).ExecuteScalar());
            }
        }

        /// <summary>
        /// Help and exit 0 are expected both with no parameter and when an unknown parameter comes
        /// before an upper-case -HELP, since Command lowercases names and goes on parsing after the
        /// first error.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("-foo", "-HELP")]
        public void Help_prints_every_parameter(params string[] args) {
            var result = run(args);
            Assert.Equal(0, result.iCode);
            foreach (string sPar in new[] { "-config", "-input", "-logfile", "-encrypt", "-verbose", "-help" }) {
                Assert.Contains(sPar, result.sOut);
            }
        }

        [Fact]
        public void Encrypt_prints_a_printable_text_other_than_the_given_one() {
            var result = run("-encrypt", "secret");
            Assert.Equal(0, result.iCode);
            Assert.DoesNotContain("secret", result.sOut);
            // Even empty text gives 28 bytes of nonce and tag, so a non-empty decode shows real
            // Base64.
            Assert.NotEmpty(Convert.FromBase64String(result.sOut.Trim()));
        }

        [Fact]
        public void Load_puts_every_record_into_the_table_from_the_input_parameter() {
            query("TRUNCATE items");
            // Record 1 has a backslash, which Write doubles for COPY so that C:\temp loads
            // unchanged, and an empty note that loads as NULL; Read skips the blank line.
            write("grid.tsv", "id\tname\tnote\n1\tC:\\temp\t\n\n2\tb\tx\n");
            var result = run("-config", config("items"), "-input", "grid.tsv");
            // Exit code and standard error are compared as one tuple, so a failure shows both.
            Assert.Equal((0, ""), (result.iCode, result.sErr));
            // coalesce makes the NULL visible as 'null', and ORDER BY id fixes the order:
            // "1|C:\temp|null;2|b|x".
            Assert.Equal("1|C:\\temp|null;2|b|x", query("SELECT string_agg(concat_ws('|', id, name, coalesce(note, 'null')), ';' ORDER BY id) FROM items"));
        }

        [Fact]
        public void Logfile_and_verbose_report_each_step() {
            query("TRUNCATE items");
            write("grid.tsv", "id\n7\n");
            var result = run("-config", config("items"), "-input", "grid.tsv", "-logfile", "xdb.log", "-verbose");
            Assert.Equal(0, result.iCode);
            string[] sLog = File.ReadAllLines(Path.Combine(sDir, "xdb.log"));
            // start, four parameters, table and input, read, write, end
            Assert.Equal(9, sLog.Length);
            Assert.All(sLog, sLine => Assert.Contains(" NOTICE ", sLine));
            // Index 5 is the line after the start line and the four parameters.
            Assert.Contains("'items' from 'grid.tsv'", sLog[5]);
            Assert.Contains("Copyright", result.sOut);
            Assert.Contains("'items' from 'grid.tsv'", result.sOut);
        }

        /// <summary>
        /// -verbose alone parses without error but lacks -config; -config alone has no value after
        /// it; grid.tsv has no leading dash.
        /// </summary>
        [Theory]
        [InlineData("-foo", "'-foo'")]
        [InlineData("-config", "'-config' needs a value")]
        [InlineData("grid.tsv", "'grid.tsv' is no parameter")]
        [InlineData("-verbose", "'-config' is missing")]
        public void Parameter_error_exits_1_naming_the_word(string sArg, string sMessage) {
            var result = run(sArg);
            Assert.Equal(1, result.iCode);
            Assert.Contains(sMessage, result.sErr);
        }

        /// <summary>
        /// Each body lacks one item or holds a bad one; conf.xml serves as an input file that
        /// exists. The attribute name shows in lower case in the message, while the tag keeps its
        /// case.
        /// </summary>
        [Theory]
        [InlineData("<input name='conf.xml'/><table name='t'/>", "connection string is missing")]
        [InlineData("<connectionstring connect='x'/><table name='t'/>", "no input file")]
        [InlineData("<connectionstring connect='x'/><input name='no.tsv'/><table name='t'/>", "'no.tsv' does not exist")]
        [InlineData("<connectionstring connect='x'/><input name='conf.xml'/>", "table name is missing")]
        [InlineData("<connectionstring connect='x'/><Group/>", "tag <Group>")]
        [InlineData("<table Nme='t'/>", "'nme' in tag <table>")]
        [InlineData("<connectionstring connect='x' password='abc' user='abc'/>", "password cannot be decrypted")]
        [InlineData("<connectionstring connect='x' user='AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA'/>", "user cannot be decrypted")]
        public void Configuration_error_exits_1_with_its_message(string sBody, string sMessage) {
            write("conf.xml", "<configuration>" + sBody + "</configuration>");
            var result = run("-config", "conf.xml");
            Assert.Equal(1, result.iCode);
            Assert.Contains(sMessage, result.sErr);
        }

        [Theory]
        [InlineData("id\tname\n\n", 3, "holds no record")]
        [InlineData("id\tname\n1\tx\n2\n", 2, "line 3: 1 fields, but line 1 names 2")]
        public void Grid_error_sets_its_exit_code(string sGrid, int iCode, string sMessage) {
            write("grid.tsv", sGrid);
            write("conf.xml", "<configuration><connectionstring connect='x'/><input name='grid.tsv'/><table name='t'/></configuration>");
            var result = run("-config", "conf.xml", "-verbose");
            Assert.Equal(iCode, result.iCode);
            Assert.Contains(sMessage, result.sErr);
        }

        [Fact]
        public void Database_failure_exits_4_and_logs_the_message() {
            write("grid.tsv", "id\n1\n");
            // The table does not exist, so the COPY fails in PostgreSQL.
            var result = run("-config", config("no_such_table"), "-input", "grid.tsv", "-logfile", "xdb.log", "-verbose");
            Assert.Equal(4, result.iCode);
            Assert.Contains("no_such_table", result.sErr);
            // 42P01 is PostgreSQL's SQLSTATE for an undefined table.
            Assert.Contains(" ERROR 42P01", File.ReadAllText(Path.Combine(sDir, "xdb.log")));
        }
    }
}
