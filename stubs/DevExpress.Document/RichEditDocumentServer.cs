// Stand-in for the DevExpress rich text document server (no registry serves it): only the members
// DorvoMex's controller calls, written from those calls. Word files are read with
// DocumentFormat.OpenXml (text, tabs, breaks, tables, pictures, paragraph alignment), PDF is written
// with PDFsharp 6.2.4, and HTML/RTF text is read and written as plain paragraphs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.API.Native;
using DocumentFormat.OpenXml.Packaging;
using OX = DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Dw = DocumentFormat.OpenXml.Drawing;
using DwW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml }

    public class RichEditDocumentServer : IDisposable
    {
        public RichEditDocumentServer()
        {
            Document = new Document();
            Options = new RichEditDocumentServerOptions();
        }

        public Document Document { get; private set; }
        public RichEditDocumentServerOptions Options { get; private set; }

        public bool LoadDocument(string fileName, DocumentFormat format)
        {
            try
            {
                List<Item> items = format == DocumentFormat.Rtf ? RtfText2Items(File.ReadAllText(fileName, Encoding.Default))
                    : format == DocumentFormat.Html ? Html2Items(File.ReadAllText(fileName))
                    : format == DocumentFormat.PlainText ? PlainItems(File.ReadAllText(fileName))
                    : DocxReader.Read(fileName);
                Document.Clear();
                Document.InsertItems(0, items);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ExportToPdf(Stream stream, DevExpress.XtraPrinting.PdfExportOptions options)
        {
            PdfWriter.Write(Document.Items, stream, options);
        }

        public string RtfText
        {
            get { return RtfWriter.Write(Document.Items); }
            set { Document.Clear(); Document.InsertItems(0, RtfText2Items(value)); }
        }

        public string HtmlText
        {
            get { return HtmlWriter.Write(Document.Items, Options.Export.Html); }
            set { Document.Clear(); Document.InsertItems(0, Html2Items(value)); }
        }

        static List<Item> PlainItems(string text)
        {
            List<Item> list = new List<Item>();
            foreach (string line in (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                foreach (char c in line) list.Add(new Item { Ch = c });
                list.Add(new Item { Ch = '\n' });
            }
            return list;
        }

        static List<Item> RtfText2Items(string rtf) { return RtfReader.Read(rtf ?? ""); }
        static List<Item> Html2Items(string html) { return HtmlReader.Read(html ?? ""); }

        /// <summary>
        /// Dispose does nothing in this stub. The DevExpress server releases its document and
        /// resources here.
        /// </summary>
        public void Dispose() { }
    }

    public class RichEditDocumentServerOptions
    {
        public RichEditDocumentServerOptions() { Export = new RichEditDocumentExportOptions(); }
        public RichEditDocumentExportOptions Export { get; private set; }
    }

    public class RichEditDocumentExportOptions
    {
        public RichEditDocumentExportOptions() { Html = new DevExpress.XtraRichEdit.Export.HtmlDocumentExporterOptions(); }
        public DevExpress.XtraRichEdit.Export.HtmlDocumentExporterOptions Html { get; private set; }
    }

    internal static class DocxReader
    {
        public static List<Item> Read(string fileName)
        {
            List<Item> items = new List<Item>();
            using (WordprocessingDocument doc = WordprocessingDocument.Open(fileName, false))
            {
                MainDocumentPart main = doc.MainDocumentPart;
                foreach (OX.OpenXmlElement el in main.Document.Body.ChildElements)
                    Block(main, el, items);
            }
            if (items.Count == 0 || items[items.Count - 1].Ch != '\n' || items[items.Count - 1].Img != null)
                items.Add(new Item { Ch = '\n' });
            return items;
        }

        static void Block(MainDocumentPart main, OX.OpenXmlElement el, List<Item> items)
        {
            if (el is W.Paragraph)
            {
                W.Paragraph p = (W.Paragraph)el;
                Inline(main, p, items);
                items.Add(new Item { Ch = '\n', Align = Alignment(p) });
            }
            else if (el is W.Table)
            {
                foreach (W.TableRow row in el.Elements<W.TableRow>())
                {
                    bool firstCell = true;
                    foreach (W.TableCell cell in row.Elements<W.TableCell>())
                    {
                        if (!firstCell) items.Add(new Item { Ch = '\t' });
                        firstCell = false;
                        bool firstPara = true;
                        foreach (W.Paragraph p in cell.Descendants<W.Paragraph>())
                        {
                            if (!firstPara) items.Add(new Item { Ch = '\v' });
                            firstPara = false;
                            Inline(main, p, items);
                        }
                    }
                    items.Add(new Item { Ch = '\n', TableRow = true });
                }
            }
            else if (el is W.SdtBlock)
            {
                W.SdtContentBlock content = el.GetFirstChild<W.SdtContentBlock>();
                if (content != null)
                    foreach (OX.OpenXmlElement child in content.ChildElements) Block(main, child, items);
            }
        }

        static ParagraphAlignment Alignment(W.Paragraph p)
        {
            W.Justification j = p.ParagraphProperties == null ? null : p.ParagraphProperties.Justification;
            if (j == null || j.Val == null) return ParagraphAlignment.Left;
            string v = j.Val.InnerText;
            if (v == "center") return ParagraphAlignment.Center;
            if (v == "right" || v == "end") return ParagraphAlignment.Right;
            if (v == "both" || v == "distribute") return ParagraphAlignment.Justify;
            return ParagraphAlignment.Left;
        }

        static void Inline(MainDocumentPart main, OX.OpenXmlElement p, List<Item> items)
        {
            foreach (OX.OpenXmlElement el in p.Descendants())
            {
                if (el is W.Text)
                {
                    bool bold = IsBold(el);
                    foreach (char c in ((W.Text)el).Text) items.Add(new Item { Ch = c, Bold = bold });
                }
                else if (el is W.TabChar && !(el.Parent is W.Tabs)) items.Add(new Item { Ch = '\t' });
                else if (el is W.Break || el is W.CarriageReturn) items.Add(new Item { Ch = '\v' });
                else if (el is W.Drawing)
                {
                    Dw.Blip blip = el.Descendants<Dw.Blip>().FirstOrDefault();
                    if (blip == null || blip.Embed == null) continue;
                    ImagePart part = main.GetPartById(blip.Embed.Value) as ImagePart;
                    if (part == null) continue;
                    byte[] bytes;
                    using (Stream s = part.GetStream())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        bytes = ms.ToArray();
                    }
                    DwW.Extent ext = el.Descendants<DwW.Extent>().FirstOrDefault();
                    System.Drawing.SizeF size = ext != null && ext.Cx != null && ext.Cy != null
                        ? new System.Drawing.SizeF(ext.Cx.Value / 12700f, ext.Cy.Value / 12700f)
                        : DocumentImageSource.SizeOf(bytes);
                    items.Add(new Item { Img = new ImageData { Bytes = bytes, Size = size, Uri = part.Uri.ToString() } });
                }
            }
        }

        static bool IsBold(OX.OpenXmlElement text)
        {
            W.Run run = text.Parent as W.Run;
            if (run == null || run.RunProperties == null || run.RunProperties.Bold == null) return false;
            W.Bold b = run.RunProperties.Bold;
            return b.Val == null || b.Val.Value;
        }
    }

    internal static class RtfWriter
    {
        public static string Write(List<Item> items)
        {
            // Every paragraph gets one fixed font and size here, and only bold and alignment are
            // kept. DevExpress exports the document's own character and paragraph formatting.
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Arial;}}\pard\plain\f0\fs22 ");
            bool paraStart = true, bold = false;
            foreach (Item it in items)
            {
                if (paraStart)
                {
                    ParagraphAlignment a = AlignOf(items, it);
                    sb.Append(a == ParagraphAlignment.Center ? @"\qc " : a == ParagraphAlignment.Right ? @"\qr " : a == ParagraphAlignment.Justify ? @"\qj " : @"\ql ");
                    paraStart = false;
                }
                // Images are left out of the RTF this stub writes. DevExpress writes pictures into
                // RTF output.
                if (it.Img != null) continue;
                if (it.Bold != bold && it.Ch != '\n') { sb.Append(it.Bold ? @"\b " : @"\b0 "); bold = it.Bold; }
                switch (it.Ch)
                {
                    case '\n': sb.Append(@"\par" + "\r\n" + @"\pard\plain\f0\fs22 "); paraStart = true; bold = false; break;
                    case '\v': sb.Append(@"\line "); break;
                    case '\t': sb.Append(@"\tab "); break;
                    case '\\': sb.Append(@"\\"); break;
                    case '{': sb.Append(@"\{"); break;
                    case '}': sb.Append(@"\}"); break;
                    default:
                        if (it.Ch < 128) sb.Append(it.Ch);
                        else sb.Append(@"\u" + ((short)it.Ch).ToString(CultureInfo.InvariantCulture) + "?");
                        break;
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        static ParagraphAlignment AlignOf(List<Item> items, Item start)
        {
            for (int i = items.IndexOf(start); i >= 0 && i < items.Count; i++)
                if (items[i].Img == null && items[i].Ch == '\n') return items[i].Align;
            return ParagraphAlignment.Left;
        }
    }

    internal static class RtfReader
    {
        /// <summary>
        /// Because "pict" is listed here, pictures in loaded RTF are dropped. DevExpress loads them
        /// as inline images.
        /// </summary>
        static readonly HashSet<string> skipped = new HashSet<string> { "fonttbl", "colortbl", "stylesheet", "info", "pict",
            "header", "footer", "headerl", "headerr", "headerf", "footerl", "footerr", "footerf", "listtable", "listoverridetable",
            "rsidtbl", "generator", "xmlnstbl", "mmathPr", "themedata", "colorschememapping", "latentstyles", "datastore",
            "filetbl", "revtbl", "object", "fldinst", "pgdsctbl", "wgrffmtfilter", "fchars", "lchars" };

        public static List<Item> Read(string rtf)
        {
            List<Item> items = new List<Item>();
            if (!rtf.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal))
            {
                foreach (char c in rtf.Replace("\r\n", "\n").Replace('\r', '\n'))
                    items.Add(c == '\n' ? new Item { Ch = '\n' } : new Item { Ch = c });
                if (items.Count == 0 || items[items.Count - 1].Ch != '\n') items.Add(new Item { Ch = '\n' });
                return items;
            }
            Encoding enc = Encoding.GetEncoding(1252);
            Stack<int[]> stack = new Stack<int[]>(); // {skip, bold, uc}
            int skip = 0, bold = 0, uc = 1, toSkip = 0;
            ParagraphAlignment align = ParagraphAlignment.Left;
            List<byte> pendingBytes = new List<byte>();
            Action flush = () =>
            {
                if (pendingBytes.Count == 0) return;
                foreach (char c in enc.GetString(pendingBytes.ToArray())) items.Add(new Item { Ch = c, Bold = bold != 0 });
                pendingBytes.Clear();
            };
            int i = 0;
            while (i < rtf.Length)
            {
                char ch = rtf[i];
                if (ch == '{') { flush(); stack.Push(new[] { skip, bold, uc }); i++; continue; }
                if (ch == '}') { flush(); if (stack.Count > 0) { int[] st = stack.Pop(); skip = st[0]; bold = st[1]; uc = st[2]; } i++; continue; }
                if (ch == '\\')
                {
                    i++;
                    if (i >= rtf.Length) break;
                    char n = rtf[i];
                    if (n == '\'')
                    {
                        string hex = rtf.Substring(i + 1, Math.Min(2, rtf.Length - i - 1));
                        i += 3;
                        if (toSkip > 0) { toSkip--; continue; }
                        byte b;
                        if (skip == 0 && byte.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) pendingBytes.Add(b);
                        continue;
                    }
                    if (n == '*') { skip = 1; i++; continue; }
                    if (!char.IsLetter(n))
                    {
                        i++;
                        if (skip == 0)
                        {
                            flush();
                            if (n == '~') items.Add(new Item { Ch = '\u00A0' });
                            else if (n == '\\' || n == '{' || n == '}') items.Add(new Item { Ch = n, Bold = bold != 0 });
                            else if (n == '\n' || n == '\r') items.Add(new Item { Ch = '\n', Align = align });
                        }
                        continue;
                    }
                    int ws = i;
                    while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                    string word = rtf.Substring(ws, i - ws);
                    int ps = i;
                    if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i]))) { i++; while (i < rtf.Length && char.IsDigit(rtf[i])) i++; }
                    string num = rtf.Substring(ps, i - ps);
                    if (i < rtf.Length && rtf[i] == ' ') i++;
                    int val;
                    bool hasVal = int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out val);
                    if (skipped.Contains(word)) { skip = 1; continue; }
                    if (skip != 0) continue;
                    flush();
                    switch (word)
                    {
                        case "par": items.Add(new Item { Ch = '\n', Align = align }); break;
                        case "line": items.Add(new Item { Ch = '\v' }); break;
                        case "tab": items.Add(new Item { Ch = '\t' }); break;
                        case "cell": items.Add(new Item { Ch = '\t' }); break;
                        case "row": items.Add(new Item { Ch = '\n', TableRow = true }); break;
                        case "pard": align = ParagraphAlignment.Left; break;
                        case "qc": align = ParagraphAlignment.Center; break;
                        case "qr": align = ParagraphAlignment.Right; break;
                        case "qj": align = ParagraphAlignment.Justify; break;
                        case "ql": align = ParagraphAlignment.Left; break;
                        case "b": bold = hasVal && val == 0 ? 0 : 1; break;
                        case "plain": bold = 0; break;
                        case "uc": uc = hasVal ? val : 1; break;
                        case "ansicpg": try { enc = Encoding.GetEncoding(val); } catch (Exception) { } break;
                        case "u":
                            items.Add(new Item { Ch = (char)(val < 0 ? val + 65536 : val), Bold = bold != 0 });
                            toSkip = uc;
                            break;
                        case "emdash": items.Add(new Item { Ch = '\u2014' }); break;
                        case "endash": items.Add(new Item { Ch = '\u2013' }); break;
                        case "bullet": items.Add(new Item { Ch = '\u2022' }); break;
                        case "lquote": items.Add(new Item { Ch = '\u2018' }); break;
                        case "rquote": items.Add(new Item { Ch = '\u2019' }); break;
                        case "ldblquote": items.Add(new Item { Ch = '\u201C' }); break;
                        case "rdblquote": items.Add(new Item { Ch = '\u201D' }); break;
                    }
                    continue;
                }
                i++;
                if (ch == '\r' || ch == '\n') continue;
                if (toSkip > 0) { toSkip--; continue; }
                if (skip == 0) pendingBytes.Add((byte)(ch < 256 ? ch : '?'));
            }
            flush();
            // the text after the last \par is a paragraph too; the last paragraph's alignment is kept
            if (items.Count == 0 || items[items.Count - 1].Img != null || items[items.Count - 1].Ch != '\n')
                items.Add(new Item { Ch = '\n', Align = align });
            return items;
        }
    }

    internal static class HtmlWriter
    {
        public static string Write(List<Item> items, DevExpress.XtraRichEdit.Export.HtmlDocumentExporterOptions options)
        {
            StringBuilder body = new StringBuilder();
            List<string> cells = new List<string>();
            StringBuilder para = new StringBuilder();
            bool bold = false, inTable = false;
            foreach (Item it in items)
            {
                if (it.Img != null)
                {
                    para.Append("<img src=\"data:image/png;base64," + Convert.ToBase64String(it.Img.Bytes) + "\" style=\"width:"
                        + it.Img.Size.Width.ToString(CultureInfo.InvariantCulture) + "pt;height:" + it.Img.Size.Height.ToString(CultureInfo.InvariantCulture) + "pt\" />");
                    continue;
                }
                if (it.Ch == '\n')
                {
                    if (bold) { para.Append("</b>"); bold = false; }
                    cells.Add(para.ToString());
                    para.Clear();
                    string align = it.Align == ParagraphAlignment.Center ? "center" : it.Align == ParagraphAlignment.Right ? "right" : it.Align == ParagraphAlignment.Justify ? "justify" : "left";
                    if (it.TableRow)
                    {
                        if (!inTable) body.Append("<table style=\"border-collapse:collapse;width:100%\">\r\n");
                        inTable = true;
                        body.Append("<tr>");
                        foreach (string c in cells) body.Append("<td style=\"border:1px solid black;text-align:" + align + "\">" + c + "</td>");
                        body.Append("</tr>\r\n");
                    }
                    else
                    {
                        if (inTable) body.Append("</table>\r\n");
                        inTable = false;
                        string text = string.Join("&#9;", cells.ToArray());
                        body.Append("<p style=\"text-align:" + align + ";margin:0\">" + (text.Length == 0 ? "&nbsp;" : text) + "</p>\r\n");
                    }
                    cells.Clear();
                    continue;
                }
                if (it.Ch == '\t')
                {
                    if (bold) { para.Append("</b>"); bold = false; }
                    cells.Add(para.ToString());
                    para.Clear();
                    continue;
                }
                if (it.Bold != bold) { para.Append(it.Bold ? "<b>" : "</b>"); bold = it.Bold; }
                if (it.Ch == '\v') para.Append("<br/>");
                else para.Append(WebUtility.HtmlEncode(it.Ch.ToString()));
            }
            if (inTable) body.Append("</table>\r\n");
            if (options.ExportRootTag == DevExpress.XtraRichEdit.Export.Html.ExportRootTag.Body)
                return "<body>\r\n" + body + "</body>";
            return "<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\" />\r\n</head>\r\n<body>\r\n" + body + "</body>\r\n</html>";
        }
    }

    internal static class HtmlReader
    {
        static readonly Regex token = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z0-9]+)([^>]*)>|[^<]+|<", RegexOptions.Singleline);
        static readonly Regex alignAttr = new Regex(@"text-align\s*:\s*(\w+)|align\s*=\s*[""']?(\w+)", RegexOptions.IgnoreCase);
        static readonly Regex srcAttr = new Regex(@"src\s*=\s*[""']data:image/[a-z+]+;base64,([^""']+)[""']", RegexOptions.IgnoreCase);

        public static List<Item> Read(string html)
        {
            List<Item> items = new List<Item>();
            ParagraphAlignment align = ParagraphAlignment.Left;
            int bold = 0, hidden = 0;
            bool pending = false; // text since the last paragraph end
            Action endPara = () => { if (pending) { items.Add(new Item { Ch = '\n', Align = align }); pending = false; } };
            foreach (Match m in token.Matches(html))
            {
                if (m.Value.StartsWith("<!--", StringComparison.Ordinal)) continue;
                if (m.Groups[2].Success)
                {
                    bool close = m.Groups[1].Value == "/";
                    string tag = m.Groups[2].Value.ToLowerInvariant();
                    string attrs = m.Groups[3].Value;
                    switch (tag)
                    {
                        case "script": case "style": case "head": case "title":
                            hidden += close ? -1 : 1; if (hidden < 0) hidden = 0; break;
                        case "b": case "strong": bold += close ? -1 : 1; if (bold < 0) bold = 0; break;
                        case "br": items.Add(new Item { Ch = '\v' }); pending = true; break;
                        case "td": case "th": if (close) { items.Add(new Item { Ch = '\t' }); pending = true; } break;
                        case "tr": if (close && pending) { items.Add(new Item { Ch = '\n', TableRow = true }); pending = false; } break;
                        case "p": case "div": case "li": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
                            endPara();
                            if (!close)
                            {
                                Match a = alignAttr.Match(attrs);
                                string v = a.Success ? (a.Groups[1].Success ? a.Groups[1].Value : a.Groups[2].Value).ToLowerInvariant() : "";
                                align = v == "center" ? ParagraphAlignment.Center : v == "right" ? ParagraphAlignment.Right : v == "justify" ? ParagraphAlignment.Justify : ParagraphAlignment.Left;
                            }
                            else align = ParagraphAlignment.Left;
                            break;
                        case "img":
                            Match s = srcAttr.Match(attrs);
                            if (s.Success)
                            {
                                try
                                {
                                    byte[] bytes = Convert.FromBase64String(s.Groups[1].Value);
                                    items.Add(new Item { Img = new ImageData { Bytes = bytes, Size = DocumentImageSource.SizeOf(bytes) } });
                                    pending = true;
                                }
                                catch (Exception) { }
                            }
                            break;
                    }
                    continue;
                }
                if (hidden > 0) continue;
                string text = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"[\r\n\t ]+", " "));
                if (!pending) text = text.TrimStart();
                foreach (char c in text) items.Add(new Item { Ch = c, Bold = bold > 0 });
                if (text.Length > 0) pending = true;
            }
            endPara();
            if (items.Count == 0) items.Add(new Item { Ch = '\n' });
            return items;
        }
    }
}

namespace DevExpress.XtraRichEdit.Export
{
    public class HtmlDocumentExporterOptions
    {
        public HtmlDocumentExporterOptions() { ExportRootTag = DevExpress.XtraRichEdit.Export.Html.ExportRootTag.Html; }
        /// <summary>
        /// This setting and DefaultCharacterPropertiesExportToCss are stored but never read by this
        /// stub's HtmlWriter, which honours only ExportRootTag. DevExpress uses both to decide how
        /// CSS is written.
        /// </summary>
        public DevExpress.XtraRichEdit.Export.Html.CssPropertiesExportType CssPropertiesExportType { get; set; }
        public bool DefaultCharacterPropertiesExportToCss { get; set; }
        public DevExpress.XtraRichEdit.Export.Html.ExportRootTag ExportRootTag { get; set; }
    }
}

namespace DevExpress.XtraRichEdit.Export.Html
{
    public enum CssPropertiesExportType { Style, Link, Inline }
    public enum ExportRootTag { Html, Body }
}
