/*
 * Lets a user pick a text file and prints it line by line through the Windows Forms printing
 * pipeline. Opening a file only records its path in the text box and enables Close and Print; the
 * file is not read until Print is pressed. Print opens a reader on that path and stores it and the
 * font in fields, shows the print dialog, and on OK starts printing, which raises
 * PrintPageEventHandler once per page. Each page call keeps reading from the shared reader where
 * the previous page stopped. Close clears the path and restores the starting button states.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;


namespace PrintDocument
{
    public class Form1 : Form
    {

        #region private Variables

        private Button btnOpenReport;
        private Label ReportName;
        private TextBox txtReportName;
        private OpenFileDialog openFileDialog;
        private Button btnCloserpt;
        private Button btnPrintToPrinter;

        private PrintDialog printDialog;  
        private Font printFont;
        private StreamReader streamToPrint;
 
        #endregion


        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Designer Code

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.btnOpenReport = new System.Windows.Forms.Button();
            this.ReportName = new System.Windows.Forms.Label();
            this.txtReportName = new System.Windows.Forms.TextBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnCloserpt = new System.Windows.Forms.Button();
            this.btnPrintToPrinter = new System.Windows.Forms.Button();
            this.printDialog = new System.Windows.Forms.PrintDialog();
            this.SuspendLayout();
            // 
            // btnOpenReport
            // 
            this.btnOpenReport.Location = new System.Drawing.Point(310, 57);
            this.btnOpenReport.Name = "btnOpenReport";
            this.btnOpenReport.Size = new System.Drawing.Size(72, 24);
            this.btnOpenReport.TabIndex = 12;
            this.btnOpenReport.Text = "open txt...";
            this.btnOpenReport.Click += new System.EventHandler(this.btnOpenReport_Click);
            // 
            // ReportName
            // 
            this.ReportName.AutoSize = true;
            this.ReportName.Location = new System.Drawing.Point(37, 22);
            this.ReportName.Name = "ReportName";
            this.ReportName.Size = new System.Drawing.Size(73, 13);
            this.ReportName.TabIndex = 47;
            this.ReportName.Text = "Report Name:";
            // 
            // txtReportName
            // 
            this.txtReportName.Location = new System.Drawing.Point(124, 22);
            this.txtReportName.Name = "txtReportName";
            this.txtReportName.Size = new System.Drawing.Size(417, 20);
            this.txtReportName.TabIndex = 46;
            // 
            // btnCloserpt
            // 
            this.btnCloserpt.Enabled = false;
            this.btnCloserpt.Location = new System.Drawing.Point(388, 57);
            this.btnCloserpt.Name = "btnCloserpt";
            this.btnCloserpt.Size = new System.Drawing.Size(72, 24);
            this.btnCloserpt.TabIndex = 48;
            this.btnCloserpt.Text = "Close txt...";
            this.btnCloserpt.UseVisualStyleBackColor = true;
            this.btnCloserpt.Click += new System.EventHandler(this.btnCloserpt_Click);
            // 
            // btnPrintToPrinter
            // 
            this.btnPrintToPrinter.Enabled = false;
            this.btnPrintToPrinter.Location = new System.Drawing.Point(466, 57);
            this.btnPrintToPrinter.Name = "btnPrintToPrinter";
            this.btnPrintToPrinter.Size = new System.Drawing.Size(75, 23);
            this.btnPrintToPrinter.TabIndex = 59;
            this.btnPrintToPrinter.Text = "Print";
            this.btnPrintToPrinter.UseVisualStyleBackColor = true;
            this.btnPrintToPrinter.Click += new System.EventHandler(this.btnPrintToPrinter_Click);
            // 
            // printDialog
            // 
            this.printDialog.UseEXDialog = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 101);
            this.Controls.Add(this.btnPrintToPrinter);
            this.Controls.Add(this.btnCloserpt);
            this.Controls.Add(this.ReportName);
            this.Controls.Add(this.txtReportName);
            this.Controls.Add(this.btnOpenReport);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        #region Constructor

        public Form1()
        {
            InitializeComponent();
        }

        #endregion


        #region Events

        private void btnOpenReport_Click(object sender, System.EventArgs e)
        {
            // FilterIndex is 1-based, so 1 preselects the "*.txt" entry of this filter.
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                btnOpenReport.Enabled = false;
                btnCloserpt.Enabled = false;

                try
                {
                    btnOpenReport.Enabled = false;
                    btnCloserpt.Enabled = true;
                    btnPrintToPrinter.Enabled = true;
                    // The chosen path is the only thing kept; btnPrintToPrinter_Click later reads
                    // the file from this text box.
                    txtReportName.Text = openFileDialog.FileName;

                }

                catch (Exception ex)
                {
                    MessageBox.Show("ERROR: " + ex.Message);
                    btnOpenReport.Enabled = true;
                    btnCloserpt.Enabled = false;
                }
            }
        }

        private void btnCloserpt_Click(object sender, System.EventArgs e)
        {
            // Disabling Print together with clearing the path keeps Print from being pressed with
            // an empty file name.
            btnOpenReport.Enabled = true;
            btnCloserpt.Enabled = false;
            btnPrintToPrinter.Enabled = false;
            txtReportName.Text = "";
            GC.Collect();
        }

        private void btnPrintToPrinter_Click(object sender, System.EventArgs e)
        {
            // PrintPageEventHandler reads from this field, so the reader stays open until
            // pd.Print() returns, and the finally block closes it, the font and the document even
            // if the dialog is cancelled or printing throws.
            streamToPrint = new StreamReader(txtReportName.Text);
            // Declared outside the try so the finally block can reach it; it stays null if
            // creating the font throws, which the null-conditional Dispose allows.
            System.Drawing.Printing.PrintDocument pd = null;
            try
            {
                printFont = new Font("Arial", 10);
                pd = new System.Drawing.Printing.PrintDocument();
                PrinterSettings ps = pd.PrinterSettings;
                ps.Copies = 1;
                ps.PrintRange = PrintRange.AllPages;
               
                // AllowSomePages lets the user choose a page range in the dialog.
                printDialog.AllowSomePages = true;
                printDialog.ShowHelp = true;
                printDialog.Document = pd;

                DialogResult result = printDialog.ShowDialog();

                if (result == DialogResult.OK)
                {
                    // The handler is attached only after OK, so a cancelled dialog prints nothing.
                    pd.PrintPage += new PrintPageEventHandler(this.PrintPageEventHandler);
                    pd.Print();
                }
            }
            finally
            {
                streamToPrint.Close();
                printFont?.Dispose();
                pd?.Dispose();
            }

        }

        private void PrintPageEventHandler(object sender, PrintPageEventArgs e)
        {
            float linesPerPage = 0;
            float yPos = 0;
            int count = 0;
            float leftMargin = e.MarginBounds.Left;
            float topMargin = e.MarginBounds.Top;
            string line = null;

            // The result is fractional; for example, a margin height of 900 with a line height of
            // 16 gives 56.25, so counts 0 through 56 pass the test and 57 lines are drawn.
            linesPerPage = e.MarginBounds.Height / printFont.GetHeight(e.Graphics);

            // The count test comes first so that, once the page is full, no line is read from the
            // stream and lost before the next page starts.
            while (count < linesPerPage && ((line = streamToPrint.ReadLine()) != null))
            {
                yPos = topMargin + count * printFont.GetHeight(e.Graphics);
                using (StringFormat format = new StringFormat())
                    e.Graphics.DrawString(line, printFont, Brushes.Black, leftMargin, yPos, format);
                count++;
            }
            // A non-null line means the last read succeeded, so another page is requested and this
            // handler runs again with the same reader; null means the file ended.
            if (line != null)
                e.HasMorePages = true;
            else
                e.HasMorePages = false;
        }

        #endregion

    }
}
