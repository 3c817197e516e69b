<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebForProductQuoteV1.QMailForm" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>E-mail Quote</title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <table>
            <tr>
                <td><asp:Label ID="Label1" runat="server" Text="From" /></td>
                <td><asp:TextBox ID="TextBox_from" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label2" runat="server" Text="To" /></td>
                <td><asp:TextBox ID="TextBoxTo" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label3" runat="server" Text="Cc" /></td>
                <td><asp:TextBox ID="TextBoxCc" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label4" runat="server" Text="Bcc" /></td>
                <td><asp:TextBox ID="TextBoxBcc" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label5" runat="server" Text="Subject" /></td>
                <td><asp:TextBox ID="TextBoxSubject" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label6" runat="server" Text="Attachment" /></td>
                <td><asp:FileUpload ID="AttachmentLoad" runat="server" /></td>
            </tr>
            <tr>
                <td><asp:Label ID="Label7" runat="server" Text="Body" /></td>
                <td><asp:TextBox ID="TextBoxBody" runat="server" TextMode="MultiLine" Rows="12" Columns="60" /></td>
            </tr>
        </table>
        <asp:CheckBox ID="CheckBoxIncludeAttachment" runat="server" Text="Include Attachment" Checked="true" OnCheckedChanged="CheckBoxIncludeAttachment_CheckedChanged" />
        <br />
        <asp:Button ID="Button_cancel" runat="server" Text="Cancel" OnClick="Button_cancel_Click" />
        <asp:Button ID="Button_send" runat="server" Text="Send" OnClick="Button_send_Click" />
    </form>
</body>
</html>
