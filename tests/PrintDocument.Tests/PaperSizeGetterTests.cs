/*
 * Checks PaperSizeGetter against the CUPS printer PDF, reading the expected page sizes from the
 * lpoptions command.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PrintDocument_Printers;
using Xunit;

namespace PrintDocument.Tests
{
    // Needs CUPS running with the stand-in printer PDF (stubs/printer.sh).
    public class PaperSizeGetterTests
    {
        [Fact]
        public void PaperCodesFollowThePrintersPageSizes()
        {
            // lpoptions lists the PageSize choices in the PPD's order; the default is starred.
            String pageSizes = Run("lpoptions", "-p PDF -l").Split('\n').First(l => l.StartsWith("PageSize/"));
            // Keeps what follows the colon, drops the star and splits on spaces: "PageSize/Media
            // Size: Letter *A4" gives Letter and A4.
            String[] names = pageSizes.Substring(pageSizes.IndexOf(':') + 1).Replace("*", "")
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            Int32[] codes = PaperSizeGetter.Get_PaperSizes("PDF");

            Assert.Equal(names.Length, codes.Length);
            // Codes line up with names by position; 9 and 1 are the PaperKind values for A4 and
            // Letter.
            Assert.Equal(9, codes[Array.IndexOf(names, "A4")]);
            Assert.Equal(1, codes[Array.IndexOf(names, "Letter")]);
        }

        [Fact]
        public void UnknownPrinterHasNoPapers()
        {
            Assert.Empty(PaperSizeGetter.Get_PaperSizes("NoSuchPrinter"));
        }

        static String Run(String file, String arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                // The output is read to its end before the process is disposed.
                return process.StandardOutput.ReadToEnd();
            }
        }
    }
}
