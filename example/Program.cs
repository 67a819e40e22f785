/*
 * Creates a trial key file and checks it and a malformed key with keyAlgo, then rebuilds a two-row
 * Item table on the server named by the ConnectionString app setting. The query, read by
 * reflection from the SqlCommandMethod attribute on SelectItems, fills a fresh Item four ways:
 * from the app setting, a connection string, an open SqlConnection and OLE DB.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using cl;
using Selrelia.KeyAlgo;

class Item
{
    public string Name { get; set; }
    public int Qty { get; set; }
    public float Price { get; set; }
    /// <summary>
    /// Note has no column in the query; the tests expect a SqlSelect(false) property to keep its
    /// initializer through a fill.
    /// </summary>
    [SqlSelect(false)]
    public string Note { get; set; } = "not from the database";

    public override string ToString()
    {
        return "Name=" + Name + " Qty=" + Qty + " Price=" + Price + " Note=" + Note;
    }
}

class Program
{
    [SqlCommandMethod(CommandType.Text, "SELECT Name, Qty, Price FROM Item ORDER BY Qty")]
    static void SelectItems() { }

    static void Main()
    {
        keyAlgo.CreateTrialKey();
        // CreateTrialKey writes this file into the current directory, so it must run before this
        // read.
        Console.WriteLine("trial key valid: " + keyAlgo.IsKeyValid(File.ReadAllText("GeneratePropertyClass.CreateField.lic")));
        Console.WriteLine("mistyped key valid: " + keyAlgo.IsKeyValid("trial:1.2.2026:mistyped"));

        string connString = ConfigurationManager.AppSettings["ConnectionString"];
        SqlConnection conn = new SqlConnection(connString);
        conn.Open();
        new SqlCommand("DROP TABLE IF EXISTS Item; CREATE TABLE Item (Name NVARCHAR(20), Qty INT, Price REAL); " +
            "INSERT INTO Item VALUES ('pen', 1, 1.5), ('book', 2, 12.25)", conn).ExecuteNonQuery();

        // SelectItems is private and static, so without both binding flags GetMethod returns null
        // and the chain throws.
        string query = typeof(Program).GetMethod("SelectItems", BindingFlags.NonPublic | BindingFlags.Static)
            .GetCustomAttribute<SqlCommandMethodAttribute>().CommandText;
        Console.WriteLine("from the app setting:       " + SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand(query)));
        Console.WriteLine("from the connection string: " + SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand(query), connString));
        Console.WriteLine("from an open SqlConnection: " + SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new SqlCommand(query), conn));
        Console.WriteLine("over OLE DB:                " + SqlSelectFromDB.FillObjectFromSqlDataReader(new Item(), new OleDbCommand(query),
            new OleDbConnection("Provider=SQLOLEDB;" + connString)));
    }
}
