// Stand-in for sharpPDF's pdfDocument, written from what src/ calls: hands on to PDFsharp to write a real PDF.
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
    public class pdfDocument
    {
        readonly PdfDocument document = new PdfDocument();

        public pdfDocument(string title, string author, bool flag)
        {
            document.Info.Title = title;
            document.Info.Author = author;
        }

        // Sizes in points, height first as sharpPDF takes them.
        public pdfPage addPage(int height, int width)
        {
            PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            return new pdfPage(page);
        }

        public void createPDF(string outputFile)
        {
            document.Save(outputFile);
        }
    }

    public class pdfPage
    {
        readonly PdfPage page;

        internal pdfPage(PdfPage page)
        {
            this.page = page;
        }

        // JPEG bytes drawn at (x, y) from the page's bottom-left corner, as in PDF coordinates.
        public void addImage(byte[] jpeg, int x, int y, int height, int width)
        {
            XImage image = XImage.FromStream(new MemoryStream(jpeg));
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            gfx.DrawImage(image, x, page.Height.Point - y - height, width, height);
        }
    }
}
