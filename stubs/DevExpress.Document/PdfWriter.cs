// Stand-in part of the DevExpress rich text server: writes the plain document model as PDF with
// PDFsharp 6.2.4 (A4 pages, DejaVu/Liberation fonts of this machine, word wrap, paragraph alignment,
// tables as ruled rows, pictures at their size, shrunk to the page width).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DevExpress.XtraRichEdit.API.Native;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace DevExpress.XtraRichEdit
{
    internal class LocalFontResolver : IFontResolver
    {
        static readonly string[] dirs = { "/usr/share/fonts/truetype/dejavu", "/usr/share/fonts/truetype/liberation",
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };
        static readonly string[][] faces = {
            new[] { "DejaVuSans.ttf", "LiberationSans-Regular.ttf", "arial.ttf" },
            new[] { "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf", "arialbd.ttf" } };

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            // Family and italic are ignored, so every run is set in one face, regular or bold,
            // whereas DevExpress export keeps each run's font, size and style.
            return new FontResolverInfo(bold ? "Body#b" : "Body#r");
        }

        public byte[] GetFont(string faceName)
        {
            foreach (string file in faces[faceName == "Body#b" ? 1 : 0])
                foreach (string d in dirs)
                {
                    if (string.IsNullOrEmpty(d)) continue;
                    string path = Path.Combine(d, file);
                    if (File.Exists(path)) return File.ReadAllBytes(path);
                }
            throw new FileNotFoundException("no TrueType font found for " + faceName);
        }
    }

    internal static class PdfWriter
    {
        static readonly object fontLock = new object();
        const double Margin = 56, FontSize = 11, LineGap = 1.25;

        public static void Write(List<Item> items, Stream stream, DevExpress.XtraPrinting.PdfExportOptions options)
        {
            lock (fontLock)
            {
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new LocalFontResolver();
            }
            using (PdfSharp.Pdf.PdfDocument pdf = new PdfSharp.Pdf.PdfDocument())
            {
                // Only Author, Title and Compressed are read from the export options; DevExpress
                // honours its other settings too.
                if (options != null)
                {
                    pdf.Info.Author = options.DocumentOptions.Author ?? "";
                    pdf.Info.Title = options.DocumentOptions.Title ?? "";
                    pdf.Options.CompressContentStreams = options.Compressed;
                }
                new Layout(pdf).Run(items);
                pdf.Save(stream, false);
            }
        }

        class Layout
        {
            readonly PdfSharp.Pdf.PdfDocument pdf;
            XGraphics g;
            double y, width, bottom;
            readonly XFont regular = new XFont("Body", FontSize, XFontStyleEx.Regular);
            readonly XFont bold = new XFont("Body", FontSize, XFontStyleEx.Bold);

            public Layout(PdfSharp.Pdf.PdfDocument pdf) { this.pdf = pdf; NewPage(); }

            void NewPage()
            {
                if (g != null) g.Dispose();
                PdfSharp.Pdf.PdfPage page = pdf.AddPage();
                // Every page is A4 with fixed margins, whatever page settings the document has.
                page.Size = PdfSharp.PageSize.A4;
                g = XGraphics.FromPdfPage(page);
                y = Margin;
                width = page.Width.Point - 2 * Margin;
                bottom = page.Height.Point - Margin;
            }

            double LineHeight { get { return FontSize * LineGap; } }

            public void Run(List<Item> items)
            {
                List<Item> para = new List<Item>();
                foreach (Item it in items)
                {
                    if (it.Img == null && it.Ch == '\n')
                    {
                        if (it.TableRow) Row(para); else Paragraph(para, it.Align);
                        para = new List<Item>();
                    }
                    else para.Add(it);
                }
                if (para.Count > 0) Paragraph(para, ParagraphAlignment.Left);
                g.Dispose();
            }

            // A line piece: a word of one weight, a space, or a picture.
            class Piece { public string Text; public bool Bold; public Item Img; public double W, H; }

            List<List<Piece>> Wrap(List<Item> para, double maxWidth)
            {
                List<List<Piece>> lines = new List<List<Piece>>();
                List<Piece> line = new List<Piece>();
                double lineW = 0;
                int i = 0;
                while (i < para.Count)
                {
                    Item it = para[i];
                    Piece p;
                    if (it.Img != null)
                    {
                        double w = it.Img.Size.Width, h = it.Img.Size.Height;
                        if (w > maxWidth && w > 0) { h = h * maxWidth / w; w = maxWidth; }
                        p = new Piece { Img = it, W = w, H = h };
                        i++;
                    }
                    else if (it.Ch == '\v')
                    {
                        lines.Add(line); line = new List<Piece>(); lineW = 0; i++;
                        continue;
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        bool space = it.Ch == ' ' || it.Ch == '\t';
                        while (i < para.Count && para[i].Img == null && para[i].Ch != '\v' && para[i].Bold == it.Bold
                            && (para[i].Ch == ' ' || para[i].Ch == '\t') == space)
                        {
                            // A tab outside a table becomes four spaces rather than a move to a
                            // tab stop.
                            sb.Append(para[i].Ch == '\t' ? "    " : para[i].Ch.ToString());
                            i++;
                        }
                        p = new Piece { Text = sb.ToString(), Bold = it.Bold };
                        p.W = g.MeasureString(p.Text, p.Bold ? bold : regular).Width;
                        p.H = LineHeight;
                        if (space && line.Count == 0 && lines.Count > 0) continue;
                    }
                    if (lineW + p.W > maxWidth && line.Count > 0)
                    {
                        lines.Add(line); line = new List<Piece>(); lineW = 0;
                        if (p.Text != null && p.Text.Trim().Length == 0) continue;
                    }
                    line.Add(p);
                    lineW += p.W;
                }
                lines.Add(line);
                return lines;
            }

            void Paragraph(List<Item> para, ParagraphAlignment align)
            {
                foreach (List<Piece> line in Wrap(para, width))
                {
                    double h = LineHeight, w = 0;
                    foreach (Piece p in line) { h = Math.Max(h, p.H); w += p.W; }
                    if (y + h > bottom && y > Margin) NewPage();
                    double x = Margin + (align == ParagraphAlignment.Center ? (width - w) / 2 : align == ParagraphAlignment.Right ? width - w : 0);
                    foreach (Piece p in line)
                    {
                        if (p.Img != null) DrawImage(p, x, y + h - p.H);
                        else g.DrawString(p.Text, p.Bold ? bold : regular, XBrushes.Black, new XRect(x, y + h - LineHeight, p.W, LineHeight), XStringFormats.CenterLeft);
                        x += p.W;
                    }
                    y += h;
                }
            }

            void Row(List<Item> para)
            {
                List<List<Item>> cells = new List<List<Item>> { new List<Item>() };
                foreach (Item it in para)
                {
                    if (it.Img == null && it.Ch == '\t') cells.Add(new List<Item>());
                    else cells[cells.Count - 1].Add(it);
                }
                // Cells get equal widths, not the table's own column widths.
                double cw = width / cells.Count, pad = 3;
                List<List<List<Piece>>> wrapped = new List<List<List<Piece>>>();
                double rowH = 0;
                foreach (List<Item> c in cells)
                {
                    List<List<Piece>> lines = Wrap(c, cw - 2 * pad);
                    wrapped.Add(lines);
                    double h = 0;
                    foreach (List<Piece> l in lines) { double lh = LineHeight; foreach (Piece p in l) lh = Math.Max(lh, p.H); h += lh; }
                    rowH = Math.Max(rowH, h + 2 * pad);
                }
                if (y + rowH > bottom && y > Margin) NewPage();
                for (int k = 0; k < wrapped.Count; k++)
                {
                    double x0 = Margin + k * cw, yy = y + pad;
                    g.DrawRectangle(XPens.Black, x0, y, cw, rowH);
                    foreach (List<Piece> l in wrapped[k])
                    {
                        double lh = LineHeight, x = x0 + pad;
                        foreach (Piece p in l) lh = Math.Max(lh, p.H);
                        foreach (Piece p in l)
                        {
                            if (p.Img != null) DrawImage(p, x, yy + lh - p.H);
                            else g.DrawString(p.Text, p.Bold ? bold : regular, XBrushes.Black, new XRect(x, yy + lh - LineHeight, p.W, LineHeight), XStringFormats.CenterLeft);
                            x += p.W;
                        }
                        yy += lh;
                    }
                }
                y += rowH;
            }

            void DrawImage(Piece p, double x, double top)
            {
                using (MemoryStream ms = new MemoryStream(Png(p.Img.Img.Bytes)))
                using (XImage img = XImage.FromStream(ms))
                {
                    g.DrawImage(img, x, top, p.W, p.H);
                }
            }

            // Pictures of any format the machine's System.Drawing reads are handed to PDFsharp as PNG.
            static byte[] Png(byte[] bytes)
            {
                using (MemoryStream input = new MemoryStream(bytes))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(input))
                using (MemoryStream output = new MemoryStream())
                {
                    img.Save(output, System.Drawing.Imaging.ImageFormat.Png);
                    return output.ToArray();
                }
            }
        }
    }
}
