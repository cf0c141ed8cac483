/*
 * Drives Form1 through its buttons as a user would, answering each modal dialog from a timer, then
 * checks the text box, which buttons are enabled and what gets printed. xUnit builds a new
 * instance per test, so each test gets its own shown form and 130-line temp file, both removed in
 * Dispose. Private members of Form1 are reached by reflection by name, so renaming them breaks
 * these tests.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PrintDocument.Tests
{
    // Needs a display, and for printing CUPS with the stand-in printer PDF (stubs/printer.sh).
    public class Form1Tests : IDisposable
    {
        readonly Form1 form = new Form1();
        readonly String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

        public Form1Tests()
        {
            File.WriteAllLines(file, Enumerable.Range(1, 130).Select(i => "line " + i));
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            File.Delete(file);
        }

        Control Get(String name)
        {
            return form.Controls[name];
        }

        // Clicks a button, answering the dialog that it shows as a user would: acts on the dialog,
        // then clicks its OK or its Cancel.
        void Click(String button, bool ok, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loop that the clicked button's dialog runs; if the click returns without any dialog,
            // the timer is disposed having done nothing.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Any visible form other than the tested one is taken to be the dialog.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (dialog == null)
                        return;
                    // Stopping first keeps a later tick from answering the same dialog twice.
                    timer.Stop();
                    act(dialog);
                    (ok ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
                };
                timer.Start();
                ((Button)Get(button)).PerformClick();
            }
        }

        void Open(bool ok = true)
        {
            // Types the temp file's path into whichever control of the open dialog has focus.
            Click("btnOpenReport", ok, dialog => dialog.ActiveControl.Text = file);
        }

        void AssertEnabled(bool open, bool close, bool print)
        {
            // Comparing arrays reports all three states in one failure; the order is open, close,
            // print.
            Assert.Equal(new[] { open, close, print },
                new[] { Get("btnOpenReport").Enabled, Get("btnCloserpt").Enabled, Get("btnPrintToPrinter").Enabled });
        }

        [Fact]
        public void StartsWithOnlyOpenEnabled()
        {
            Assert.True(form.Visible);
            Assert.Equal("", Get("txtReportName").Text);
            AssertEnabled(true, false, false);
        }

        [Fact]
        public void OpenPutsTheChosenFileInTheBox()
        {
            Open();
            Assert.Equal(file, Get("txtReportName").Text);
            AssertEnabled(false, true, true);
        }

        [Fact]
        public void CancelledOpenChangesNothing()
        {
            Open(false);
            Assert.Equal("", Get("txtReportName").Text);
            AssertEnabled(true, false, false);
        }

        [Fact]
        public void CloseEmptiesTheBox()
        {
            Open();
            ((Button)Get("btnCloserpt")).PerformClick();
            Assert.Equal("", Get("txtReportName").Text);
            AssertEnabled(true, false, false);
        }

        // Counts the pages that the form's document prints, answering its print dialog; -1 when
        // no dialog showed.
        int Print(bool ok)
        {
            // Stays -1 unless the timer found a dialog, which resets it to 0.
            int pages = -1;
            Click("btnPrintToPrinter", ok, dialog =>
            {
                pages = 0;
                var printDialog = (PrintDialog)typeof(Form1).GetField("printDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // The handler is attached before OK is clicked, so it counts every page the
                // document raises for that print.
                printDialog.Document.PrintPage += (s, e) => pages++;
            });
            return pages;
        }

        [Fact]
        public void PrintSendsEveryPageToThePrinter()
        {
            String folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            DateTime before = DateTime.Now.AddSeconds(-1);
            Open();

            int pages = Print(true);

            Assert.True(pages > 1);
            String pdf = null;
            // Polls up to 120 times with 500 ms between tries, about a minute; a file counts only
            // once it ends with %%EOF, so a half-written PDF is not read.
            for (int i = 0; i < 120 && pdf == null; i++, Thread.Sleep(500))
            {
                pdf = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf")
                    .Where(f => File.GetLastWriteTime(f) >= before)
                    .Select(File.ReadAllText).FirstOrDefault(t => t.TrimEnd().EndsWith("%%EOF")) : null;
            }
            Assert.NotNull(pdf);
            // Each page object in the PDF carries /Type /Page; the lookahead skips the /Pages tree
            // node, so the count should equal the PrintPage events.
            Assert.Equal(pages, Regex.Matches(pdf, @"/Type\s*/Page\b(?!s)").Count);
        }

        [Fact]
        public void CancelledPrintPrintsNothing()
        {
            Open();
            Assert.Equal(0, Print(false));
        }

        [Fact]
        public void PagesGoOnFromTheNextLine()
        {
            var reader = new StreamReader(file);
            var font = new Font("Arial", 10);
            var fields = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(Form1).GetField("streamToPrint", fields).SetValue(form, reader);
            typeof(Form1).GetField("printFont", fields).SetValue(form, font);
            // Called directly with a bitmap's Graphics, the handler lays out pages without a
            // printer or dialog.
            MethodInfo printPage = typeof(Form1).GetMethod("PrintPageEventHandler", fields);

            using (var bitmap = new Bitmap(850, 1100))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // 43 lines a page, so 130 lines take 4 pages, the last with one line: a line lost
                // or repeated at each page's end would change that.
                var margins = new Rectangle(100, 100, 650, (int)(42.5 * font.GetHeight(graphics)));
                var hasMorePages = new bool[4];
                for (int page = 0; page < 4; page++)
                {
                    var e = new PrintPageEventArgs(graphics, margins, new Rectangle(0, 0, 850, 1100), new PageSettings());
                    printPage.Invoke(form, new object[] { null, e });
                    hasMorePages[page] = e.HasMorePages;
                }
                Assert.Equal(new[] { true, true, true, false }, hasMorePages);
                // After the last page the reader must be at its end, so all 130 lines were
                // consumed.
                Assert.Null(reader.ReadLine());
            }
        }
    }
}
