<%@ WebHandler Language="C#" Class="Lookup" %>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;

/// <summary>The matches of one kind for the text typed (CallAjax in Common.js): a line "code|text" each.</summary>
public class Lookup : IHttpHandler
{
    static readonly Dictionary<string, string> Queries = new Dictionary<string, string>
    {
        { "GroupHrchyCH", "select ChargeGroup_Code, (isnull(ChargeGroup_Name,''))+'[' + ChargeGroup_Code+']' as d from Master_ChargeGroup where ChargeGroup_Type='2' and ChargeGroup_Name like @q" },
        { "Product", "select Equity_ProductID, Equity_TickerSymbol+' ['+Equity_Series+']' from Master_Equity where Equity_TickerSymbol like @q" },
        { "ISIN", "select distinct Equity_ISIN, Equity_ISIN from Master_Equity where Equity_ISIN like @q" },
        { "OwnAccount", "select distinct OwnAccount, OwnAccount from Trans_DematDelivery where OwnAccount like @q" }
    };

    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        using (SqlConnection cnn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(Queries[context.Request.QueryString["kind"]], cnn);
            cmd.Parameters.AddWithValue("@q", "%" + context.Request.QueryString["q"] + "%");
            cnn.Open();
            SqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
                context.Response.Write(reader[0] + "|" + reader[1] + "\n");
        }
    }
}
