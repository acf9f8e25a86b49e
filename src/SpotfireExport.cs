using System.Collections.Generic;
using System.Windows;

using DevExpress.XtraReports.UI;
using DevExpress.DataAccess.Sql;
using DevExpress.Xpf.Printing;

using PRIVARA.ReportUtility;

namespace Spotfire
{
    /// <summary>
    /// The report: the rows of ReportData generated for the ReportId of the settings.
    /// </summary>
    public class SpotfireExport : XtraReport
    {
        public DocumentPreviewWindow docPreview;

        public SpotfireExport(Dictionary<string, string> cmdElements, PhdReportBase reportBase)
        {
            CustomSqlQuery query = new CustomSqlQuery("ReportData", "SELECT * FROM ReportData WHERE ReportId = @ReportId");
            query.Parameters.Add(new QueryParameter("ReportId", cmdElements["ReportId"]));
            SqlDataSource dataSource = new SqlDataSource(reportBase.ConnectionString);
            dataSource.Queries.Add(query);
            DataSource = dataSource;
            DataMember = "ReportData";
        }

        /// <summary>
        /// Generates the report and shows it in a preview window owned by owner, not modal.
        /// </summary>
        public void ShowReport(Window owner)
        {
            CreateDocument();
            docPreview = new DocumentPreviewWindow { Owner = owner };
            docPreview.PreviewControl.DocumentSource = this;
            docPreview.Show();
        }
    }
}
