/*
 * Launches a report run from a single command-line argument holding an XML request, then renders
 * the report to PDF, Excel, a printer or an interactive preview. App.startUpReport stores the XML
 * in the static App.xml and clears devMode, and MainWindow's constructor reads both. A non-empty
 * request hides the window and defers output to the Loaded event. An empty one shows a connection
 * form that runs a preview on demand. Outside dev mode, a background thread waits on a named mutex
 * that the calling application holds, and closes the report once the mutex becomes available.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;

using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using DevExpress.DataAccess.Sql;
using DevExpress.Xpf.DocumentViewer;    
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Core;


using Spotfire.Properties;
 
using PRIVARA.ReportUtility;

namespace Spotfire
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        /// <summary>
        /// xml string static var
        /// </summary>
        public static string xml;
        /// <summary>
        /// static var development mode
        /// </summary>
        public static bool devMode = true;

        /// <summary>
        /// Start up Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
       
        void startUpReport(object sender, StartupEventArgs args)
        {
            // Zero or several arguments fall to the else branch and shut the application down.
            if (args.Args.Length == 1)
            {
                // The comparison ignores case, so "Default" and "DEFAULT" also select the built-in
                // development request.
                if (args.Args[0].ToLower() == "default")
                { //Used for development mode, should never come up in production mode.
                   
                    // Fixed development request that asks for a Preview of report 48 against the
                    // PhdReports database.
                    xml =
                        "<PhdReports>" +
                          "<Start>" +
                          "<DatabaseServer>dbserver.example\\install</DatabaseServer>" +
                          "<DatabaseName>Phdreports</DatabaseName>" +
                          "<DatabaseUser> </DatabaseUser>" +
                          "<DatabasePassword> </DatabasePassword>" +
                          "<ReportId>48</ReportId>" +
                          "<ReportNamesId>18</ReportNamesId>" +
                          "<CaseId>0</CaseId>" +
                          "<Destination>Preview</Destination>" +            //Printer, PDF, ExcelXls, ExcelXlsx, Preview
                          "<Theme>PRIVARA.Default</Theme>" +                    //Any available theme as a string for a variable
                          "<Guid>1</Guid>" +
                          "</Start>" +
                        "</PhdReports>";
                                       
                    // Returning here leaves devMode true, so MainWindow skips the mutex handshake
                    // and no calling application is needed.
                    return;
                }
                else
                {                                                      //should default to this usally
                    // The whole argument is the XML request that PhdReportBase parses in
                    // MainWindow's constructor.
                    xml = args.Args[0];        
                    // Clearing devMode makes MainWindow require the caller's named mutex.
                    devMode = false;
                }
            }
            else
            {                                                          // no command line args, should never happen
                // Exit code 1 reports the bad command line to whoever started the process.
                Shutdown(1);
            }
        }
    }

    /// <summary>
    /// Matches closeDown's signature so that the mutex thread can hand the close to the window's
    /// Dispatcher.
    /// </summary>
    public delegate void CloseReport(object obj);
		
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Named mutex shared with the calling application; threadStart waits on it, releases it
        /// and closes it.
        /// </summary>
        public Mutex rptMutex;
        /// <summary>
        /// Set only by showReport, so it stays null for the PDF, Excel and Printer destinations.
        /// </summary>
        SpotfireExport report;
        /// <summary>
        /// Invoked through the Dispatcher from threadStart; it holds closeDown only when devMode is
        /// false.
        /// </summary>
        public CloseReport closeReport;
        /// <summary>
        /// Built from App.xml and holds the connection, destination, report name, id and Guid that
        /// every output path reads.
        /// </summary>
        PhdReportBase reportBase;

        /// <summary>
        /// The Loaded and Closing handlers are attached only for a non-empty request, so the form
        /// path never deletes report data on close.
        /// </summary>
        public MainWindow()
        {
            bool createdNew = false;
            InitializeComponent();

            
			
            // Built before the branch because both the request path and the form path use it.
            reportBase = new PhdReportBase(App.xml);
            if (App.xml != string.Empty)
            {   // normal mode from the PhdReports
                // A one-pixel window placed far off screen and kept out of the taskbar keeps the
                // host hidden while the report is exported, printed or previewed.
                Width = Height = 1;
                Top = Left = -900000;
                ShowInTaskbar = false;
                reportBase.setupRptConn();
                reportBase.findDestination();
                // Deferring output to Loaded lets the constructor finish, including the mutex
                // check below, before any report is generated.
                Loaded += new RoutedEventHandler(loadedEv);
                // Closing fires after every export's finally Close, so DeleteReportData runs once
                // each report is done.
                Closing += new System.ComponentModel.CancelEventHandler(closeingReport);
            }
            else
            {
                string serv, db, repId;
                WindowStyle = WindowStyle.SingleBorderWindow;
                // Prefills the form with stored server, database and report id values.
                reportBase.readRegistry(out serv, out db, out  repId);
                tbServer.Text = serv;
                tbDatabase.Text = db;
                tbReportId.Text = repId;
                // User and password come from whatever the form holds at this point; the Run
                // button sends the edited values again.
                reportBase.fillFromRegistry(tbServer.Text, tbDatabase.Text, tbUser.Text, tbPassword.Text, tbReportId.Text);
                // Only prepares the connection; nothing is rendered until the Run button is
                // clicked.
                reportBase.setupRptConn();

            }
            
            if (!App.devMode)
            {
                closeReport += new CloseReport(closeDown);

                // Passing false for initial ownership means this process does not take the mutex
                // now; createdNew reports whether the name already existed.
                rptMutex = new Mutex(false, "reportMutex" + reportBase.GuidStr, out createdNew);
                if (createdNew) // the calling application holds no such mutex
                {
                    // The return skips starting the wait thread.
                    rptMutex.Close();  //let this instance close
                    Close();
                    return;
                }
                Thread thd = new Thread(new ParameterizedThreadStart(threadStart));
                // A background thread does not keep the process alive after the window closes,
                // even while it is still blocked in WaitOne.
                thd.IsBackground = true;
                thd.Start(this);
            }
        }
        void closeingReport(object sender, System.ComponentModel.CancelEventArgs args)
        {
            reportBase.DeleteReportData();
        }

        private void cbSecurity_Checked(object sender, RoutedEventArgs e)
        {
            // The guard covers the handler running before tbUser is assigned.
            if (tbUser != null)
            {
                if (cbSecurity.IsChecked == true)
                {
                    // Checking the box clears and locks both credential boxes; unchecking makes
                    // them focusable again but leaves them empty.
                    tbUser.Text = string.Empty;
                    tbUser.Focusable = false;
                    tbPassword.Text = string.Empty;
                    tbPassword.Focusable = false;
                }
                else
                {
                    tbUser.Focusable = true;
                    tbPassword.Focusable = true;
                }
            }
        }

        private void loadedEv(object sender, RoutedEventArgs e)
        {
            // Destination names must match exactly, including case; any other value produces no
            // output and leaves the hidden window open.
            switch (reportBase.ReportDestination)
            {
                case "PDF":
                    ShowReportPdf();
                    break;
                case "ExcelXls":
                    ShowReportXls();
                    break;
                case "ExcelXlsx":
                    ShowReportXlsx();
                    break;
                case "Printer":
                    ShowReportPrint();
                    break;
                case "Preview":
                    showReport();
                    break;
                default:
                    break;
            }
        }

        private void runBtnClick(object sender, RoutedEventArgs e)
        {
            // Hands the form's current values to reportBase as the constructor does.
            reportBase.fillFromRegistry(tbServer.Text, tbDatabase.Text, tbUser.Text, tbPassword.Text, tbReportId.Text);
            // The connection is rebuilt after the fill so that it uses the values just entered.
            reportBase.setupRptConn();
            showReport();
        }

        private void showReport()
        {
            // Kept in the field so that closeDown can close this preview.
            report = new SpotfireExport(reportBase.CmdElements, reportBase);  //Create the report
            
            report.ShowReport(this);                           //show the report
        }

        // Export to Adobe pdf file type
        void ShowReportPdf()
        {
            SpotfireExport pdfDoc = new SpotfireExport(reportBase.CmdElements, reportBase);  //Create the report
            // With report path C:\Out, name Sales and id 48 this gives C:\Out\Sales_48.pdf, so
            // each run overwrites the previous export of the same report.
            string path = reportBase.CheckReportPath() + @"\" + reportBase.ReportName + "_" + reportBase.ReportId + ".pdf";

            try
            {
                // The document must be generated before it is exported.
                pdfDoc.CreateDocument();							  //Generate the report                     

                //Using streaming images in the report
                PdfStreamingExporter pdfStreaming = new PdfStreamingExporter(pdfDoc, true);
                pdfStreaming.Export(path, null);


                // startView returns 1 for a missing path and 2 for a missing or unassociated
                // reader; any other value means the file opened.
                switch (new PhdReportViewer(path).startView())
                { //open the report statring the pdf reader
                    case 1:
                        MessageBox.Show("The Report path is missing, the report cannot be exported.", "Missing Report Path");
                        break;
                    case 2:
                        MessageBox.Show("The PDF reader does not appear to be installed or the file association is not correct. \n The file is located at \n " + path.Trim(), "Missing Reader");
                        break;
                    default:        //everthing is fine
                        break;
                }
            }
            catch(Exception e)
            {
                // Shows the innermost exception's message; the finally block still closes the window.
                Exception inner = e;
                for (Exception x = e.InnerException; x != null; x = x.InnerException)
                {
                    inner = x;
                }
                MessageBox.Show(inner.Message, "Report Error");
            }
            finally
            {
                // The window closes on success and on failure alike, which triggers
                // DeleteReportData through Closing.
                Close();
            }
        }

        // Export to Printer
        void ShowReportPrint()
        {
            SpotfireExport Doc = new SpotfireExport(reportBase.CmdElements, reportBase);  //Create the report
            try
            {
                Doc.CreateDocument();							//Generate the report               			
                // Printing goes through the document's own PrintingSystem, so CreateDocument must
                // run first.
                new PrintTool(Doc.PrintingSystem).Print();
            }
            catch (Exception e)
            {
                // Walks down to the deepest InnerException; if e wraps A and A wraps B, B's
                // message is shown.
                Exception inner = e;
                for (Exception x = e.InnerException; x != null; x = x.InnerException)
                {
                    inner = x;
                }
                MessageBox.Show(inner.Message, "Report Error");
            }
            finally
            {
                // Closing after printing ends the run just as the exports do.
                Close();
            }
        }

        void ShowReportXlsx()
        {
            SpotfireExport Xls = new SpotfireExport(reportBase.CmdElements, reportBase);  //Create the report
            // The path is built like the PDF one, with the Xlsx extension.
            string path = reportBase.CheckReportPath() + @"\" + reportBase.ReportName + "_" + reportBase.ReportId + ".Xlsx";

            try
            {
                Xls.CreateDocument();						//Generate the report

                // A null options argument exports with default settings.
                Xls.ExportToXlsx(path, null);

                switch (new PhdReportViewer(path).startView())
                {                                                                                     //open the report using the correct app    
                    case 1:
                        MessageBox.Show("The Report path is missing, the report cannot be exported.", "Missing Report Path");
                        break;
                    case 2:
                        MessageBox.Show("Excel does not appear to be installed or the file association is not correct. \n The file is located at \n " + path.Trim(), "Missing Reader");
                        break;
                    default:        //everthing is fine
                        break;
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                for (Exception x = e.InnerException; x != null; x = x.InnerException)
                {
                    inner = x;
                }
                MessageBox.Show(inner.Message, "Report Error");
            }
            finally
            {
                Close();
            }
        }

        void ShowReportXls()
        {
            SpotfireExport Xls = new SpotfireExport(reportBase.CmdElements, reportBase);  //Create the report
            // The path is built like the PDF one, with the Xls extension, so it does not overwrite
            // the Xlsx export of the same report.
            string path = reportBase.CheckReportPath() + @"\" + reportBase.ReportName + "_" + reportBase.ReportId + ".Xls";           

            try
            {
                Xls.CreateDocument();						//Generate the report

                Xls.ExportToXls(path, null);

                switch (new PhdReportViewer(path).startView())
                {                                                                                     //open the report using the correct app    
                    case 1:
                        MessageBox.Show("The Report path is missing, the report cannot be exported.", "Missing Report Path");
                        break;
                    case 2:
                        MessageBox.Show("Excel does not appear to be installed or the file association is not correct. \n The file is located at \n " + path.Trim(), "Missing Reader");
                        break;
                    default:        //everthing is fine
                        break;
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                for (Exception x = e.InnerException; x != null; x = x.InnerException)
                {
                    inner = x;
                }
                MessageBox.Show(inner.Message, "Report Error");
            }
            finally
            {
                Close();
            }
        }

        private void closeDown(object obj)
        {
            // Only showReport (Preview, or Run Report on the form) makes a preview; the other starts
            // have none to close.
            report?.docPreview.Close();
            // Closing the window also fires closeingReport, which deletes the report data.
            Close();
        }

        private void threadStart(Object w)
        {
            // The window arrives as the thread argument because ParameterizedThreadStart passes an
            // object.
            MainWindow x = (MainWindow)w;
            try
            {
                // Blocks until the calling application releases the mutex, which is its signal to
                // close the report.
                x.rptMutex.WaitOne(Timeout.Infinite);               
                // The close is marshalled to the window's UI thread; the Dispatcher passes
                // closeDown a single null argument.
                Dispatcher.BeginInvoke(closeReport, new object[] { null });
            }
            catch (AbandonedMutexException)
            {             
                // An abandoned mutex means the owner ended without releasing it; this thread still
                // gains ownership, so it closes the report the same way.
                Dispatcher.BeginInvoke(closeReport, new object[] { null });
            }
            // ReleaseMutex must run on the thread that acquired the mutex, which is this one,
            // before the handle is closed.
            x.rptMutex.ReleaseMutex();
            x.rptMutex.Close();
        }     

    }

}
