// Stand-in for the DevExpress rich text document model (no registry serves it): only the members
// DorvoMex's controller calls, written from those calls. A document is a plain sequence of characters,
// tabs, line breaks, paragraph ends and inline images; positions handed out follow later edits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace DevExpress.XtraRichEdit.API.Native
{
    [Flags]
    public enum SearchOptions { None = 0, CaseSensitive = 1, WholeWord = 2 }
    public enum ParagraphAlignment { Left, Right, Center, Justify }
    public enum AutoFitBehaviorType { AutoFitToContents, AutoFitToWindow, FixedColumnWidth }

    internal class ImageData
    {
        public byte[] Bytes;
        public SizeF Size;
        public string Uri;
    }

    // One element of the document: a character ('\t' tab, '\v' line break, '\n' paragraph end) or an image.
    internal class Item
    {
        public char Ch;
        public ImageData Img;
        public ParagraphAlignment Align;
        public bool TableRow;
        public bool Bold;

        public char SearchChar { get { return Img != null ? '\uFFFC' : Ch; } }
    }

    public class DocumentPosition
    {
        internal int Offset;
        internal DocumentPosition(int offset) { Offset = offset; }
        public int ToInt() { return Offset; }
        public override string ToString() { return Offset.ToString(); }
    }

    public class DocumentRange
    {
        internal DocumentRange(DocumentPosition start, DocumentPosition end) { Start = start; End = end; }
        public DocumentPosition Start { get; private set; }
        public DocumentPosition End { get; private set; }
        public int Length { get { return End.Offset - Start.Offset; } }
    }

    public class Document
    {
        internal readonly List<Item> Items = new List<Item>();
        readonly List<DocumentPosition> tracked = new List<DocumentPosition>();

        public Document()
        {
            Images = new DocumentImageCollection(this);
            Tables = new TableCollection(this);
            Paragraphs = new ParagraphCollection(this);
        }

        public DocumentImageCollection Images { get; private set; }
        public TableCollection Tables { get; private set; }
        public ParagraphCollection Paragraphs { get; private set; }

        public DocumentRange Range { get { return MakeRange(0, Items.Count); } }

        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub. In DevExpress they suspend document
        /// updates until the matching EndUpdate, so callers must still pair them.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        internal DocumentPosition Track(int offset)
        {
            DocumentPosition p = new DocumentPosition(offset);
            tracked.Add(p);
            return p;
        }

        internal DocumentRange MakeRange(int start, int end)
        {
            return new DocumentRange(Track(start), Track(end));
        }

        internal void InsertItems(int at, List<Item> newItems)
        {
            Items.InsertRange(at, newItems);
            foreach (DocumentPosition p in tracked)
                if (p.Offset > at) p.Offset += newItems.Count;
        }

        internal void RemoveItems(int at, int count)
        {
            if (count <= 0) return;
            Items.RemoveRange(at, count);
            foreach (DocumentPosition p in tracked)
                if (p.Offset > at) p.Offset = Math.Max(at, p.Offset - count);
        }

        internal void Clear()
        {
            RemoveItems(0, Items.Count);
        }

        ParagraphAlignment AlignmentAt(int offset)
        {
            for (int i = offset; i < Items.Count; i++)
                if (Items[i].Img == null && Items[i].Ch == '\n') return Items[i].Align;
            return ParagraphAlignment.Left;
        }

        // Text as the callers give it: "\r\n", "\r" and "\n" are line breaks inside the paragraph.
        internal List<Item> TextItems(string text)
        {
            List<Item> list = new List<Item>();
            if (text == null) return list;
            string t = text.Replace("\r\n", "\v").Replace('\r', '\v').Replace('\n', '\v');
            foreach (char c in t) list.Add(new Item { Ch = c });
            return list;
        }

        public DocumentRange[] FindAll(string textToFind, SearchOptions options, DocumentRange range)
        {
            List<DocumentRange> found = new List<DocumentRange>();
            if (string.IsNullOrEmpty(textToFind)) return found.ToArray();
            StringBuilder sb = new StringBuilder(Items.Count);
            foreach (Item it in Items) sb.Append(it.SearchChar);
            string all = sb.ToString();
            StringComparison cmp = (options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int start = Math.Max(0, range.Start.Offset), end = Math.Min(all.Length, range.End.Offset);
            int i = start;
            while (i <= end - textToFind.Length)
            {
                int k = all.IndexOf(textToFind, i, end - i, cmp);
                if (k < 0) break;
                bool whole = true;
                if ((options & SearchOptions.WholeWord) != 0)
                {
                    whole = (k == 0 || !char.IsLetterOrDigit(all[k - 1]))
                        && (k + textToFind.Length >= all.Length || !char.IsLetterOrDigit(all[k + textToFind.Length]));
                }
                if (whole)
                {
                    found.Add(MakeRange(k, k + textToFind.Length));
                    i = k + textToFind.Length;
                }
                else i = k + 1;
            }
            return found.ToArray();
        }

        public void Replace(DocumentRange range, string text)
        {
            int s = range.Start.Offset;
            RemoveItems(s, range.End.Offset - s);
            InsertItems(s, TextItems(text));
        }

        public DocumentRange InsertText(DocumentPosition pos, string text)
        {
            int s = pos.Offset;
            List<Item> items = TextItems(text);
            InsertItems(s, items);
            return MakeRange(s, s + items.Count);
        }

        public void Delete(DocumentRange range)
        {
            RemoveItems(range.Start.Offset, range.End.Offset - range.Start.Offset);
        }

        internal ParagraphAlignment ParagraphAlignmentAt(int offset) { return AlignmentAt(offset); }
    }

    public class DocumentImage
    {
        readonly ImageData data;
        internal DocumentImage(ImageData data, DocumentRange range) { this.data = data; Range = range; }

        public DocumentRange Range { get; private set; }
        public string Uri { get { return data.Uri ?? ""; } }
        public SizeF Size
        {
            get { return data.Size; }
            set { data.Size = value; }
        }
    }

    public class ReadOnlyDocumentImageCollection : IEnumerable<DocumentImage>
    {
        readonly List<DocumentImage> images;
        internal ReadOnlyDocumentImageCollection(List<DocumentImage> images) { this.images = images; }
        public int Count { get { return images.Count; } }
        public DocumentImage this[int index] { get { return images[index]; } }
        public IEnumerator<DocumentImage> GetEnumerator() { return images.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return images.GetEnumerator(); }
    }

    public class DocumentImageSource
    {
        internal ImageData Data;

        // uri: a local file or an http(s) address; the size is the picture's own, in points.
        public static DocumentImageSource FromUri(string uri, DevExpress.XtraRichEdit.RichEditDocumentServer server)
        {
            byte[] bytes;
            Uri u;
            if (System.Uri.TryCreate(uri, UriKind.Absolute, out u) && (u.Scheme == "http" || u.Scheme == "https"))
            {
                using (WebClient wc = new WebClient()) bytes = wc.DownloadData(u);
            }
            else bytes = File.ReadAllBytes(uri);
            return new DocumentImageSource { Data = new ImageData { Bytes = bytes, Size = SizeOf(bytes), Uri = uri } };
        }

        internal static SizeF SizeOf(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            using (Image img = Image.FromStream(ms))
            {
                float dx = img.HorizontalResolution > 0 ? img.HorizontalResolution : 96;
                float dy = img.VerticalResolution > 0 ? img.VerticalResolution : 96;
                return new SizeF(img.Width * 72f / dx, img.Height * 72f / dy);
            }
        }
    }

    public class DocumentImageCollection
    {
        readonly Document doc;
        internal DocumentImageCollection(Document doc) { this.doc = doc; }

        public ReadOnlyDocumentImageCollection Get(DocumentRange range)
        {
            List<DocumentImage> list = new List<DocumentImage>();
            for (int i = range.Start.Offset; i < range.End.Offset && i < doc.Items.Count; i++)
                if (doc.Items[i].Img != null) list.Add(new DocumentImage(doc.Items[i].Img, doc.MakeRange(i, i + 1)));
            return new ReadOnlyDocumentImageCollection(list);
        }

        public DocumentImage Insert(DocumentPosition pos, DocumentImageSource source)
        {
            int s = pos.Offset;
            ImageData data = new ImageData { Bytes = source.Data.Bytes, Size = source.Data.Size, Uri = source.Data.Uri };
            doc.InsertItems(s, new List<Item> { new Item { Img = data } });
            return new DocumentImage(data, doc.MakeRange(s, s + 1));
        }
    }

    public class TableCell
    {
        internal TableCell(DocumentRange range) { Range = range; }
        public DocumentRange Range { get; private set; }
    }

    public class TableRow
    {
        internal TableRow(DocumentRange range) { Range = range; }
        public DocumentRange Range { get; private set; }
    }

    // A table is one paragraph per row, its cells parted by tabs.
    public class Table
    {
        readonly TableCell[,] cells;
        readonly TableRow firstRow;
        internal Table(TableCell[,] cells, TableRow firstRow) { this.cells = cells; this.firstRow = firstRow; }

        public TableCell this[int row, int column] { get { return cells[row, column]; } }
        public TableRow FirstRow { get { return firstRow; } }
        /// <summary>
        /// Both methods are empty here. DevExpress uses this pair to batch table changes until
        /// EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public class TableCollection
    {
        readonly Document doc;
        internal TableCollection(Document doc) { this.doc = doc; }

        public Table Create(DocumentPosition pos, int rowCount, int columnCount, AutoFitBehaviorType autoFitBehavior)
        {
            int at = pos.Offset;
            List<Item> items = new List<Item>();
            ParagraphAlignment align = doc.ParagraphAlignmentAt(at);
            if (at > 0 && !(doc.Items[at - 1].Img == null && doc.Items[at - 1].Ch == '\n'))
                items.Add(new Item { Ch = '\n', Align = align });
            int[,] starts = new int[rowCount, columnCount];
            int[] rowEnds = new int[rowCount];
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < columnCount; c++)
                {
                    starts[r, c] = at + items.Count;
                    if (c < columnCount - 1) items.Add(new Item { Ch = '\t' });
                }
                items.Add(new Item { Ch = '\n', TableRow = true });
                rowEnds[r] = at + items.Count;
            }
            doc.InsertItems(at, items);
            TableCell[,] cells = new TableCell[rowCount, columnCount];
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < columnCount; c++)
                    cells[r, c] = new TableCell(doc.MakeRange(starts[r, c], starts[r, c]));
            TableRow first = new TableRow(doc.MakeRange(starts[0, 0], rowEnds[0]));
            return new Table(cells, first);
        }
    }

    public class Paragraph
    {
        readonly Item end;
        internal Paragraph(Item end) { this.end = end; }
        public ParagraphAlignment Alignment
        {
            get { return end.Align; }
            set { end.Align = value; }
        }
    }

    public class ParagraphCollection
    {
        readonly Document doc;
        internal ParagraphCollection(Document doc) { this.doc = doc; }

        // The paragraphs that the range touches.
        public IEnumerable<Paragraph> Get(DocumentRange range)
        {
            List<Paragraph> list = new List<Paragraph>();
            for (int i = range.Start.Offset; i < doc.Items.Count; i++)
            {
                Item it = doc.Items[i];
                if (it.Img != null || it.Ch != '\n') continue;
                list.Add(new Paragraph(it));
                if (i + 1 >= range.End.Offset) break;
            }
            return list;
        }
    }
}
