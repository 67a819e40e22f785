/*
 * Fills an object's public properties from query rows through reflection, matching each property
 * name to a reader column of the same name. One overload takes an OleDb command and connection,
 * another a SqlClient command and connection. The remaining two build a SqlConnection, from
 * appSettings or from a given string, and delegate to the SqlClient version. Each row writes into
 * the same object, and properties tagged SqlSelect(false) are skipped.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;
using System.Reflection;


namespace cl
{
    public class SqlSelectFromDB
    {
        public static object FillObjectFromSqlDataReader(object obj, OleDbCommand cmd, OleDbConnection conn)
        {
            Type objType = obj.GetType();

            cmd.Connection = conn;

            // Opens the connection only if it is not already open, but it is closed at the end
            // even when the caller passed it in open.
            if (conn.State != ConnectionState.Open) conn.Open();
            OleDbDataReader reader = cmd.ExecuteReader();

            // Every row overwrites the same object, so with several rows the last row's values
            // remain; with no rows the object comes back unchanged.
            while (reader.Read())
            {
                PropertyInfo[] m_info = objType.GetProperties();
                foreach (PropertyInfo m in m_info)
                {
                    // A property without a SqlSelect attribute defaults to being read.
                    SqlSelectAttribute sqlSelect = new SqlSelectAttribute(true);

                    object[] attrs = m.GetCustomAttributes(typeof(SqlSelectAttribute), true);
                    if (attrs.Length > 0) sqlSelect = (SqlSelectAttribute)attrs[0];
                    if (sqlSelect.Select == true)
                    {
                        // The reader needs a column named like every selected property; a missing
                        // column throws here, outside the try below.
                        object value = reader[m.Name];
                        switch (m.PropertyType.ToString())
                        {
                            case "System.Single":
                                float flt = 0;
                                // Single properties parse the column's text with the current
                                // culture, so "3.5" gives 3.5f; empty text, as DBNull gives,
                                // leaves 0.
                                if (!String.IsNullOrEmpty(reader[m.Name].ToString())) flt = float.Parse(reader[m.Name].ToString());
                                objType.GetProperty(m.Name).SetValue(obj, flt, null);
                                break;

                            default:
                                try
                                {
                                    // Other types get the raw column value; if SetValue rejects
                                    // it, for example on a type mismatch, the error is swallowed
                                    // and the property keeps its old value.
                                    objType.GetProperty(m.Name).SetValue(obj, value, null);
                                }
                                catch { }
                                break;
                        }

                    }
                }
            }
            if (conn.State == ConnectionState.Open) conn.Close();
            return obj;
        }

        /// <summary>
        /// Same steps as the OleDb overload, using SqlClient types.
        /// </summary>
        public static object FillObjectFromSqlDataReader(object obj, SqlCommand cmd, SqlConnection conn)
        {
            Type objType = obj.GetType();

            cmd.Connection = conn;

            if (conn.State != ConnectionState.Open) conn.Open();
            SqlDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                PropertyInfo[] m_info = objType.GetProperties();
                foreach (PropertyInfo m in m_info)
                {
                    SqlSelectAttribute sqlSelect = new SqlSelectAttribute(true);

                    object[] attrs = m.GetCustomAttributes(typeof(SqlSelectAttribute), true);
                    if (attrs.Length > 0) sqlSelect = (SqlSelectAttribute)attrs[0];
                    if (sqlSelect.Select == true)
                    {
                        object value = reader[m.Name];
                        switch (m.PropertyType.ToString())
                        {
                            case "System.Single":
                                float flt = 0;
                                if (!String.IsNullOrEmpty(reader[m.Name].ToString())) flt = float.Parse(reader[m.Name].ToString());
                                objType.GetProperty(m.Name).SetValue(obj, flt, null);
                                break;

                            default:
                                try
                                {
                                    objType.GetProperty(m.Name).SetValue(obj, value, null);
                                }
                                catch { }
                                break;
                        }

                    }
                }
            }
            if (conn.State == ConnectionState.Open) conn.Close();
            return obj;
        }

        public static object FillObjectFromSqlDataReader(object obj, SqlCommand cmd)
        {
            // Takes the ConnectionString key from appSettings; the using disposes the connection
            // once the fill returns.
            using (SqlConnection conn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]))
            {
                return FillObjectFromSqlDataReader(obj, cmd, conn);
            }
        }

        public static object FillObjectFromSqlDataReader(object obj, SqlCommand cmd, String connString)
        {
            // The caller supplies the connection string; the connection is disposed once the fill
            // returns.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                return FillObjectFromSqlDataReader(obj, cmd, conn);
            }
        }
    }
}
