using System.IO;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// TVToolsCode.chargeEmission reads a show file: an "$EMIS,len" header block, then "$PAGE,len"
/// blocks each followed by its "$OBJT,len" objects; every other line is "$TAG,value".
/// </summary>
public class StructuresTests
{
    // "$TAG,len" then the block; len counts the block's chars from the start of the next line.
    static string Block(string tag, string body) => "$" + tag + "," + body.Length + "\r\n" + body;

    static Design Load(string text, ref string error)
    {
        // GetTempFileName creates an empty file; it is overwritten and then deleted in finally,
        // even when loading throws.
        string name = Path.GetTempFileName();
        try
        {
            File.WriteAllText(name, text);
            return TVToolsCode.chargeEmission(name, ref error);
        }
        finally
        {
            File.Delete(name);
        }
    }

    [Fact]
    public void ChargeEmission_ReadsHeaderPagesAndSkipsObjects()
    {
        // Block lengths count \r\n as two chars. $ZZZZ must be ignored, and the $OBJT block must
        // be skipped without ending its page.
        string text =
            Block("EMIS",
                "$VERS,3.2\r\n$ALIA,Accueil\r\n$DURE,120\r\n$NPAG,2\r\n$PDDE,01/01/2024*5;\r\n" +
                "$RESX,1920\r\n$RESY,1080\r\n$VA18,Bienvenue\r\n$ZZZZ,unknown tag\r\n") +
            Block("PAGE",
                "$NOBJ,1\r\n$PTEM,10\r\n$PEAN,fondu\r\n$PRCL,255\r\n$VAR1,30\r\n$VAR2,page2\r\n$VA14,Titre\r\n") +
            Block("OBJT", "$ONUM,7\r\n$OTYP,3\r\n") +
            Block("PAGE", "$NOBJ,0\r\n$PVIS,1\r\n$VA12,2\r\n");
        string error = "";

        Design d = Load(text, ref error);

        Assert.Equal("", error);
        Assert.Equal("3.2", d.Version);
        Assert.Equal("Accueil", d.Alias);
        Assert.Equal(120, d.Duree);
        Assert.Equal(2, d.nbrePage);
        // The day condition's count comes after "*" in $PDDE.
        Assert.Equal(5, d.condJ);
        Assert.Equal(1920, d.resx);
        Assert.Equal(1080, d.resy);
        Assert.Equal("Bienvenue", d.frontDeskTitle);
        Assert.Equal(2, d.lp.Count);
        PageTVT p = d.lp[0];
        Assert.Equal(10, p.myTemps);
        Assert.Equal("fondu", p.effetAppName);
        Assert.Equal(255, p.RColor);
        Assert.Equal(30, p.dureePage);
        // $VAR2 is stored as the first entry of JouePage.
        Assert.Equal("page2", p.JouePage[0]);
        Assert.Equal("Titre", p.nomPage);
        Assert.Equal(1, d.lp[1].visible);
        Assert.Equal(2, d.lp[1].echelle);
    }

    [Fact]
    public void ChargeEmission_SkipsTagLineWithoutComma()
    {
        string error = "";

        // The comma-less line is skipped: Alias stays null, and the load still reads $DURE after
        // it.
        Design d = Load(Block("EMIS", "$ALIA;Accueil\r\n$DURE,60\r\n"), ref error);

        Assert.Equal("", error);
        Assert.Null(d.Alias);
        Assert.Equal(60, d.Duree);
        Assert.Empty(d.lp);
    }

    [Fact]
    public void ChargeEmission_BadDayConditionEndsLoadWithError()
    {
        string error = "";

        // A non-numeric count after "*" stops the load: Alias, read before it, is kept, and $DURE,
        // after it, is never read.
        Design d = Load(Block("EMIS", "$ALIA,Accueil\r\n$PDDE,01/01/2024*x;\r\n$DURE,60\r\n"), ref error);

        Assert.NotEqual("", error);
        Assert.Equal("Accueil", d.Alias);
        Assert.Equal(0, d.Duree);
    }

    [Fact]
    public void ChargeEmission_ReadsLastLineWithoutNewline()
    {
        string error = "";

        // Each order leaves a different tag on the last, unterminated line, and both must still be
        // read.
        Design d = Load(Block("EMIS", "$DURE,60\r\n$ALIA,Accueil"), ref error);
        Design n = Load(Block("EMIS", "$ALIA,Accueil\r\n$DURE,60"), ref error);

        Assert.Equal("", error);
        Assert.Equal("Accueil", d.Alias);
        Assert.Equal(60, n.Duree);
    }
}
