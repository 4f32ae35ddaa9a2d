/*
 * Runs stored procedures against the database named by the "mycon" app setting, copying each
 * Hashtable entry into a parameter named by its key. One method returns the affected-row count and
 * the other the first column of the first row as an int. Each call opens its own connection,
 * disposed when the method ends.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public class DAL
{
    public int execute_sprc(string spname, Hashtable has)
    {

        string connectionString = ConfigurationManager.AppSettings["mycon"];
        using SqlConnection cnn = new SqlConnection(connectionString);
        cnn.Open();
        SqlCommand cmd = new SqlCommand(spname, cnn);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = 180;

        foreach (DictionaryEntry entry in has)
        {
            // AddWithValue infers the SQL type from each value's runtime type, and callers supply
            // the "@" prefix in the keys.
            cmd.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
        }
        int i = cmd.ExecuteNonQuery();
        cnn.Close();
        return i;
    }
    public int execute_sprc_with_return(string spname, Hashtable has)
    {
        using SqlConnection sql_connection =new SqlConnection(ConfigurationManager.AppSettings["mycon"]);
        sql_connection.Open();
        SqlCommand cmd = new SqlCommand(spname, sql_connection);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = 180;
        foreach (DictionaryEntry entry in has)
        {
            cmd.Parameters.AddWithValue(entry.Key.ToString(), entry.Value);
        }
        var result = cmd.ExecuteScalar();
        sql_connection.Close();
        // If the procedure returns no row, ExecuteScalar yields null and Convert.ToInt32 gives 0;
        // a DBNull value throws instead.
        return Convert.ToInt32(result);

    }

}
