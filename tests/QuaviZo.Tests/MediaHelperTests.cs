using System.IO;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// The helper's media items as DorvoMex's paste of a media uses them (catalog TVTools on the booking
/// tests' stand-in, the helper made from the options file as the programs make it).
/// </summary>
[Collection("booking stand-in")]
public class MediaHelperTests : IClassFixture<BookingFixture>
{
    readonly BookingFixture f;

    public MediaHelperTests(BookingFixture f1)
    {
        f = f1;
    }

    [Fact]
    public void CopyMediaItem_CopiesTheItemAndItsFileUnderTheLowerCaseAreaFolder()
    {
        var h = new helper(f.dir, f.dir, "log");
        string medias = Path.Combine(f.dir, "medias");
        h.TVT.VideosDir = medias;
        TVToolsLocalDatabase db = h.TVT.tvtEVW;
        MediaItems root = db.createMediaItems(0, 1, 1, 0, "Medias", "Medias", 0, 0);
        MediaItems a = db.createMediaItems(root.compteur, 1, 1, 0, "A", "A", 0, 0);
        MediaItems b = db.createMediaItems(root.compteur, 1, 1, 0, "B", "B", 0, 0);
        MediaItems clip = db.createMediaItems(a.compteur, 1, 0, 0, "clip.mp4", "clip.mp4", 0, 0);
        Directory.CreateDirectory(Path.Combine(medias, "videos", "A"));
        File.WriteAllText(Path.Combine(medias, "videos", "A", "clip.mp4"), "frames");

        MediaItems copy = h.copyMediaItem(b.compteur, clip.compteur, new TVTUser { email = "u@tests", Compteur = 1 });

        Assert.NotNull(copy);
        Assert.Equal(b.compteur, db.getMediaItem(copy.compteur).level);
        Assert.Equal("B\\clip.mp4", h.getFullMediaItemName1(b.compteur, "clip.mp4"));
        Assert.Equal(Path.Combine(medias, "videos", "B", "clip.mp4"), copy.realName);
        Assert.Equal("frames", File.ReadAllText(copy.realName));
    }
}
