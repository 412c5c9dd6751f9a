// Stand-in for the DevExpress PDF document processor (no registry serves it): only the members
// DorvoMex's controller calls, written from those calls. Pages are counted with PDFsharp 6.2.4; a page
// is drawn to a bitmap by poppler's pdftoppm (Debian package poppler-utils).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharp.Pdf.IO;

namespace DevExpress.Pdf
{
    public class PdfPage
    {
    }

    public class PdfDocument
    {
        public IList<PdfPage> Pages { get; private set; }
        internal PdfDocument(int pageCount)
        {
            List<PdfPage> pages = new List<PdfPage>();
            for (int i = 0; i < pageCount; i++) pages.Add(new PdfPage());
            Pages = pages;
        }
    }

    public class PdfDocumentProcessor : IDisposable
    {
        string fileName;
        public PdfDocument Document { get; private set; }

        /// <summary>
        /// detachStreamAfterLoadComplete is ignored and only the page count is read; DevExpress
        /// loads the full document and uses that flag to decide whether to keep the source stream
        /// open.
        /// </summary>
        public void LoadDocument(string path, bool detachStreamAfterLoadComplete)
        {
            using (PdfSharp.Pdf.PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                Document = new PdfDocument(doc.PageCount);
            }
            fileName = path;
        }

        // pageNumber starts at 1; the page's longer side gets largestEdgeLength pixels.
        public Bitmap CreateBitmap(int pageNumber, int largestEdgeLength)
        {
            if (fileName == null) throw new InvalidOperationException("no document loaded");
            if (pageNumber < 1 || pageNumber > Document.Pages.Count) throw new ArgumentOutOfRangeException("pageNumber");
            string prefix = Path.Combine(Path.GetTempPath(), "pdfpage-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo psi = new ProcessStartInfo("pdftoppm",
                "-png -singlefile -f " + pageNumber + " -l " + pageNumber + " -scale-to " + largestEdgeLength
                + " \"" + fileName + "\" \"" + prefix + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("pdftoppm failed: " + err);
            }
            string png = prefix + ".png";
            try
            {
                using (Bitmap onDisk = new Bitmap(png))
                {
                    return new Bitmap(onDisk);
                }
            }
            finally
            {
                File.Delete(png);
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas DevExpress's processor releases its loaded document
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
