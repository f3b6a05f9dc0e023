// Stand-in for the Debenu Quick PDF Library 12.11 DLL (a paid native library): the members E365Server calls, over PDFsharp.
// It has no licence keys: UnlockKey refuses every key.
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DebenuPDFLibraryDLL1211
{
    public class PDFLibrary
    {
        private PdfDocument document;
        private PdfPage page;
        private XImage image;
        private int origin;

        public PDFLibrary(string dllFileName)
        {
        }

        public string LibraryVersion()
        {
            return "12.11 (PDFsharp stand-in)";
        }

        public int LibraryLoaded()
        {
            return 1;
        }

        public int UnlockKey(string licenseKey)
        {
            return 0;
        }

        public int NewDocument()
        {
            document = new PdfDocument();
            page = document.AddPage();
            return 1;
        }

        /// <summary>
        /// Loads the image and selects it; TIFF goes through System.Drawing to PNG first, as PDFsharp does not read it
        /// </summary>
        public int AddImageFromString(byte[] source, int options)
        {
            var stream = new MemoryStream(source);
            if (source.Length > 3 && (source[0] == 'I' && source[1] == 'I' || source[0] == 'M' && source[1] == 'M'))
            {
                var png = new MemoryStream();
                using (var tiff = System.Drawing.Image.FromStream(stream))
                    tiff.Save(png, ImageFormat.Png);
                png.Position = 0;
                stream = png;
            }
            image = XImage.FromStream(stream);
            return 1;
        }

        public double ImageWidth()
        {
            return image.PixelWidth;
        }

        public double ImageHeight()
        {
            return image.PixelHeight;
        }

        public int NewPage()
        {
            page = document.AddPage();
            return 1;
        }

        public int SetPageDimensions(double width, double height)
        {
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            return 1;
        }

        public int SetOrigin(int origin)
        {
            this.origin = origin;
            return 1;
        }

        public int DrawImage(double left, double top, double width, double height)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
                graphics.DrawImage(image, left, origin == 0 ? page.Height.Point - top - height : top, width, height);
            return 1;
        }

        public byte[] SaveToString()
        {
            var output = new MemoryStream();
            document.Save(output, false);
            return output.ToArray();
        }

        public int SaveToFile(string fileName)
        {
            document.Save(fileName);
            return 1;
        }
    }
}
