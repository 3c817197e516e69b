<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="WebForProductQuoteV1.SettingsForm" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>Document Settings</title>
</head>
<body>
    <form id="formSettings" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <table>
            <tr>
                <td><asp:Label ID="Label_titalfont" runat="server" Text="Title Font" /></td>
                <td><asp:DropDownList ID="DropDownList_titlefont" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList_titlefont_save" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_titalfontSize" runat="server" Text="Title Font Size" /></td>
                <td><asp:DropDownList ID="DropDownList_titalfontSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList_table_titalfontSize_save" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_tablefont" runat="server" Text="Table Font" /></td>
                <td><asp:DropDownList ID="DropDownList_table_font" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList_table_font_save" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_tablefontSize" runat="server" Text="Table Font Size" /></td>
                <td><asp:DropDownList ID="DropDownList_tablefontSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownList_table_otherfontsize_save" /></td>
            </tr>
            <tr>
                <td><asp:TextBox ID="Textbox_Color" runat="server" /></td>
                <td>
                    <asp:TextBox ID="Textbox_ColorCode" runat="server" AutoPostBack="true" OnTextChanged="OnTextColorCodeChanging" />
                    <asp:CustomValidator ID="Validator_ColorCode" runat="server" ControlToValidate="Textbox_ColorCode" OnServerValidate="validateColorCode" ErrorMessage="Enter R,G,B with each value from 0 to 255" />
                </td>
            </tr>
            <tr>
                <td><asp:TextBox ID="Textbox_textColor" runat="server" /></td>
                <td>
                    <asp:TextBox ID="Textbox_textColorCode" runat="server" AutoPostBack="true" OnTextChanged="OnFontColorCodeChanging" />
                    <asp:CustomValidator ID="CustomValidator1" runat="server" ControlToValidate="Textbox_textColorCode" OnServerValidate="validateColorCode" ErrorMessage="Enter R,G,B with each value from 0 to 255" />
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_image" runat="server" Text="Logo" /></td>
                <td><asp:Label ID="Label_disclaimer" runat="server" Text="Disclaimer" /></td>
            </tr>
            <tr>
                <td><asp:Image ID="img_box" runat="server" /></td>
                <td><asp:TextBox ID="Text_Disclaimer" runat="server" TextMode="MultiLine" Rows="5" Columns="50" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label_emailContants" runat="server" Text="E-mail Body" /></td>
                <td><asp:TextBox ID="Textbox_EmailBody" runat="server" TextMode="MultiLine" Rows="5" Columns="50" /></td>
            </tr>
            <tr>
                <td></td>
                <td><asp:FileUpload ID="file_load_img" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_preffix" runat="server" Text="Quote Prefix" /></td>
                <td><asp:TextBox ID="Text_surffix" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_saleTaxNum" runat="server" Text="Sales Tax Number" /></td>
                <td><asp:TextBox ID="SalesTxNumber_Text" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_footer" runat="server" Text="Footer" /></td>
                <td><asp:TextBox ID="Text_footer" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></td>
            </tr>
        </table>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Button ID="btnAdd" runat="server" Text="Add Tax" OnClick="btnAdd_Click" />
                <asp:GridView ID="dgvTaxes" runat="server" AutoGenerateColumns="false"
                    OnRowCreated="GridView1_RowCreated"
                    OnRowEditing="GridView1_RowEditing"
                    OnRowCancelingEdit="GridView1_RowCancelingEdit"
                    OnRowUpdating="GridView1_RowUpdating"
                    OnRowDeleting="GridView_RowDeleting" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <br />
        <asp:Button ID="btn_save" runat="server" Text="Save" OnClick="button_save_Click" />
        <asp:Button ID="button2" runat="server" Text="Cancel" OnClick="button2_Click" />
    </form>
</body>
</html>
