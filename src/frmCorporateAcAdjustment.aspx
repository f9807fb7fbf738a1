<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmCorporateAcAdjustment.aspx.cs" Inherits="management_DeliveryCorporateAcAdjustment" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head>
    <title>Corporate Action Adjustment</title>
    <script type="text/javascript" src="Common.js"></script>
    <script type="text/javascript">
        function Page_Load() {
            document.getElementById('txtScrip').focus();
        }
        function SelectAll(id) {
            var boxes = document.getElementById('grdCorporateAction').getElementsByTagName('input');
            for (var i = 0; i < boxes.length; i++)
                if (boxes[i].type == 'checkbox')
                    boxes[i].checked = document.getElementById(id).checked;
        }
        function AlertMessage() {
            alert('This corporate action is already adjusted.');
        }
        function Display(which) {
            document.getElementById('divResult').style.display = which == 1 ? '' : 'none';
            document.getElementById('divNoRecord').style.display = which == 2 ? '' : 'none';
            height();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <table>
            <tr><td>Type</td><td><asp:DropDownList ID="ddltype" runat="server">
                <asp:ListItem Text="Split" Value="S" /><asp:ListItem Text="Bonus" Value="B" /></asp:DropDownList></td></tr>
            <tr><td>Scrip</td><td><asp:TextBox ID="txtScrip" runat="server" onkeyup="CallAjax(this,'Product',event)" />
                <asp:HiddenField ID="txtScrip_hidden" runat="server" /></td></tr>
            <tr><td>Old ISIN</td><td><asp:TextBox ID="txtOldISIN" runat="server" onkeyup="CallAjax(this,'ISIN',event)" />
                <asp:HiddenField ID="txtOldISIN_hidden" runat="server" /></td></tr>
            <tr><td>New ISIN</td><td><asp:TextBox ID="txtNewISIN" runat="server" onkeyup="CallAjax(this,'ISIN',event)" />
                <asp:HiddenField ID="txtNewISIN_hidden" runat="server" /></td></tr>
            <tr><td>Account</td><td><asp:TextBox ID="txtSelectedAccount" runat="server" onkeyup="CallAjax(this,'OwnAccount',event)" />
                <asp:HiddenField ID="txtSelectedAccount_hidden" runat="server" /></td></tr>
            <tr><td>Ratio (old : new)</td><td><asp:TextBox ID="txtRate1" runat="server" Width="40" /> :
                <asp:TextBox ID="txtRate2" runat="server" Width="40" /></td></tr>
            <tr><td>Record Date</td><td><dxe:ASPxDateEdit ID="dtRecordDate" runat="server" /></td></tr>
            <tr><td>Transaction Date</td><td><dxe:ASPxDateEdit ID="DtTransaction" runat="server" /></td></tr>
            <tr><td>Ex Date</td><td><dxe:ASPxDateEdit ID="dtExDate" runat="server" /></td></tr>
        </table>
        <asp:Button ID="btnShow" runat="server" Text="Show" OnClick="btnShow_Click" />
        <asp:Button ID="Button1" runat="server" Text="Delete Adjustment" OnClick="Button1_Click" />
        <div id="divNoRecord" style="display: none">No record found.</div>
        <div id="divResult" style="display: none">
            <asp:GridView ID="grdCorporateAction" runat="server" AutoGenerateColumns="false" ShowFooter="true"
                OnRowDataBound="grdCorporateAction_RowDataBound">
                <FooterStyle BackColor="#507CD1" />
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate><asp:CheckBox ID="cbSelectAll" runat="server" /></HeaderTemplate>
                        <ItemTemplate><asp:CheckBox ID="ChkDelivery" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Customer">
                        <ItemTemplate><asp:Label ID="lblID" runat="server" Text='<%# Eval("CustomerID") %>' />
                            (<asp:Label ID="lblBranch" runat="server" Text='<%# Eval("BranchID") %>' />)</ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Quantity">
                        <ItemTemplate><asp:Label ID="lblsumqty" runat="server" Text='<%# Eval("Qty") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Bonus">
                        <ItemTemplate><asp:TextBox ID="txtAdj" runat="server" Width="60" Text='<%# Eval("Adj") %>' /></ItemTemplate>
                        <FooterTemplate><asp:Label ID="lbTransFerTotal" runat="server" /></FooterTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Excess">
                        <ItemTemplate><asp:Label ID="lblExcess" runat="server" Text='<%# Eval("Excess") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Sett. Number">
                        <ItemTemplate><asp:Label ID="lblSettNumber" runat="server" Text='<%# Eval("SettNumber") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Sett. Type">
                        <ItemTemplate><asp:Label ID="lblSettType" runat="server" Text='<%# Eval("SettType") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="NewQty" HeaderText="New Quantity" />
                </Columns>
            </asp:GridView>
            <asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" />
        </div>
    </form>
</body>
</html>
