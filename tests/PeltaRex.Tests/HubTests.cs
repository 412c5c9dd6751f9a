using System.Net.WebSockets;
using System.Text;
using System.Xml.Linq;
using QuaviZo.sources;
using static PeltaRex.Tests.HubFixture;

namespace PeltaRex.Tests;

/// <summary>
/// All tests share one hub. Distinct socket ids and group names keep them apart.
/// </summary>
public class HubTests(HubFixture hub) : IClassFixture<HubFixture>
{
    [Fact]
    public async Task CommandFromMasterReachesSlave()
    {
        using var master = await hub.Open(11);
        using var slave = await hub.Open(12);
        // The first login into a group answers msg "1"; the next one into the same group answers
        // "0".
        await Send(master, "{\"cmd\":0,\"id\":11,\"groupName\":\"g1\"}");
        Assert.Equal("{\"cmd\":5,\"msg\":\"1\"}", await Receive(master));
        await Send(slave, "{\"cmd\":0,\"id\":12,\"groupName\":\"g1\"}");
        Assert.Equal("{\"cmd\":5,\"msg\":\"0\"}", await Receive(slave));

        // Command 104 from the "1" side reaches the other member as 105 with the same msg, and the
        // sender then gets 112 with "1".
        await Send(master, "{\"cmd\":104,\"id\":11,\"groupName\":\"g1\",\"msg\":\"play\"}");
        Assert.Equal("{\"cmd\":105,\"msg\":\"play\"}", await Receive(slave));
        Assert.Equal("{\"cmd\":112,\"msg\":\"1\"}", await Receive(master));
    }

    [Fact]
    public async Task SyncSentWhenWholeGroupReady()
    {
        using var master = await hub.Open(21);
        using var slave = await hub.Open(22);
        await Send(master, "{\"cmd\":0,\"id\":21,\"groupName\":\"g2\"}");
        await Receive(master);
        await Send(slave, "{\"cmd\":0,\"id\":22,\"groupName\":\"g2\"}");
        await Receive(slave);

        // Command 3 goes to both members only after each has sent command 4.
        await Send(master, "{\"cmd\":4,\"msg\":\"200\"}");
        await Send(slave, "{\"cmd\":4,\"msg\":\"200\"}");
        Assert.Equal("{\"cmd\":3,\"msg\":\"1\"}", await Receive(master));
        Assert.Equal("{\"cmd\":3,\"msg\":\"1\"}", await Receive(slave));
    }

    [Fact]
    public async Task PongAnsweredAndUnknownCommandNot()
    {
        using var c = await hub.Open(31);
        // Messages are answered in order, so if the first reply is the pong to command 2, then
        // command 999 got no answer.
        await Send(c, "{\"cmd\":999}");
        await Send(c, "{\"cmd\":2}");
        Assert.Equal("{\"cmd\":1}", await Receive(c));
    }

    [Fact]
    public async Task LoginWithoutGroupRefusedAndClosed()
    {
        using var c = await hub.Open(41);
        await Send(c, "{\"cmd\":0,\"id\":41}");
        // A login without groupName gets command 255 with the reason, and then the socket is
        // closed.
        Assert.Equal("{\"cmd\":255,\"failed\":0,\"msg\":\"groupName is Missing\"}", await Receive(c));
        Assert.Equal("closed", await Receive(c));
    }

    /// <summary>"TVT", command 1, name length, the name at 10, the file from 255.</summary>
    private static byte[] Upload(string name, byte[] file)
    {
        // The header is 255 bytes, so with the name at 10 it can hold 245 bytes. Byte 4 holds the
        // length, for example "shot.png" gives 8. Bytes 5–9 stay zero.
        var message = new byte[255 + file.Length];
        Encoding.ASCII.GetBytes("TVT").CopyTo(message, 0);
        message[3] = 1;
        message[4] = (byte)name.Length;
        Encoding.ASCII.GetBytes(name).CopyTo(message, 10);
        file.CopyTo(message, 255);
        return message;
    }

    [Fact]
    public async Task PngUploadLandsInMediasDir()
    {
        byte[] png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3];
        using var c = await hub.Open(51);
        await c.SendAsync(Upload("shot.png", png), WebSocketMessageType.Binary, true, default);
        // This name points outside the media folder; the last assert checks nothing was written
        // there.
        await c.SendAsync(Upload("../out.png", png), WebSocketMessageType.Binary, true, default);
        // The uploads are checked only once the ping's pong has arrived after them.
        await Send(c, "{\"cmd\":2}");
        await Receive(c);

