// Plain stand-in for Spire.Pdf's PdfDocument (the library is not served by NuGet): it loads a PDF
// file, counts its pages and hands out a PrintDocument that prints one page per PDF page on the
// chosen printer. It does not render the PDF's content: each printed page carries the file name
// and page number only. A file that is not a PDF fails to load, as with the library.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        private string fileName;
        private int pageCount;
        private PrintDocument printDocument;

        /// <summary>The printer the PrintDocument prints on; blank means the default printer.</summary>
        public string PrinterName { get; set; }

        public void LoadFromFile(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            string text = Encoding.ASCII.GetString(data);
            if (!text.StartsWith("%PDF-"))
                throw new InvalidDataException("Not a PDF file: " + filename);
            fileName = filename;
            // Page objects are "/Type /Page"; the page tree nodes are "/Type /Pages".
            pageCount = Math.Max(1, Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count);
        }

        public PrintDocument PrintDocument
        {
            get
            {
                if (fileName == null)
                    throw new InvalidOperationException("No PDF file is loaded.");
                if (printDocument == null)
                {
                    printDocument = new PrintDocument();
                    printDocument.DocumentName = Path.GetFileName(fileName);
                    int page = 0;
                    printDocument.BeginPrint += (s, e) => page = 0;
                    printDocument.PrintPage += (s, e) =>
                    {
                        page++;
                        using (var font = new Font(FontFamily.GenericSansSerif, 10))
                        {
                            e.Graphics.DrawString(printDocument.DocumentName + " " + page + "/" + pageCount, font, Brushes.Black, e.MarginBounds.Location);
                        }
                        e.HasMorePages = page < pageCount;
                    };
                }
                if (!string.IsNullOrWhiteSpace(PrinterName))
                    printDocument.PrinterSettings.PrinterName = PrinterName;
                return printDocument;
            }
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (printDocument != null)
            {
                printDocument.Dispose();
                printDocument = null;
            }
            fileName = null;
        }
    }
}
