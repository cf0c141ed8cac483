using System;
using PrintDocument_Printers;

namespace PaperSizes
{
    // Prints the paper codes of each printer named on the command line.
    static class Program
    {
        static void Main(string[] args)
        {
            foreach (String printer in args)
            {
                Console.WriteLine(printer + ": " + String.Join(" ", PaperSizeGetter.Get_PaperSizes(printer)));
            }
        }
    }
}
