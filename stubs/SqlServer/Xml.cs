// Stand-in for SQL Server (not SQL Server): the xml column methods the project's queries call
// (col.value(xpath, type) and col.modify('replace value of ... with ...')), as SQLite functions.
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SqlServerStandIn;

static class Xml
{
    static XObject Noeud(XDocument d, string chemin) =>
        (d.XPathEvaluate(chemin) as IEnumerable<object>)?.OfType<XObject>().FirstOrDefault();

    static string Texte(XObject n) => n switch { XElement e => e.Value, XText t => t.Value, XAttribute a => a.Value, _ => null };

    public static object Valeur(string x, string chemin, string type)
    {
        if (x == null) return null;
        try
        {
            var v = Texte(Noeud(XDocument.Parse(x), chemin));
            if (v == null) return null;
            string t = (type ?? "").ToLowerInvariant();
            // A value that does not convert gives null here, where SQL Server raises a conversion
            // error.
            if (t is "int" or "bigint" or "smallint" or "tinyint" or "bit") return long.Parse(v, CultureInfo.InvariantCulture);
            if (t.StartsWith("float") || t.StartsWith("decimal") || t.StartsWith("numeric") || t == "real") return double.Parse(v, CultureInfo.InvariantCulture);
            return v;
        }
        catch (Exception e) when (e is FormatException or System.Xml.XmlException or XPathException or OverflowException) { return null; }
    }

    public static string Modifier(string x, string chemin, object valeur)
    {
        if (x == null) return null;
        try
        {
            var d = XDocument.Parse(x);
            string v = Convert.ToString(valeur, CultureInfo.InvariantCulture) ?? "";
            switch (Noeud(d, chemin))
            {
                case XElement e: e.Value = v; break;
                case XText t: t.Value = v; break;
                case XAttribute a: a.Value = v; break;
                default: return x;
            }
            return d.ToString(SaveOptions.DisableFormatting);
        }
        catch (Exception e) when (e is System.Xml.XmlException or XPathException) { return x; }
    }
}
