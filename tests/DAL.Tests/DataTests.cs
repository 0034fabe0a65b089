using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DAL;
using Xunit;

/// <summary>
/// Starts the SQL Server stand-in on a free port with a fresh SQLite file, saves its settings and connects as a program would.
/// </summary>
public class ServerFixture : IDisposable
{
    public readonly string Address;
    public readonly ConnectDataBase Db;
    readonly string file = Path.GetTempFileName();
    readonly Process server;

    public ServerFixture()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        Address = "localhost," + port;
        free.Stop();
        string build = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
        // The build name is the folder above the test output folder, so the stub comes from the
        // same configuration. The path climbs five folders to reach the one holding stubs.
        string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SqlServer/bin/" + build + "/net10.0/SqlServer.dll");
        server = Process.Start(new ProcessStartInfo("dotnet", "\"" + stub + "\" " + port + " \"" + file + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // Blocks until the stub prints its Listening line, so the connection below isn't tried
        // before the port is open.
        server.StandardOutput.ReadLine();

        ConnectDataBase.XML.XMLWriter("Connection.xml", Address, "sa", "secret", "Hospital", "true");
        Db = new ConnectDataBase();
        Db.ThucThiSQL("CREATE TABLE BenhNhan (ID INT IDENTITY(1,1) PRIMARY KEY, Ten NVARCHAR(50), Tuoi INT)");
        // The second row gets ID 2 and a NULL age, which LayBangSQLReturnsRowsAndLetsErrorsThrough
        // reads back.
        Db.ThucThiSQL("INSERT INTO BenhNhan (Ten, Tuoi) VALUES (N'Nguyễn Văn An', 34), (N'Trần Thị Bình', NULL)");
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
        File.Delete(file);
    }
}

public class DataTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture server;
    readonly ConnectDataBase db;

    public DataTests(ServerFixture server)
    {
        this.server = server;
        db = server.Db;
    }

    [Fact]
    public void ConstructorReadsSavedLoginAndConnects()
    {
        // saved again: the settings tests may have written Connection.xml since the fixture did
        ConnectDataBase.XML.XMLWriter("Connection.xml", server.Address, "sa", "secret", "Hospital", "true");
        ConnectDataBase connected = new ConnectDataBase();
        // The writer's argument order is server, user, password, database, status, as this pairing
        // of saved values to properties shows.
        Assert.Equal(new[] { "true", server.Address, "Hospital", "sa", "secret" },
            new[] { connected.costatus, connected.Server, connected.Database, connected.UserName, connected.Password });
        using (SqlConnection connection = connected.GetConnect())
        {
            connection.Open();
        }
    }

    [Fact]
    public void LayBangSQLReturnsRowsAndLetsErrorsThrough()
    {
        // ID <= 2 keeps only the seeded rows, since ThucThiScalarReturnsNewID may already have
        // added more.
        DataTable table = db.LayBangSQL("SELECT Ten, Tuoi FROM BenhNhan WHERE ID <= 2 ORDER BY ID");
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("Nguyễn Văn An", table.Rows[0]["Ten"]);
        Assert.Equal(DBNull.Value, table.Rows[1]["Tuoi"]);
        Assert.Throws<SqlException>(() => db.LayBangSQL("SELECT * FROM KhongCo"));
    }

    [Fact]
    public void ThucThiSQLSaysWhetherRowsWereAffected()
    {
        Assert.True(db.ThucThiSQL("UPDATE BenhNhan SET Tuoi = 35 WHERE Ten = N'Nguyễn Văn An'"));
        // No row has ID 999, so zero rows change and the method gives false.
        Assert.False(db.ThucThiSQL("UPDATE BenhNhan SET Tuoi = 35 WHERE ID = 999"));
    }

    [Fact]
    public void ThucThiScalarReturnsNewID()
    {
        int id = db.ThucThiScalar("INSERT INTO BenhNhan (Ten, Tuoi) VALUES (N'Lê Văn Cường', 60); SELECT SCOPE_IDENTITY()");
        Assert.Equal("Lê Văn Cường", db.LayBangSQL("SELECT Ten FROM BenhNhan WHERE ID = " + id).Rows[0]["Ten"]);
    }

    [Fact]
    public void KiemTraTonTaiFindsOnlyHeldValues()
    {
        Assert.True(db.KiemTraTonTai("BenhNhan", "Ten", "Trần Thị Bình"));
        // A leading part of a stored name does not count as a match.
        Assert.False(db.KiemTraTonTai("BenhNhan", "Ten", "Trần Thị"));
    }

    [Fact]
    public void GetLastIDReturnsHighestValue()
    {
        // more calls than the connection pool holds (100): each closes the connection the one before opened
        for (int i = 0; i < 101; i++)
        {
            // Ten is text, so the highest value is decided by character order: T comes after N and
            // L, which keeps Trần Thị Bình highest even after another test inserts Lê Văn Cường.
            Assert.Equal("Trần Thị Bình", db.GetLastID("BenhNhan", "Ten"));
        }
        db.ThucThiSQL("CREATE TABLE Trong (ID INT)");
        // A table with no rows gives an empty string rather than null.
        Assert.Equal("", db.GetLastID("Trong", "ID"));
    }
}
