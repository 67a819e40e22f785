/*
 * Runs FillObjectFromSqlDataReader against a server started from a Python script. xunit creates
 * SqlServerStandIn once before the tests of SqlSelectFromDBTests and disposes it after them. It
 * waits until the server's port takes TCP connections and creates an Item table holding a pen row
 * and an ink row with a NULL price. Each test fills a fresh Item through one overload and checks
 * the values.
 */
using System;
using System.Configuration;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using cl;
using Xunit;

// Starts stubs/sqlserver.py on the port of App.config's ConnectionString and makes the table that the tests read.
public class SqlServerStandIn : IDisposable
{
    public readonly string ConnectionString = ConfigurationManager.AppSettings["ConnectionString"];
    readonly Process _server;

    public SqlServerStandIn()
    {
        // DataSource must be host,port: "localhost,1500" gives "1500", and one without a comma
        // throws here.
        string port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
        string script = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sqlserver.py");
        _server = Process.Start("python3", new[] { script, port });
        // Polls up to 101 times, 100 ms apart: at tries 100 the filter fails and the
        // SocketException escapes, so the fixture fails after about ten seconds.
        for (int tries = 0; ; tries++)
        {
            try
            {
                new TcpClient("127.0.0.1", int.Parse(port)).Dispose();
                break;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
        using (SqlConnection conn = new SqlConnection(ConnectionString))
        {
            conn.Open();
            new SqlCommand("CREATE TABLE Item (Name NVARCHAR(20), Qty INT, Price REAL); INSERT INTO Item VALUES ('pen', 2, 1.5), ('ink', 7, NULL)", conn).ExecuteNonQuery();
        }
    }

    public void Dispose()
    {
        // Kill stops the server; Dispose alone would only release the process handle.
        _server.Kill();
        _server.Dispose();
    }
}

public class Item
{
    public string Name { get; set; }
    public int Qty { get; set; }
    public float Price { get; set; } = 9;
    [SqlSelect(false)]
    public string Note { get; set; } = "kept";
}

public class SqlSelectFromDBTests : IClassFixture<SqlServerStandIn>
{
    readonly string _connString;

    public SqlSelectFromDBTests(SqlServerStandIn server)
    {
        _connString = server.ConnectionString;
    }

    static void AssertPen(Item item)
    {
        Assert.Equal("pen", item.Name);
        Assert.Equal(2, item.Qty);
        Assert.Equal(1.5f, item.Price);
        Assert.Equal("kept", item.Note);
    }

    [Fact]
    public void FillsFromConnectionString()
    {
        AssertPen((Item)SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand("SELECT * FROM Item WHERE Name = 'pen'"), _connString));
        Item ink = (Item)SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand("SELECT * FROM Item WHERE Name = 'ink'"), _connString);
        Assert.Equal(7, ink.Qty);
        // Price starts at 9, so 0 shows the NULL column was written as the default, not skipped.
        Assert.Equal(0f, ink.Price);
    }

    [Fact]
    public void FillsFromAppSetting()
    {
        AssertPen((Item)SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand("SELECT * FROM Item WHERE Name = 'pen'")));
    }

    [Fact]
    public void FillsOverOleDb()
    {
        OleDbConnection conn = new OleDbConnection("Provider=SQLOLEDB;" + _connString);
        AssertPen((Item)SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new OleDbCommand("SELECT * FROM Item WHERE Name = 'pen'"), conn));
    }

    [Fact]
    public void PropertyWithoutColumnThrows()
    {
        // Qty has no column here, so each property not marked SqlSelect(false) is expected to need
        // one.
        Assert.Throws<IndexOutOfRangeException>(() => SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand("SELECT Name, Price FROM Item"), _connString));
    }
}
