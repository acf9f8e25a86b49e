// Stand-in for DevExpress Reporting (its WPF preview window), which no registry here serves.
// The preview shows the report's generated document read-only in a DataGrid.
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.XtraReports.UI;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
    }
}

namespace DevExpress.Xpf.DocumentViewer
{
    public class DocumentViewerControl : DataGrid
    {
        object documentSource;

        public DocumentViewerControl()
        {
            IsReadOnly = true;
        }

        public object DocumentSource
        {
            get { return documentSource; }
            set
            {
                documentSource = value;
                ItemsSource = ((XtraReport)value).PrintingSystem.Document.DefaultView;
            }
        }
    }
}

namespace DevExpress.Xpf.Printing
{
    public class DocumentPreviewWindow : Core.ThemedWindow
    {
        public DocumentPreviewWindow()
        {
            Content = PreviewControl;
        }

        public DocumentViewerControl PreviewControl { get; } = new DocumentViewerControl();
    }
}
