<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmProductEquity.aspx.cs" Inherits="management_frmProductEquity" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head>
    <title>Equity Products</title>
    <script type="text/javascript" src="Common.js"></script>
    <script type="text/javascript">
        function SignOff() {
            window.location = 'SignIn.aspx?ReturnUrl=' + encodeURIComponent(window.location.pathname + window.location.search);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="btnSearchFilter" runat="server" Text="Search" OnClick="btnSearch" />
        <input type="button" value="All" onclick="gridEquity.PerformCallback('All')" />
        Export
        <dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged">
            <Items>
                <dxe:ListEditItem Text="PDF" Value="1" />
                <dxe:ListEditItem Text="XLS" Value="2" />
                <dxe:ListEditItem Text="RTF" Value="3" />
                <dxe:ListEditItem Text="CSV" Value="4" />
            </Items>
        </dxe:ASPxComboBox>
        <dxwgv:ASPxGridView ID="gridEquity" runat="server" ClientInstanceName="gridEquity" DataSourceID="EquityDataSource"
            AutoGenerateColumns="false" OnCustomCallback="gridEquity_CustomCallback">
            <Columns>
                <asp:BoundField DataField="Equity_ProductID" HeaderText="Product Id" />
                <asp:BoundField DataField="Equity_TickerSymbol" HeaderText="Symbol" />
                <asp:BoundField DataField="Equity_Series" HeaderText="Series" />
                <asp:BoundField DataField="Equity_ISIN" HeaderText="ISIN" />
                <asp:BoundField DataField="Equity_Name" HeaderText="Name" />
                <asp:BoundField DataField="Equity_FaceValue" HeaderText="Face Value" />
            </Columns>
        </dxwgv:ASPxGridView>
        <dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="gridEquity" />
        <asp:SqlDataSource ID="EquityDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select Equity_ProductID, Equity_TickerSymbol, Equity_Series, Equity_ISIN, Equity_Name, Equity_FaceValue from Master_Equity order by Equity_TickerSymbol" />
    </form>
</body>
</html>
