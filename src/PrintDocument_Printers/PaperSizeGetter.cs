/*
 * Asks the Windows spooler's DeviceCapabilities function about a named printer and returns the
 * numeric IDs of its paper sizes. Get_PaperSizes first calls with no buffer to learn how many
 * papers exist, then allocates unmanaged buffers for the names, IDs and dimensions, fills each one
 * with a further call, reads the entries per paper and frees the buffers. FastDeviceCapabilities
 * wraps each call, turning a -1 failure into a caller-supplied default, and passes the static
 * OutputPort as the port.
 */
using System;
using System.Runtime.InteropServices;

namespace PrintDocument_Printers
{
    class PaperSizeGetter
    {
        private const Int16 DC_PAPERS = 2;
        private const Int16 DC_PAPERSIZE = 3;
        private const Int16 DC_PAPERNAMES = 16;

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 DeviceCapabilities(String pDevice,
          String pPort, Int16 fwCapabilities, IntPtr pOutput, IntPtr pDevMode);

        // get printer paper sizes based on printer name
        public static Int32[] Get_PaperSizes(String printer)
        {
        
            String sPrinterName = printer;
            
            // check for valid printer name
            Int32 iPapers = FastDeviceCapabilities(DC_PAPERNAMES, IntPtr.Zero, -1, sPrinterName);
            // Passing -1 as the default keeps failure visible, so an unknown printer yields an
            // empty array.
            if (iPapers == -1)
                return new Int32[0];

            // there are papers defined
            Int32 bufSize = Marshal.SystemDefaultCharSize * 64;
            // Each name slot holds 64 characters; with 2-byte characters and 10 papers that is 128
            // * 10 = 1280 bytes.
            IntPtr pPapers = Marshal.AllocCoTaskMem(bufSize * iPapers);
            // get the papers

            FastDeviceCapabilities(DC_PAPERNAMES, pPapers, -1, sPrinterName);

            // DC_PAPERS writes one 16-bit paper ID per paper, in the same order as the names.
            IntPtr pPapersShorts = Marshal.AllocCoTaskMem(sizeof(Int16) * iPapers);

            FastDeviceCapabilities(DC_PAPERS, pPapersShorts, -1, sPrinterName);

            // DC_PAPERSIZE writes one POINT, two Int32 values, per paper, so each entry is 8 bytes,
            // read below at offsets 0 and 4.
            IntPtr pPapersPoints = Marshal.AllocCoTaskMem(8 * iPapers);

            FastDeviceCapabilities(DC_PAPERSIZE, pPapersPoints, -1, sPrinterName);
            
            Int32[] iPapersIDs = new Int32[iPapers];

            for (int iPaper = 0; iPaper < iPapers; iPaper++)
            {
                String sPaper = Marshal.PtrToStringAuto(
                  pPapers + bufSize * iPaper, 64);
                
                // Names shorter than 64 characters are padded with nulls, so the string is cut at
                // the first one.
                Int32 iPos = sPaper.IndexOf('\0');
                if (iPos > -1)
                {
                    sPaper = sPaper.Substring(0, iPos);
                }

                short paperSizeShort = Marshal.ReadInt16(pPapersShorts + iPaper * sizeof(Int16));

                Int32 paperSizePointX = Marshal.ReadInt32(pPapersPoints + iPaper * 8);
                Int32 paperSizePointY = Marshal.ReadInt32(pPapersPoints + iPaper * 8 + 4);
                
                // Only the paper IDs are returned, in the order the driver reported them.
                iPapersIDs[iPaper] = Convert.ToInt32(paperSizeShort);
                   
            }
            // The buffers came from AllocCoTaskMem, so they are released with the matching
            // FreeCoTaskMem after all reads.
            Marshal.FreeCoTaskMem(pPapers);
            Marshal.FreeCoTaskMem(pPapersShorts);
            Marshal.FreeCoTaskMem(pPapersPoints);
            return iPapersIDs;
        }

        // call DeviceCapabilities, returning the default value when the call fails
        public static Int32 FastDeviceCapabilities
          (Int16 capability, IntPtr pointerToBuffer, Int32 defaultValue, String printerName)
        {
            Int32 value = DeviceCapabilities(printerName, OutputPort, capability, pointerToBuffer, IntPtr.Zero);
            if (value == -1)
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Passed as the pPort argument of every DeviceCapabilities call.
        /// </summary>
        public static String OutputPort = String.Empty;      
    }
}
