<%@ Page Language="C#" AutoEventWireup="true" CodeFile="IPFT.aspx.cs" Inherits="management_IPFT" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head>
    <title>IPFT Charge</title>
    <script type="text/javascript" src="Common.js"></script>
    <script type="text/javascript">
        function show(id, on) {
            document.getElementById(id).style.display = on ? '' : 'none';
        }
        function display() { show('trSegment', true); }
        function displayt() { show('trTaxAccount', true); }
        function displaynott() { show('trTaxAccount', false); show('trTaxSubAccount', false); }
        function displayaccount() { show('trAccount', true); show('trTaxAccount', true); }
        function displayaccount1() { show('trAccount', true); show('trTaxAccount', false); }
        function displaynotaccount() { show('trAccount', false); show('trSubAccount', false); displaynott(); }
        function displaysubclient() { show('trSubAccount', true); }
        function displaysubclientnot() { show('trSubAccount', false); }
        function displaytax() { show('trTaxSubAccount', true); }
        function displaytaxnot() { show('trTaxSubAccount', false); }
        function ALERT(msg) { alert('An IPFT charge for this group and date already exists.'); }
        function ReceiveServerData(rValue, context) {
            var r = (rValue || '').split('~');
            if (r[0] == 'AccRel') {
                show('trSubAccount', r[1] == 'Y');
                if (r[1] == 'Y') ddlrsubacc.PerformCallback(document.getElementById('ddlrmainacc').value);
            }
            if (r[0] == 'AccUnRel') {
                show('trTaxSubAccount', r[1] == 'Y');
                if (r[1] == 'Y') ddlunrsubacc.PerformCallback(document.getElementById('ddlunracc').value);
            }
            if (r[0] == 'Segment') show('trSegment', r[1] == 'Y');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>Company</td><td><dxe:ASPxComboBox ID="ddlcmpname" runat="server" DataSourceID="CompanyDataSource"
                TextField="cmp_name" ValueField="cmp_internalid" onchange="CallServer('Segment~' + this.value, '')" /></td></tr>
            <tr id="trSegment"><td>Segment</td><td><dxe:ASPxComboBox ID="ddlsegment" runat="server" DataSourceID="SegmentDataSource"
                TextField="seg_name" ValueField="exch_internalid" /></td></tr>
            <tr><td>Charge Group</td><td><asp:TextBox ID="txtGroup" runat="server" />
                <asp:TextBox ID="txtGroup_hidden" runat="server" style="display: none" /></td></tr>
            <tr><td>Date From</td><td><dxe:ASPxDateEdit ID="Dateedit" runat="server" />
                <asp:TextBox ID="txtdate" runat="server" Visible="false" /></td></tr>
            <tr><td id="td_old" runat="server">IPFT Rate</td>
                <td id="td_fo" runat="server">Futures Rate <asp:TextBox ID="txtrate" runat="server" /></td>
                <td id="td_oldfo" runat="server">Options Rate <asp:TextBox ID="txtrate1" runat="server" /></td></tr>
            <tr><td>Service Tax Applicable</td><td><dxe:ASPxComboBox ID="ddltaxapp" runat="server"
                onchange="if (this.value == 'Yes') displayt(); else displaynott();">
                <Items><dxe:ListEditItem Text="Yes" Value="Yes" /><dxe:ListEditItem Text="No" Value="No" /></Items>
            </dxe:ASPxComboBox></td></tr>
            <tr><td>Applicable For</td><td><dxe:ASPxComboBox ID="cmbcharge" runat="server"
                onchange="if (this.value == 'None') displaynotaccount(); else show('trAccount', true);">
                <Items><dxe:ListEditItem Text="All" Value="All" /><dxe:ListEditItem Text="None" Value="None" /></Items>
            </dxe:ASPxComboBox></td></tr>
            <tr id="trAccount"><td>Account</td><td><dxe:ASPxComboBox ID="ddlrmainacc" runat="server" DataSourceID="AccountDataSource"
                TextField="MainAccount_Name" ValueField="MainAccount_AccountCode" AppendDataBoundItems="true"
                onchange="CallServer('AccRel~' + this.value, '')" /></td></tr>
            <tr id="trSubAccount" style="display: none"><td>Sub Account</td><td><dxe:ASPxComboBox ID="ddlrsubacc" runat="server"
                ClientInstanceName="ddlrsubacc" DataSourceID="AccessDataSourceSubAcc" TextField="SubAccount_Name"
                ValueField="SubAccount_Code" OnCallback="ddlrsubacc_Callback" /></td></tr>
            <tr id="trTaxAccount"><td>Service Tax Account</td><td><dxe:ASPxComboBox ID="ddlunracc" runat="server" DataSourceID="AccountDataSource"
                TextField="MainAccount_Name" ValueField="MainAccount_AccountCode" AppendDataBoundItems="true"
                onchange="CallServer('AccUnRel~' + this.value, '')" /></td></tr>
            <tr id="trTaxSubAccount" style="display: none"><td>Service Tax Sub Account</td><td><dxe:ASPxComboBox ID="ddlunrsubacc" runat="server"
                ClientInstanceName="ddlunrsubacc" DataSourceID="AccessDataSourceSubAcc" TextField="SubAccount_Name"
                ValueField="SubAccount_Code" OnCallback="ddlunrsubacc_Callback" /></td></tr>
        </table>
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:SqlDataSource ID="CompanyDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select cmp_internalid, cmp_name from tbl_master_company" />
        <asp:SqlDataSource ID="SegmentDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select exch_internalid, seg_name from tbl_master_companyexchange, tbl_master_segment where seg_name = exch_exchid + '-' + exch_segmentid and exch_compid = @company">
            <SelectParameters><asp:SessionParameter Name="company" SessionField="LastCompany" /></SelectParameters>
        </asp:SqlDataSource>
        <asp:SqlDataSource ID="AccountDataSource" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select MainAccount_AccountCode, MainAccount_Name from Master_MainAccount" />
        <asp:SqlDataSource ID="AccessDataSourceSubAcc" runat="server" ConnectionString="<%$ AppSettings:DBConnectionDefault %>"
            SelectCommand="select SubAccount_Code, SubAccount_Name from Master_SubAccount where SubAccount_MainAcReferenceID = @MainAccount">
            <SelectParameters><asp:Parameter Name="MainAccount" /></SelectParameters>
        </asp:SqlDataSource>
    </form>
</body>
</html>
