<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="WebForProductQuote.WebForm_ProductQuote" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>Quote</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:LinkButton ID="LinkButton_setting" runat="server" Text="Document Settings" OnClick="Button_Link_Click" />
        <br />
        <asp:Label ID="Label_QuotNumber" runat="server" Text="Quote Number" />
        <asp:TextBox ID="TextBox_QuoteNumber" runat="server" />
        <br />
        <asp:Label ID="Label_oppPro" runat="server" Text="Product List" />
        <br />
        <asp:Label ID="Label_QuoteInfor" runat="server" Text="Quote Information" />
        <br />
        <asp:GridView ID="GridView_product" runat="server" AutoGenerateColumns="false" />
        <br />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Button ID="btnAdd" runat="server" Text="Enable/Disable Selected Tax" OnClick="btnAdd_Click" />
                <asp:GridView ID="dgvTaxes" runat="server" AutoGenerateColumns="false"
                    OnRowCreated="GridView1_RowCreated"
                    OnRowEditing="GridView1_RowEditing"
                    OnRowCancelingEdit="GridView1_RowCancelingEdit"
                    OnRowUpdating="GridView1_RowUpdating"
                    OnRowDeleting="GridView_RowDeleting">
                    <Columns>
                        <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" />
                    </Columns>
                </asp:GridView>
            </ContentTemplate>
        </asp:UpdatePanel>
        <br />
        <table>
            <tr>
                <td><asp:Label ID="Label_oppName" runat="server" Text="Opportunity Name" /></td>
                <td><asp:TextBox ID="TextBox_opportunityName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_ConName" runat="server" Text="Contact Name" /></td>
                <td><asp:DropDownList ID="DropDownList_ContactName" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lst_combo_con_SelectedIndexChanged" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="LabelEmail" runat="server" Text="E-mail" /></td>
                <td><asp:TextBox ID="TextBox_email" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="LabelPhoneNum" runat="server" Text="Phone Number" /></td>
                <td><asp:TextBox ID="TextBox_phone" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_Rmgr" runat="server" Text="Record Manager" /></td>
                <td><asp:TextBox ID="TextBox_RecordManager" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_expire" runat="server" Text="Valid Until" /></td>
                <td><asp:Calendar ID="Calendar_expire" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="LabelDHType" runat="server" Text="History Type" /></td>
                <td><asp:DropDownList ID="DropDownList_HistoryType" runat="server" /></td>
            </tr>
        </table>
        <br />
        <asp:Label ID="Label_QuoteCultulation" runat="server" Text="Quote Totals" />
        <table>
            <tr>
                <td><asp:Label ID="Label_currency" runat="server" Text="Currency" /></td>
                <td><asp:TextBox ID="TextBox_currency" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_Product_total" runat="server" Text="Product Total" /></td>
                <td><asp:TextBox ID="TextBox_ProductTotal" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_shippingCost" runat="server" Text="Shipping" /></td>
                <td><asp:TextBox ID="TextBox_shipping" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_FEAmount" runat="server" Text="Foreign Exchange Amount" /></td>
                <td><asp:TextBox ID="TextBox_exchangeRate" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_percent" runat="server" Text="Foreign Exchange (%)" /></td>
                <td><asp:TextBox ID="TextBox_exchangePercent" runat="server" Text="0" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_subtotle" runat="server" Text="Subtotal" /></td>
                <td><asp:TextBox ID="TextBox_Subtotal" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_taxRate" runat="server" Text="Tax Rate (%)" /></td>
                <td><asp:TextBox ID="TextBox_taxRate" runat="server" Text="0" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_TaxAmount" runat="server" Text="Tax Amount" /></td>
                <td><asp:TextBox ID="TextBox_TaxAmount" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_Total" runat="server" Text="Total" /></td>
                <td><asp:TextBox ID="TextBox_total" runat="server" /></td>
            </tr>
        </table>
        <asp:Button ID="Button_Calculate" runat="server" Text="Calculate" OnClick="CalculateClick" />
        <br />
        <asp:CheckBox ID="checkBox_isInner" runat="server" Text="Internal Quote" />
        <br />
        <asp:CheckBox ID="CheckBox_tSave" runat="server" Text="Download" AutoPostBack="true" OnCheckedChanged="CheckBox_tSave_checkChanged" />
        <br />
        <asp:CheckBox ID="CheckBox_tMail" runat="server" Text="Send by E-mail" AutoPostBack="true" OnCheckedChanged="CheckBox_tMail_checkChanged" />
        <br />
        <asp:CheckBox ID="CheckBox_showGridLine" runat="server" Text="Show Grid Lines" />
        <br />
        <asp:CheckBox ID="CheckBox_includeForeignExchange" runat="server" Text="Include Foreign Exchange" AutoPostBack="true" OnCheckedChanged="fExchangeIncluded" />
        <br />
        <asp:Label ID="Label_Memo" runat="server" Text="Memo" />
        <br />
        <asp:Label ID="Label_shipto" runat="server" Text="Ship To" />
        <table>
            <tr>
                <td><asp:Label ID="Label1" runat="server" Text="Deposit Required (%)" /></td>
                <td><asp:TextBox ID="TextBox_depositR" runat="server" Text="0" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label2" runat="server" Text="Deposit Amount / Deposit Before" /></td>
                <td><asp:TextBox ID="TextBox_depositV" runat="server" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:Calendar ID="Calendar_depositUntil" runat="server" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:TextBox ID="TextBox_Memo" runat="server" TextMode="MultiLine" Rows="5" Columns="50" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label3" runat="server" Text="Company Name" /></td>
                <td><asp:TextBox ID="TextBox_shippCompanyName" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label4" runat="server" Text="Name" /></td>
                <td><asp:TextBox ID="TextBox_shipName" runat="server" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:TextBox ID="TextBox_ShipTo" runat="server" TextMode="MultiLine" Rows="6" Columns="50" /></td>
            </tr>
        </table>
        <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
        <asp:Button ID="Button_saveQuote" runat="server" Text="Save" OnClick="Button_saveQuote_Click" />
        <asp:Button ID="Button_Cancel" runat="server" Text="Cancel" OnClick="button2_Click" />
    </form>
</body>
</html>
