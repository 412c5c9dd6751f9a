// Stand-in for the DevExpress printing export options (no registry serves them): only the members
// DorvoMex's controller sets, written from those calls; the rich text stand-in's ExportToPdf reads them.
namespace DevExpress.XtraPrinting
{
    public enum PdfJpegImageQuality { Lowest, Low, Medium, High, Highest }

    public class PdfDocumentOptions
    {
        public string Author { get; set; }
        public string Title { get; set; }
    }

    public class PdfExportOptions
    {
        public PdfExportOptions()
        {
            DocumentOptions = new PdfDocumentOptions();
            ImageQuality = PdfJpegImageQuality.High;
            Compressed = true;
        }

        public PdfDocumentOptions DocumentOptions { get; private set; }
        public PdfJpegImageQuality ImageQuality { get; set; }
        public bool Compressed { get; set; }
    }
}
