/*
 * Checks ConnectDataBase's settings without any server. It covers what both XMLWriter overloads
 * save, read back through XMLReader, and how the constructor and GetConnect behave when the saved
 * status is "false". The assembly attribute runs every test in the assembly one at a time.
 */
using System;
using System.Xml;
using DAL;
using Xunit;

// The tests share Connection.xml in the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsTests
{
    [Fact]
    public void XMLWriterSavesBothKindsOfLogin()
    {
        // The four-argument overload takes server, database and status only, yet still writes
        // username and password nodes, left empty.
        ConnectDataBase.XML.XMLWriter("Connection.xml", @"MAY-CHU\SQLEXPRESS", "BenhVien", "false");
        Assert.Equal("false", new ConnectDataBase().costatus);
        XmlElement config = ConnectDataBase.XML.XMLReader("Connection.xml").DocumentElement;
        Assert.Equal(@"MAY-CHU\SQLEXPRESS", config.SelectSingleNode("servername").InnerText);
        Assert.Equal("BenhVien", config.SelectSingleNode("database").InnerText);
        Assert.Equal("", config.SelectSingleNode("username").InnerText + config.SelectSingleNode("password").InnerText);

        // Spaces, Vietnamese letters and angle brackets must come back unchanged through the XML
        // escaping.
        ConnectDataBase.XML.XMLWriter("Connection.xml", "MAY-CHU", "bác sĩ", "mật <khẩu>", "BenhVien", "false");
        config = ConnectDataBase.XML.XMLReader("Connection.xml").DocumentElement;
        Assert.Equal("bác sĩ", config.SelectSingleNode("username").InnerText);
        Assert.Equal("mật <khẩu>", config.SelectSingleNode("password").InnerText);
    }

    [Fact]
    public void UnconfiguredSettingsLeaveItUnconnectedAndGetConnectBuildsBothStrings()
    {
        ConnectDataBase.XML.XMLWriter("Connection.xml", "MAY-CHU", "BenhVien", "false");
        ConnectDataBase db = new ConnectDataBase();
        // With status "false" the constructor leaves Server null even though a server name was
        // saved.
        Assert.Null(db.Server);
        Assert.Throws<InvalidOperationException>(() => db.LayBangSQL("SELECT 1"));

        db.Server = "MAY-CHU";
        db.Database = "BenhVien";
        db.UserName = "sa";
        db.Password = "123";
        Assert.Equal("Data Source=MAY-CHU;Initial Catalog=BenhVien;User Id=sa;Password=123;", db.GetConnect().ConnectionString);
        db.UserName = "";
        // An empty UserName switches to Windows login: Integrated Security replaces User Id and
        // Password, and the string ends without a semicolon.
        Assert.Equal("Data Source=MAY-CHU;Initial Catalog=BenhVien;Integrated Security=True", db.GetConnect().ConnectionString);
    }
}
