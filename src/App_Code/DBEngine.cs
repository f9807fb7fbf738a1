using System;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Plain data access for the pages: each call opens a connection on the given connection string,
/// runs the SQL that the page hands in and closes it again.
/// </summary>
public class DBEngine
{
    string strConnection;

    public DBEngine(string connectionString)
    {
        strConnection = connectionString;
    }

    public DateTime GetDate()
    {
        return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
    }

    public DataTable GetDataTable(string sql)
    {
        DataTable dt = new DataTable();
        using (SqlDataAdapter adp = new SqlDataAdapter(sql, strConnection))
        {
            adp.Fill(dt);
        }
        return dt;
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable("select " + fields + " from " + table + Where(where));
    }

    /// <summary>Rows of the fields as strings; "n" in [0, 0] when no row is found.</summary>
    public string[,] GetFieldValue(string table, string fields, string where, int n)
    {
        DataTable dt = GetDataTable(table, fields, where);
        string[,] values = new string[Math.Max(dt.Rows.Count, 1), n];
        if (dt.Rows.Count == 0)
            values[0, 0] = "n";
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < n; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    public int InsertDataFromAnotherTable(string target, string source, string fields, string where)
    {
        return Execute("insert into " + target + " select " + fields + " from " + source + Where(where));
    }

    public int SetFieldValue(string table, string set, string where)
    {
        return Execute("update " + table + " set " + set + Where(where));
    }

    int Execute(string sql)
    {
        using (SqlConnection cnn = new SqlConnection(strConnection))
        {
            SqlCommand cmd = new SqlCommand(sql, cnn);
            cnn.Open();
            return cmd.ExecuteNonQuery();
        }
    }

    static string Where(string where)
    {
        return String.IsNullOrEmpty(where) ? "" : " where " + where;
    }
}
