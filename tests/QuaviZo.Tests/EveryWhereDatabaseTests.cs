/*
 * Exercises TVToolsEveryWhereDatabase against the SQL Server whose address comes from TDS_STANDIN.
 * The tests cover company creation and login, key lookup, device registration and its schedule
 * level, and device state storage and listing, and they round-trip company options through
 * TVToolsLocalDatabase. Each test opens its own connection through Open and takes names or ids
 * from a GUID or Random, so repeated runs on the same database do not collide on rows. Most
 * failures are reported through a ref error string or the db.error field, which the tests assert
 * stays null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using everyWhereDatabase;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// The everyWhere registry on the SQL Server stand-in named by TDS_STANDIN (.ci/run starts it with
/// QuaviZo/schema.sql), built as DorvoMex builds it: five arguments (server, typeDB 2, sqlOptions,
/// sqlPrefix, ref error), then ok = 1.
/// </summary>
public class EveryWhereDatabaseTests
{
    static TVToolsEveryWhereDatabase Open()
    {
        string server = Environment.GetEnvironmentVariable("TDS_STANDIN");
        // An empty value is treated the same as an unset one.
        if (string.IsNullOrEmpty(server))
            throw new InvalidOperationException("TDS_STANDIN is not set: start the SQL Server stand-in (stubs/SqlServer/start.sh, as .ci/run does) with QuaviZo/schema.sql");
        string error = null;
        var db = new TVToolsEveryWhereDatabase(server, 2, "User Id=sa;Password=x;Encrypt=False", "", ref error);
        db.ok = 1;
        return db;
    }

    [Fact]
    public void NewCompany_GetsItsKey_AndLogsIn()
    {
        TVToolsEveryWhereDatabase db = Open();
        // Ten characters of a fresh GUID make the name unique per run, for example "co3f9a1b2c4d".
        string name = "co" + Guid.NewGuid().ToString("N").Substring(0, 10);
        string error = null;

        // The reply is expected as "ok:" followed by the new id, so "ok:42" yields 42 after the
        // three-character prefix is cut off.
        string res = db.sendCommandDatabase("1!0!" + name + "!secret", ref error);
        Assert.Null(error);
        Assert.StartsWith("ok:", res);
        int id = int.Parse(res.Substring(3));

        // The error from changeKey is not asserted here; the searchKey check below is what proves
        // the key was stored.
        db.changeKey(id, "KEY-" + name, ref error);

        Assert.Equal("KEY-" + name, db.searchKey(id, ref error));
        // Connect takes the password first, then the company name, and answers with the company id
        // as text.
        Assert.Equal(id.ToString(), db.Connect("secret", name, ref error));
        Assert.Null(error);
    }

    [Fact]
    public void UnknownCompany_HasNoKey_AndCannotLogIn()
    {
        TVToolsEveryWhereDatabase db = Open();
        string error = null;

        // int.MaxValue serves as an id no created company has. Both lookups report "not found" as
        // the string "0", and error stays null.
        Assert.Equal("0", db.searchKey(int.MaxValue, ref error));
        Assert.Equal("0", db.Connect("wrong", "no such company " + Guid.NewGuid(), ref error));
        Assert.Null(error);
    }

    [Fact]
    public void KnownDeviceWithoutScheduleLevel_KeepsTheLevelItConnectsWith()
    {
        TVToolsEveryWhereDatabase db = Open();
        string name = "pc" + Guid.NewGuid().ToString("N").Substring(0, 10);
        string error = null;
        bool mustSetIP = false;
        int level = 0;
        string scheduleLevel = "";
        // The first call registers the new device, and any id other than "0" means it was found or
        // created. scheduleLevel and level are ref so later calls can write values back into them.
        string id = db.findDevice(1, name, "code-" + name, "", "", "", ref scheduleLevel, int.MaxValue, "", ref mustSetIP, ref level, "", "", "", ref error);
        Assert.Null(error);
        Assert.NotEqual("0", id);

        scheduleLevel = "hall";
        // This call stores "hall" as the schedule level of the same device.
        db.findDevice(1, name, "code-" + name, "", "", "", ref scheduleLevel, int.MaxValue, "", ref mustSetIP, ref level, "", "", "", ref error);
        scheduleLevel = "";
        // With an empty level passed in, findDevice is expected to write the stored "hall" back
        // into scheduleLevel.
        db.findDevice(1, name, "code-" + name, "", "", "", ref scheduleLevel, int.MaxValue, "", ref mustSetIP, ref level, "", "", "", ref error);

        Assert.Null(error);
        Assert.Equal("hall", scheduleLevel);
    }

    [Fact]
    public void DeviceState_IsStored_ThenListedWithItsDelay()
    {
        TVToolsEveryWhereDatabase db = Open();
        // A random id from 1000000 up keeps this row apart from other runs' rows.
        int deviceId = new Random().Next(1000000, int.MaxValue);
        var state = new DeviceState
        {
            DeviceId = deviceId,
            CompanyId = 1,
            CurrentState = "playing",
            ErrorState = "",
            DownloadState = "50%",
            LastUpdateTime = DateTime.UtcNow,
            StartTime = DateTime.UtcNow.AddMinutes(-2)
        };
        db.UpdateDeviceStateSQL(state, 1);
        state.DownloadState = "100%";
        // The second write reuses the same DeviceId. Assert.Single below fails if it added a row
        // instead of updating the first one.
        db.UpdateDeviceStateSQL(state, 1);

        List<PlayerPCState> states = db.GetAllDeviceStatesSQL();

        PlayerPCState p = Assert.Single(states, s => s.id == deviceId);
        Assert.Equal("playing", p.state);
        Assert.Equal("100%", p.stateD);
        // StartTime two minutes back gives an elapsed time of about 120, which the 110 to 600
        // range brackets with room for a slow run.
        Assert.InRange(p.delay, 110, 600);
    }

    [Fact]
    public void CompanyOptions_OnSqlServer_AreSaved_ThenLoadedBack()
    {
        // typeDB 2 is the same value Open passes.
        var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
        var db = new TVToolsLocalDatabase(tvt, Environment.GetEnvironmentVariable("TDS_STANDIN"), "tests");
        // The database is handed back into the object it was built from, so each one refers to the
        // other.
        tvt.tvtEVW = db;
        // the core's mainOptions (catalog TVTools) with the registry's columns (QuaviZo/schema.sql)
        using (var c = new SqlConnection(db.myConnectionString))
        {
            c.Open();
            // Creates mainOptions only when it is absent, with 30 pairs of bufSXn NVARCHAR(255)
            // and bufVXn INT columns.
            new SqlCommand("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='mainOptions') CREATE TABLE mainOptions (company_ID INT, tvtoolsLocalDir NVARCHAR(50), bufMemo1 NVARCHAR(255), bufMemo2 NVARCHAR(255)"
                + string.Concat(Enumerable.Range(1, 30).Select(i => ", bufSX" + i + " NVARCHAR(255), bufVX" + i + " INT")) + ");", c).ExecuteNonQuery();
        }
        int company = new Random().Next(1000000, int.MaxValue);
        var o = new TVTOptionsEVW { tvtoolsLocalDir = "tvtools" };
        // One array slot is set, so the round trip checks an indexed value as well as a plain
        // field.
        o.bufSX[10] = "http://127.0.0.1/medias";
        db.sauveOptions(o, company);
        // These option calls report failure through db.error, not through a ref parameter.
        Assert.Null(db.error);

        TVTOptionsEVW read = db.chargeOptions(company, false);
        Assert.Null(db.error);
        Assert.Equal("tvtools", read.tvtoolsLocalDir);
        Assert.Equal("http://127.0.0.1/medias", read.bufSX[10]);
    }
}
