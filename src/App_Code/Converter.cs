using System;
using System.Data;

/// <summary>Formats shared by the pages.</summary>
public class Converter
{
    /// <summary>The format that the date edits show and parse.</summary>
    public string GetDateFormat(string kind)
    {
        return "dd-MM-yyyy";
    }

    /// <summary>The table's rows as &lt;NewDataSet&gt;&lt;Table1&gt;&lt;Column&gt;value...</summary>
    public string ConvertDataTableToXML(DataTable dt)
    {
        DataSet ds = new DataSet();
        ds.Tables.Add(dt.Copy());
        return ds.GetXml();
    }
}
