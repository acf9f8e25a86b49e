using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace PRIVARA.ReportUtility
{
    /// <summary>
    /// Holds the settings a report is started with and does the database, registry and file work
    /// around the report.
    /// </summary>
    public class PhdReportBase
    {
        const string registryPath = @"Software\PRIVARA\PhdReports";
        string reportName;

        /// <summary>
        /// The children of PhdReports/Start: element name to trimmed text.
        /// </summary>
        public Dictionary<string, string> CmdElements { get; } = new Dictionary<string, string>();
        public string ConnectionString { get; private set; }
        public string ReportDestination { get; private set; }

        /// <param name="xml">The settings string; null or empty means no settings.</param>
        public PhdReportBase(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;
            foreach (XElement element in XElement.Parse(xml).Element("Start").Elements())
                CmdElements[element.Name.LocalName] = element.Value.Trim();
        }

        public string ReportId => setting("ReportId");

        public string GuidStr => setting("Guid");

        /// <summary>
        /// The report's name, read from the database the first time it is asked for.
        /// </summary>
        public string ReportName
        {
            get
            {
                if (reportName == null)
                    reportName = Convert.ToString(execute(
                        "SELECT ReportName FROM ReportNames WHERE ReportNamesId = @ReportNamesId",
                        "@ReportNamesId", setting("ReportNamesId"), cmd => cmd.ExecuteScalar()));
                return reportName;
            }
        }

        public void findDestination()
        {
            ReportDestination = setting("Destination");
        }

        /// <summary>
        /// Builds the SQL Server connection string; a blank user means Integrated Security.
        /// </summary>
        public void setupRptConn()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = setting("DatabaseServer"),
                InitialCatalog = setting("DatabaseName"),
                Encrypt = SqlConnectionEncryptOption.Optional
            };
            if (string.IsNullOrWhiteSpace(setting("DatabaseUser")))
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = setting("DatabaseUser");
                builder.Password = setting("DatabasePassword");
            }
            ConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Reads the stored values under HKEY_CURRENT_USER; empty where the key or a value is missing.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void readRegistry(out string server, out string database, out string reportId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                server = Convert.ToString(key?.GetValue("DatabaseServer"));
                database = Convert.ToString(key?.GetValue("DatabaseName"));
                reportId = Convert.ToString(key?.GetValue("ReportId"));
            }
        }

        public void fillFromRegistry(string server, string database, string user, string password, string reportId)
        {
            CmdElements["DatabaseServer"] = server;
            CmdElements["DatabaseName"] = database;
            CmdElements["DatabaseUser"] = user;
            CmdElements["DatabasePassword"] = password;
            CmdElements["ReportId"] = reportId;
        }

        /// <summary>
        /// Deletes the report's generated data; nothing when there is no ReportId.
        /// </summary>
        public void DeleteReportData()
        {
            if (ReportId != string.Empty)
                execute("DELETE FROM ReportData WHERE ReportId = @ReportId", "@ReportId", ReportId, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// The folder the exports go to, created when missing, without a trailing separator.
        /// </summary>
        public string CheckReportPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "PhdReports");
            Directory.CreateDirectory(path);
            return path;
        }

        string setting(string name)
        {
            return CmdElements.TryGetValue(name, out string value) ? value : string.Empty;
        }

        object execute(string sql, string parameter, string value, Func<SqlCommand, object> run)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue(parameter, value);
                conn.Open();
                return run(cmd);
            }
        }
    }
}
