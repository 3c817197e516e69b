<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="WebForProductQuoteV1.License" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Activation</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Wizard ID="Wizard1" runat="server" DisplaySideBar="false"
                    OnActiveStepChanged="Wizard1_ActiveStepChanged"
                    OnFinishButtonClick="OnFinishButtonClick">
                    <WizardSteps>
                        <asp:WizardStep ID="stepWelcome" runat="server" Title="Welcome">
                            <asp:Label ID="lblWelcome" runat="server" />
                            <br />
                            <asp:Label ID="lblTrialMode" runat="server" Text="Trial mode" />
                            <br />
                            <asp:Label ID="lblDaysLeft" runat="server" />
                            <br />
                            <asp:Label ID="lblPurchaseLink" runat="server" />
                            <br />
                            <asp:HyperLink ID="lnkPurchaseLink" runat="server" />
                        </asp:WizardStep>
                        <asp:WizardStep ID="stepEnterSerial" runat="server" Title="License Key">
                            <asp:Label ID="lblLicenseKey" runat="server" Text="License key" />
                            <asp:TextBox ID="tbLicenseKey" runat="server" />
                            <br />
                            <asp:Label ID="lblEnterSerial" runat="server" />
                        </asp:WizardStep>
                        <asp:WizardStep ID="stepManageUsers" runat="server" Title="Users">
                            <asp:Label ID="lblPleaseSpecifyUsers" runat="server" Text="Please specify the users who may use this license." />
                            <table>
                                <tr>
                                    <td><asp:Label ID="lblDisplayUsedLicenses" runat="server" Text="Used licenses:" /></td>
                                    <td><asp:Label ID="lblUsedLicenses" runat="server" /></td>
                                </tr>
                                <tr>
                                    <td><asp:Label ID="lblDisplayTotalLicenses" runat="server" Text="Total licenses:" /></td>
                                    <td><asp:Label ID="lblTotalLicenses" runat="server" /></td>
                                </tr>
                                <tr>
                                    <td><asp:Label ID="lblDisplayLicenseExpire" runat="server" Text="License duration:" /></td>
                                    <td><asp:Label ID="lblLicenseExpire" runat="server" /></td>
                                </tr>
                            </table>
                            <asp:Label ID="lblUser" runat="server" Text="User" />
                            <asp:DropDownList ID="cbUsers" runat="server" />
                            <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
                            <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
                            <asp:GridView ID="GridView1" runat="server" OnRowCreated="GridView1_RowCreated" />
                        </asp:WizardStep>
                    </WizardSteps>
                </asp:Wizard>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
