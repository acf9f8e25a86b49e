/*
 * Tests PhdReportBase's settings handling without a database server. Each test builds a
 * PhdReportBase from the sample XML, from an edited copy of it, from nothing, or from values
 * passed to fillFromRegistry, then runs connect and reads the parts back. The only call that runs
 * SQL, DeleteReportData, is reached with an empty ReportId, where it returns before opening a
 * connection. The last test checks the export folder and the missing-file result of
 * PhdReportViewer.
 */
using System.IO;
using Microsoft.Data.SqlClient;
using PRIVARA.ReportUtility;
using Xunit;

namespace ReportUtility.Tests
{
    public class PhdReportBaseTests
    {
        // The sample settings of the default start, as App.startUpReport sets them.
        const string defaultXml =
            "<PhdReports>" +
              "<Start>" +
              "<DatabaseServer>dbserver.example\\install</DatabaseServer>" +
              "<DatabaseName>Phdreports</DatabaseName>" +
              "<DatabaseUser> </DatabaseUser>" +
              "<DatabasePassword> </DatabasePassword>" +
              "<ReportId>48</ReportId>" +
              "<ReportNamesId>18</ReportNamesId>" +
              "<CaseId>0</CaseId>" +
              "<Destination>Preview</Destination>" +
              "<Theme>PRIVARA.Default</Theme>" +
              "<Guid>1</Guid>" +
              "</Start>" +
            "</PhdReports>";

        /// <summary>
        /// setupRptConn reads the settings when it is called, so calling connect again after
        /// changing CmdElements rebuilds ConnectionString. Parsing the result back lets the tests
        /// check single parts rather than the whole string.
        /// </summary>
        static SqlConnectionStringBuilder connect(PhdReportBase reportBase)
        {
            reportBase.setupRptConn();
            reportBase.findDestination();
            return new SqlConnectionStringBuilder(reportBase.ConnectionString);
        }

        [Fact]
        public void DefaultStartReadsSampleSettingsWithIntegratedSecurity()
        {
            PhdReportBase reportBase = new PhdReportBase(defaultXml);
            // The constructor trims the DatabaseUser text " " to "", which setupRptConn treats as
            // blank and so turns on Integrated Security.
            SqlConnectionStringBuilder conn = connect(reportBase);

            Assert.Equal("48", reportBase.ReportId);
            Assert.Equal("1", reportBase.GuidStr);
            Assert.Equal("Preview", reportBase.ReportDestination);
            Assert.Equal(@"dbserver.example\install", conn.DataSource);
            Assert.Equal("Phdreports", conn.InitialCatalog);
            Assert.True(conn.IntegratedSecurity);
            Assert.Equal(SqlConnectionEncryptOption.Optional, conn.Encrypt);
        }

        [Fact]
        public void SettingsWithUserMakeSqlLogin()
        {
            // Each Replace must match the sample text exactly, single space included; otherwise
            // the XML stays unchanged and the user stays blank.
            PhdReportBase reportBase = new PhdReportBase(defaultXml
                .Replace("<DatabaseUser> </DatabaseUser>", "<DatabaseUser>reporter</DatabaseUser>")
                .Replace("<DatabasePassword> </DatabasePassword>", "<DatabasePassword>secret</DatabasePassword>"));
            SqlConnectionStringBuilder conn = connect(reportBase);

            Assert.False(conn.IntegratedSecurity);
            Assert.Equal("reporter", conn.UserID);
            Assert.Equal("secret", conn.Password);
        }

        [Fact]
        public void EntryFormValuesReachTheConnection()
        {
            // An empty string makes the constructor return before parsing, so only
            // fillFromRegistry supplies the settings here; its "" user gives Integrated Security.
            PhdReportBase reportBase = new PhdReportBase(string.Empty);
            reportBase.fillFromRegistry("formserver", "formdb", "", "", "7");
            Assert.True(connect(reportBase).IntegratedSecurity);

            // What the user types after the form opened replaces the stored values.
            reportBase.fillFromRegistry("otherserver", "otherdb", "reporter", "secret", "9");
            // setupRptConn overwrites ConnectionString, so this connection uses the second set of
            // values.
            SqlConnectionStringBuilder conn = connect(reportBase);

            Assert.Equal("otherserver", conn.DataSource);
            Assert.Equal("otherdb", conn.InitialCatalog);
            Assert.Equal("reporter", conn.UserID);
            Assert.Equal("9", reportBase.ReportId);
        }

        [Fact]
        public void NoSettingsStartRunsWithoutDatabase()
        {
            // With no settings, connect still builds a connection string with an empty server.
            // ReportId is then "", so DeleteReportData skips its query.
            PhdReportBase reportBase = new PhdReportBase(null);
            connect(reportBase);
            reportBase.DeleteReportData();

            Assert.Empty(reportBase.CmdElements);
            // findDestination stores "" for a missing Destination, not null.
            Assert.Equal(string.Empty, reportBase.ReportDestination);
        }

        [Fact]
        public void ExportFolderExistsAndMissingFileIsReported()
        {
            // CheckReportPath creates the PhdReports folder under the temp path if it is missing.
            string folder = new PhdReportBase(null).CheckReportPath();

            Assert.True(Directory.Exists(folder));
            Assert.False(Path.EndsInDirectorySeparator(folder));
            // File.Exists fails for this name, so startView returns 1 before trying to start any
            // program.
            Assert.Equal(1, new PhdReportViewer(Path.Combine(folder, "missing_0.pdf")).startView());
        }
    }
}