        Assert.Equal(png, File.ReadAllBytes(Path.Combine(hub.MediasDir, "shot.png")));
        Assert.False(File.Exists(Path.Combine(hub.MediasDir, "..", "out.png")));
    }

    [Fact]
    public async Task JpgUploadLandsInMediasDir()
    {
        byte[] jpg = [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3];
        using var c = await hub.Open(52);
        await c.SendAsync(Upload("photo.jpg", jpg), WebSocketMessageType.Binary, true, default);
        await Send(c, "{\"cmd\":2}");
        await Receive(c);

        Assert.Equal(jpg, File.ReadAllBytes(Path.Combine(hub.MediasDir, "photo.jpg")));
    }

    /// <summary>The answer to a booking command: "FromNV:" + commandWS whose s1 is the GeneralParams.</summary>
    private static XElement BookingAnswer(string message)
    {
        Assert.StartsWith("FromNV:", message);
        // The code drops "FromNV:" (7 characters) and any BOM. s1 holds the base64 of a second XML
        // document.
        string s1 = XDocument.Parse(message.Substring(7).TrimStart('\uFEFF')).Root!.Element("s1")!.Value;
        return XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(s1)).TrimStart('\uFEFF')).Root!;
    }

    [Fact]
    public async Task RoomLookedUpByBookingCommand()
    {
        using var c = await hub.Open(61);
        // The msg fields are split by '¤': "1", the room id, "x", then the channel. No room 8 was
        // added here.
        await Send(c, "{\"cmd\":200,\"id\":61,\"msg\":\"1¤8¤x¤0\"}");
        XElement missing = BookingAnswer(await Receive(c));
        Assert.Equal("1", missing.Element("var1")!.Value);
        Assert.EndsWith("not found on server", missing.Element("command1")!.Value);


        // a channel: the booking engine looks the room up (new bookingSystem(dir, log, 1).findRoom)
        Room room = hub.AddRoom("hub room");
        await Send(c, "{\"cmd\":200,\"id\":61,\"msg\":\"1¤" + room.id + "¤x¤3\"}");
        XElement engine = BookingAnswer(await Receive(c));
        Assert.Equal("0", engine.Element("var1")!.Value);
        await Send(c, "{\"cmd\":200,\"id\":61,\"msg\":\"1¤987654¤x¤3\"}");
        Assert.Equal("cannot find room id=987654", BookingAnswer(await Receive(c)).Element("command1")!.Value);
    }

    [Fact]
    public async Task RoomSyncedOnChannel1_IsBoundOnChannel0_AndCheckedInOnChannel7()
    {
        Room room = hub.AddRoom("synced room", "Standup", "Planning");   // an Exchange room
        using var c = await hub.Open(71);
        await Send(c, "{\"cmd\":0,\"id\":71,\"groupName\":\"g7\"}");
        await Receive(c);

        // Channel 1 writes misc/booking/<id>.xml under TVToolsDir. The file is read now, before
        // the next commands.
        await Send(c, "{\"cmd\":200,\"id\":71,\"msg\":\"1¤" + room.id + "¤x¤1\"}");
        Assert.Equal("0", BookingAnswer(await Receive(c)).Element("var1")!.Value);
        string booking = File.ReadAllText(Path.Combine(hub.TVToolsDir, "misc", "booking", room.id + ".xml"));
        await Send(c, "{\"cmd\":200,\"id\":71,\"msg\":\"1¤" + room.id + "¤x¤0\"}");
        XElement bound = BookingAnswer(await Receive(c));
        // A fifth field on channel 7 is written into <id>_confirmed.xml.
        await Send(c, "{\"cmd\":200,\"id\":71,\"msg\":\"1¤" + room.id + "¤x¤7¤meeting-71\"}");
        await Receive(c);

        Assert.Contains("Standup", booking);
        Assert.Contains("Planning", booking);
        Assert.Equal("0", bound.Element("var1")!.Value);
        Assert.Contains("meeting-71", File.ReadAllText(Path.Combine(hub.TVToolsDir, "misc", "booking", room.id + "_confirmed.xml")));
    }
}
