/*
 * Drives a license activation wizard. Page_Load takes the KQCSerial object from session and the
 * Act framework, then on first load fills in the texts, the user list and the remaining days.
 * Moving from the serial step to the user step runs CheckSerial, which loads licensing data into
 * MyLD or sends the wizard back a step. The user step edits MyLD.LicensedObjects through Add and
 * Delete and redraws the counts and grid each time, and Finish registers MyLD.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Act.Web.Framework;
using Act.Framework.Collections;
using System.Web.Services;
using Act.Framework;
using Act.Framework.Users;
using KQCSerial;

namespace WebForProductQuoteV1
{
    public partial class License : Act.Web.Framework.Page
    {
        /// <summary>
        /// Static fields belong to the class rather than the page instance, so values set on one
        /// request are still present on later postbacks; MyLD is the data that Add, Delete and
        /// Finish all work on.
        /// </summary>
        private static KQCSerial.KQCSerial _kqcSerial;
        private static object _framework;
        private static string _lastPage = null;
        private static KQCSerial.LicensingData MyLD;
        private static List<Act.Framework.Users.User> _lstUsers;
        protected override void OnInit(EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            _kqcSerial = Session["kqcsq4a"] as KQCSerial.KQCSerial;
            _framework = ACTSessionManager.Framework;

            if (_kqcSerial == null)
                throw new ArgumentNullException("kqcSerial");
            if (_framework == null)
                throw new ArgumentNullException("framework");

            if (!Page.IsPostBack)
            {
                // Setting _lastPage on first load arms the step-change check, and clearing MyLD
                // keeps data from an earlier key out of a new activation.
                _lastPage = stepWelcome.Name;
                MyLD = null;
                LoadStrings();
                _lstUsers = GetActiveUsers();
                cbUsers.Items.Clear();
                _lstUsers.ForEach(x => { cbUsers.Items.Add(x.UserLogOn); });
                cbUsers.SelectedIndex = 0;


                // Unlicensed installs show the trial label and trial days; licensed ones prefill
                // the current serial and show license days.
                if (!(_kqcSerial.IsLicensed()))
                {
                    lblTrialMode.Visible = true;
                    lblDaysLeft.Text = string.Format("You have {0} days left in your subscription.", _kqcSerial.TrialDaysLeft);
                }
                else
                {
                    tbLicenseKey.Text = _kqcSerial.Serial;
                    lblTrialMode.Visible = false;
                    lblDaysLeft.Text = string.Format("You have {0} days left in your subscription.", _kqcSerial.LicenseDaysLeft);
                }
            }
        }

        private List<Act.Framework.Users.User> GetActiveUsers()
        {
            var users = ACTSessionManager.Framework.Users;
            return users.ActiveUsers.ToList();
        }

        private void LoadStrings()
        {
            Page.Title = string.Format("{0} Activation", _kqcSerial.ProductName);
            lblWelcome.Text = string.Format("Welcome to the {0} license manager.", _kqcSerial.ProductName);
            lblPurchaseLink.Text = "To purchase new or additional licenses, please visit our web site using the link below:";

            lnkPurchaseLink.Text = @"https://www.licensing-vendor.example";
            lnkPurchaseLink.NavigateUrl = @"https://www.licensing-vendor.example";
            lblEnterSerial.Text = "Enter your license key above, then click Next to validate your key.";
        }

        /// <summary>
        /// Validates only when arriving at the user step straight from the serial step; an empty
        /// key or a failed CheckSerial decrements ActiveStepIndex to go back one step. _lastPage is
        /// updated last so the next change knows where it came from.
        /// </summary>
        protected void Wizard1_ActiveStepChanged(object sender, EventArgs e)
        {
            if (_lastPage == null)
                return;

            if (Wizard1.ActiveStep == stepManageUsers && _lastPage == stepEnterSerial.Name)
            {
                if (string.IsNullOrEmpty(tbLicenseKey.Text.Trim()))
                {
                    Wizard1.ActiveStepIndex -= 1;
                    ShowError("Please enter a valid license key.");
                }
                else if (!CheckSerial())
                {
                    Wizard1.ActiveStepIndex -= 1;
                }
            }

            _lastPage = Wizard1.ActiveStep.Name;
        }

        private void ShowError(string Message)
        {
            // Encoding keeps quotes and line breaks in the message from breaking the alert's
            // string literal.
            string safeMessage = HttpUtility.JavaScriptStringEncode(Message);

            ScriptManager.RegisterStartupScript(this, GetType(), "showalert", "alert('" + safeMessage + "');", true);
        }

        /// <summary>
        /// Returns true only when licensing data was obtained and is non-null, and in that case it
        /// has already refreshed the counters and grid. A lookup error whose message contains
        /// "INVALID SERIAL NUMBER" in any letter case gives the invalid-key alert; any other error
        /// is reported as a communication failure with its details.
        /// </summary>
        private bool CheckSerial()
        {
            bool result = false;

            try
            {
                MyLD = _kqcSerial.GetLicensingDataForSerial(tbLicenseKey.Text.Trim());
                result = true;
            }
            catch (System.Exception ex)
            {
                if (ex.Message.ToUpper().Contains("INVALID SERIAL NUMBER"))
                {
                    ShowError(string.Format("The license key {0} appears to be invalid. Please try again.", tbLicenseKey.Text));
                }
                else
                {
                    ShowError("Unable to communicate with activation server." +
                        "\r\n" +
                        "\r\n" +
                        "Details:" + ex.Message);
                }

                result = false;
            }

            if (result)
            {
                if (MyLD != null)
                {
                    // A renewal key is applied, and on success the license is refreshed and MyLD
                    // is reloaded from it.
                    if (MyLD.Type == LicenseType.Renewal)
                    {
                        if (_kqcSerial.ApplyRenewalCode(tbLicenseKey.Text.Trim()))
                        {
                            _kqcSerial.RefreshLicensingData(true);
                            MyLD = _kqcSerial.GetLicensingData();
                        }
                    }

                    // A year of 1900 is treated as unset and replaced with the current time.
                    if (MyLD.InstallDate.Year == 1900)
                        MyLD.InstallDate = DateTime.Now;
                    if (MyLD.LastVerificationDate.Year == 1900)
                        MyLD.LastVerificationDate = DateTime.Now;

                    var timeSpan = MyLD.LicenseDuration;

                    RefreshAllowedUsers();
                    RefreshGrid();
                }
                else
                {
                    ShowError(string.Format("The license key {0} appears to be invalid. Please try again.", tbLicenseKey.Text));
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts from NumberOfLicenses and subtracts one for each licensed object that is not
        /// force-disabled. For example, 5 licenses with 3 objects, one of them disabled, gives 5 −
        /// 2 = 3. The result is negative when more objects are enabled than there are licenses.
        /// </summary>
        private Int32 GetAvailableLicenses()
        {
            Int32 result = 0;
            result = MyLD.NumberOfLicenses;

            for (int i = 0; i <= MyLD.LicensedObjects.Count - 1; i++)
            {
                if (!MyLD.LicensedObjects[i].ForceDisable)
                    result -= 1;
            }

            return result;
        }

        private void RefreshAllowedUsers()
        {
            // Used is total minus available, which is the count of enabled objects; the example
            // above shows 2 of 5.
            lblUsedLicenses.Text = (MyLD.NumberOfLicenses - GetAvailableLicenses()).ToString();
            lblTotalLicenses.Text = MyLD.NumberOfLicenses.ToString();
            lblLicenseExpire.Text = MyLD.LicenseDuration.Days + " days";
        }

        private void RefreshGrid()
        {
            DataTable result = new DataTable();
            result.Columns.Add("Name");
            result.Columns.Add("ID");
            result.Columns.Add("DBName").Caption = "Database";

            // An empty list still gets one blank row so the grid renders; btnDelete relies on this
            // to ignore a selection of that placeholder.
            if (MyLD.LicensedObjects.Count == 0)
            {
                DataRow dr = result.NewRow();
                dr["Name"] = "";
                dr["ID"] = "";
                dr["DBName"] = "";

                // Add this row to our table
                result.Rows.Add(dr);
            }
            else
            {
                // Rows follow LicensedObjects order, so a grid row index equals the list index
                // that btnDelete removes.
                for (int i = 0; i < MyLD.LicensedObjects.Count; i++)
                {
                    DataRow dr = result.NewRow();
                    dr["Name"] = MyLD.LicensedObjects[i].Name;
                    dr["ID"] = MyLD.LicensedObjects[i].ID;
                    dr["DBName"] = MyLD.LicensedObjects[i].DBName;

                    // Add this row to our table
                    result.Rows.Add(dr);
                }
            }

            GridView1.DataSource = result;
            GridView1.DataBind();
        }

        /// <summary>
        /// Clicking anywhere on a data row posts the GridView's "Select$index" command, which sets
        /// the SelectedIndex that btnDelete reads.
        /// </summary>
        protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Only process for data rows
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Add the events for the grid
                e.Row.Attributes.Add("onclick", Page.ClientScript.GetPostBackEventReference((Control)sender, "Select$" + e.Row.RowIndex));
            }
        }

        protected void OnFinishButtonClick(object sender, WizardNavigationEventArgs e)
        {
            try
            {
                // Here year 1 counts as unset, unlike the 1900 check in CheckSerial.
                if (MyLD.InstallDate.Year == 1)
                    MyLD.InstallDate = DateTime.Now;

                // On success the popup closes itself; on false or an exception an alert is shown
                // and e.Cancel keeps the wizard on its current step.
                if (_kqcSerial.RegisterSerial(MyLD))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "myCloseScript", "window.close()", true);
                }
                else
                {
                    ShowError("The license could not be activated");
                    e.Cancel = true;
                }
            }
            catch (System.Exception ex)
            {
                ShowError("The license could not be activated." +
                    "\n\n\n" + ex.Message);

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Removes the selected row's object from MyLD; nothing happens when no row is selected
        /// (-1) or when the only row is the blank placeholder.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            if (GridView1.SelectedIndex != -1)
            {
                // Make sure we're not removing an empty row
                if (GridView1.SelectedIndex == 0 && MyLD.LicensedObjects.Count == 0) return;

                MyLD.LicensedObjects.RemoveAt(GridView1.SelectedIndex);
                RefreshAllowedUsers();
                RefreshGrid();
            }
        }

        /// <summary>
        /// Adds the chosen user for the current database only when the login is in the active-user
        /// list and at least one license is free; with none free it returns silently. A user
        /// already licensed for the same database, compared case-insensitively on login and
        /// database name, is rejected with an alert.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            string sCurrentUser = cbUsers.Text;
            Act.Framework.Users.User aUser = _lstUsers.FirstOrDefault(x => x.UserLogOn == sCurrentUser);

            if (aUser != null)
            {
                if (GetAvailableLicenses() > 0)
                {
                    string sDBName = ACTSessionManager.Framework.CurrentDatabase;

                    if (MyLD.LicensedObjects.FirstOrDefault(x => x.Name.ToLower() == aUser.UserLogOn.ToLower() && x.DBName.ToLower() == sDBName.ToLower()) != null)
                    {
                        ShowError(string.Format("The user {0} has already been activated for the database {1}", aUser.UserLogOn, sDBName));
                        return;
                    }

                    MyLD.LicensedObjects.Add(new KQCSerial.LicensedObject { Type = LicensedObjectType.APUser, ID = aUser.ID.ToString(), Name = aUser.UserLogOn, DBName = sDBName });
                    RefreshGrid();
                    RefreshAllowedUsers();
                }
            }
        }
    }
}
