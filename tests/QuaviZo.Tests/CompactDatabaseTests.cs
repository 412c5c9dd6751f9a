using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// The database layer on SQL Server Compact (typeDB 1), as a program wires it: a masterTVTClass and
/// TVToolsLocalDatabase(master, file, who); the schema comes from the code's own
/// updateDatabaseDefinition.
/// </summary>
public class CompactDatabaseTests
{
    /// <summary>
    /// Mirrors the program's wiring: the master is created first because the constructor takes it,
    /// and only then gets the database back through tvtEVW.
    /// </summary>
    static TVToolsLocalDatabase NewDatabase(string file)
    {
        var tvt = new masterTVTClass { typeDB = 1 };
        var db = new TVToolsLocalDatabase(tvt, file, "tests");
        tvt.tvtEVW = db;
        return db;
    }

    // An empty Compact file with the tables updateDatabaseDefinitionCE expects to find,
    // made with the layer's own createTableCE/createFieldCE; then the layer brings it to version 110.
    static TVToolsLocalDatabase CreateDatabase()
    {
        // A fresh GUID name per call, so no two tests share a file and the engine below always
        // creates a new one.
        string file = Path.Combine(Path.GetTempPath(), "tvt-" + Guid.NewGuid().ToString("N") + ".sdf");
        TVToolsLocalDatabase db = NewDatabase(file);
        // The file exists only after this call; the connection opened next needs it.
        new SqlCeEngine(db.myConnectionString).CreateDatabase();
        var c = new SqlCeConnection(db.myConnectionString);
        c.Open();
        // Only the bare tables and the few columns shown here are made; updateDatabaseDefinition
        // adds the rest.
        db.createTableCE(ref c, "databaseVersion", "compteur");
        db.createFieldCE(ref c, "databaseVersion", "version", "INT");
        foreach (string t in new[] { "mainOptions", "usersOptions" })
        {
            db.createTableCE(ref c, t, "compteur");
            db.createFieldCE(ref c, t, "bufMemo1", "NVARCHAR(4000)");
        }
        foreach (string t in new[] { "users", "Companies", "MediaItems", "jobs", "ScheduleLevels" })
            db.createTableCE(ref c, t, "compteur");
        c.Close();
        // A null result means the update to version 110 succeeded. Any other value fails here, not
        // later inside a test.
        Assert.Null(db.updateDatabaseDefinition());
        return db;
    }

    [Fact]
    public void ScheduledJob_RoundTrip()
    {
        TVToolsLocalDatabase db = CreateDatabase();
        var job = new ScheduledJobs { name = "nightly", level = 3, type = 2, beginDate = new DateTime(2026, 1, 2, 3, 4, 0), Param1 = "1,a¤2,b" };
        // The second argument scopes the job; the empty list for 8 at the end shows that reads are
        // filtered by it.
        db.ScheduledJobsAddCE(job, 7);
        Assert.Null(db.error);
        // Add writes the new key back into the object; the update and delete below depend on it.
        Assert.True(job.compteur > 0);

        List<ScheduledJobs> read = db.getScheduledJobsListCE(7);
        ScheduledJobs got = Assert.Single(read);
        Assert.Equal(job.compteur, got.compteur);
        Assert.Equal("nightly", got.name);
        Assert.Equal(3, got.level);
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 0), got.beginDate);
        Assert.Equal("1,a¤2,b", got.Param1);
        Assert.Empty(db.getScheduledJobsListCE(8));

        got.name = "weekly";
        got.recurInterval = 7;
        db.ScheduledJobsUpdateCE(got);
        ScheduledJobs updated = Assert.Single(db.getScheduledJobsListCE(7));
        Assert.Equal("weekly", updated.name);
        Assert.Equal(7, updated.recurInterval);

        db.ScheduledJobsDeleteCE(job.compteur);
        Assert.Empty(db.getScheduledJobsListCE(7));
        Assert.Null(db.error);
    }

    [Fact]
    public void MissingDatabaseFile_IsReportedInError()
    {
        TVToolsLocalDatabase db = NewDatabase(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".sdf"));
        // A missing file gives an empty list rather than an exception, and the message is left in
        // error.
        Assert.Empty(db.getScheduledJobsListCE(7));
        Assert.Contains("cannot be found", db.error);
    }

    [Fact]
    public void MissingServerRow_ReturnsFalseWithError()
    {
        TVToolsLocalDatabase db = CreateDatabase();
        string dtsBase = "x", name = "";
        // On failure the ref output is cleared: dtsBase goes in as "x" and comes back "".
        Assert.False(db.findServeur1CE(42, "2026-01-01", ref dtsBase, ref name));
        Assert.Equal("findServeur1CE error cannot find id=42", db.error);
        Assert.Equal("", dtsBase);
    }
}
