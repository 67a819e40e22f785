// Stand-in for the OLE DB provider for SQL Server (System.Data.OleDb works on Windows only):
// it drops the Provider part of the connection string and hands the rest on to System.Data.SqlClient.
using System.Data.Common;
using System.Data.SqlClient;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqlConnection Sql;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            builder.Remove("Provider");
            Sql = new SqlConnection(builder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Sql.State; }
        }

        public void Open()
        {
            Sql.Open();
        }

        public void Close()
        {
            Sql.Close();
        }
    }

    public class OleDbCommand
    {
        public string CommandText;
        public OleDbConnection Connection;

        public OleDbCommand(string commandText)
        {
            CommandText = commandText;
        }

        public OleDbDataReader ExecuteReader()
        {
            // With no Connection set this throws NullReferenceException, where the real
            // OleDbCommand throws InvalidOperationException.
            return new OleDbDataReader(new SqlCommand(CommandText, Connection.Sql).ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        private SqlDataReader _reader;

        internal OleDbDataReader(SqlDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public object this[string name]
        {
            get { return _reader[name]; }
        }
    }
}
