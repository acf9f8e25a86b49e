// Stand-in for DevExpress Reporting (reports, printing, exports), which no registry here serves.
// The document is the report's data table; Excel files are written with NPOI, PDF with PdfSharpCore.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.DataAccess.Sql;
using DevExpress.XtraPrinting;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// Holds the generated document.
    /// </summary>
    public class PrintingSystemBase
    {
        public DataTable Document { get; set; }

        /// <summary>
        /// The document as text: a header line of column names, then a line per row.
        /// </summary>
        public IEnumerable<string> Lines()
        {
            yield return string.Join("\t", Document.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            foreach (DataRow row in Document.Rows)
                yield return string.Join("\t", row.ItemArray.Select(Convert.ToString));
        }
    }

    public class PrintTool
    {
        readonly PrintingSystemBase printingSystem;

        public PrintTool(PrintingSystemBase printingSystem)
        {
            this.printingSystem = printingSystem;
        }

        /// <summary>
        /// Prints the document to the default printer without a dialog.
        /// </summary>
        public void Print()
        {
            FlowDocument doc = new FlowDocument();
            foreach (string line in printingSystem.Lines())
                doc.Blocks.Add(new Paragraph(new Run(line)));
            new PrintDialog().PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, "Report");
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public PrintingSystemBase PrintingSystem { get; } = new PrintingSystemBase();

        /// <summary>
        /// Fills the data source and keeps the DataMember table as the document.
        /// </summary>
        public void CreateDocument()
        {
            PrintingSystem.Document = ((SqlDataSource)DataSource).Fill().Tables[DataMember];
        }

        public void ExportToXls(string path, object options)
        {
            export(new HSSFWorkbook(), path);
        }

        public void ExportToXlsx(string path, object options)
        {
            export(new XSSFWorkbook(), path);
        }

        void export(IWorkbook book, string path)
        {
            DataTable table = PrintingSystem.Document;
            ISheet sheet = book.CreateSheet(table.TableName);
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < table.Columns.Count; c++)
                header.CreateCell(c).SetCellValue(table.Columns[c].ColumnName);
            for (int r = 0; r < table.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < table.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(Convert.ToString(table.Rows[r][c]));
            }
            using (FileStream file = File.Create(path))
                book.Write(file);
        }
    }

    public class PdfStreamingExporter
    {
        const double margin = 40, lineHeight = 14;
        readonly XtraReport report;

        public PdfStreamingExporter(XtraReport report, bool useStreaming)
        {
            this.report = report;
        }

        /// <summary>
        /// Writes the document's lines to a PDF file, starting a new page when one is full.
        /// </summary>
        public void Export(string path, object options)
        {
            PdfDocument pdf = new PdfDocument();
            XFont font = new XFont("Arial", 10);
            XGraphics gfx = null;
            double y = 0;
            foreach (string line in report.PrintingSystem.Lines())
            {
                if (gfx == null || y > gfx.PageSize.Height - margin)
                {
                    gfx?.Dispose();
                    gfx = XGraphics.FromPdfPage(pdf.AddPage());
                    y = margin;
                }
                gfx.DrawString(line.Replace("\t", "    "), font, XBrushes.Black, margin, y);
                y += lineHeight;
            }
            gfx.Dispose();
            pdf.Save(path);
        }
    }
}
