/*
 * Code-behind for the quote settings page, which edits the per-user ConfigurationItem through
 * ConfigManager. On first load Page_Load fills the font lists from the server's installed fonts,
 * loads or creates the settings file, builds the tax grid from a DataTable kept in Session, and
 * copies the stored values into the controls. On postback Page_Load rebuilds cItem from the posted
 * form and any uploaded logo, and the event handlers that ASP.NET then calls edit the tax table or
 * write cItem to disk. WebHelper is a separate static helper for Act role checks, licence checks
 * and reading request variables.
 */
using System.Collections.Generic;
using Act4QuoteWeb;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Data;
using System.Web.Services;
using Quoting4ActLanguage;
using System.Web.UI.HtmlControls;
using KQCSerial;


namespace WebForProductQuoteV1
{
    /// <summary>
    /// Settings Web Form Class
    /// </summary>
    public class SettingsForm : Act.Web.Framework.Page
    {
        private Act.Web.Framework.ACTSessionManager _actApp
        {
            get;
            set;
        }



        /// <summary>
        /// Folder for uploaded logos, taken from ConfigManager.imgPath after the manager is built
        /// in Page_Load.
        /// </summary>
        private string fileSaveDir = "";

        private Act4QuoteWeb.ConfigManager cMgr;
        private Act4QuoteWeb.ConfigurationItem cItem;
        /// <summary>
        /// Tax rows being edited; it lives in Session under "Q4ASettingsTaxConfig" across postbacks
        /// and is reattached to this field near the end of Page_Load.
        /// </summary>
        DataTable dtable;

        protected HtmlForm formSettings;
        protected ScriptManager ScriptManager1;
        protected Label Label_titalfont;
        protected DropDownList DropDownList_titlefont;
        protected Label Label_titalfontSize;
        protected DropDownList DropDownList_titalfontSize;
        protected Label Label_tablefont;
        protected DropDownList DropDownList_table_font;
        protected Label Label_tablefontSize;
        protected DropDownList DropDownList_tablefontSize;
        protected TextBox Textbox_Color;
        protected TextBox Textbox_ColorCode;
        protected CustomValidator Validator_ColorCode;
        protected TextBox Textbox_textColor;
        protected TextBox Textbox_textColorCode;
        protected CustomValidator CustomValidator1;
        protected Label lbl_image;
        protected Label Label_disclaimer;
        protected System.Web.UI.WebControls.Image img_box;
        protected TextBox Text_Disclaimer;
        protected Label Label_emailContants;
        protected TextBox Textbox_EmailBody;
        protected FileUpload file_load_img;
        protected Label lbl_preffix;
        protected TextBox Text_surffix;
        protected Label lbl_saleTaxNum;
        protected TextBox SalesTxNumber_Text;
        protected Label lbl_footer;
        protected TextBox Text_footer;
        protected UpdatePanel UpdatePanel1;
        protected Button btnAdd;
        protected GridView dgvTaxes;
        protected Button btn_save;

        /// <summary>
        /// Page Load
        /// </summary>
        /// <param name="sender"></param>
        [WebMethod(EnableSession = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // The table is created only on the first request; on postbacks dtable stays null
                // until it is read back from Session further down.
                dtable = new DataTable();
                dtable.Columns.Add("ID", typeof(Guid));
                dtable.Columns.Add("Tax Type", typeof(string));
                dtable.Columns.Add("Tax Value", typeof(float));
                dtable.Columns.Add("Default", typeof(bool));
                Session["Q4ASettingsTaxConfig"] = dtable;
            }

            // Labels and the save button get their text from the shared language selector on every
            // request, postbacks included.
            LanguageSelector LangSel = LanguageSelector.GetInstance();

            //Get all installed fonts from server
            List<string> fonts = FontFamily.Families.Select(f => f.Name).ToList();
            // Only whole-number sizes are offered, so each item's text, such as "9", can later be
            // parsed with Int32.Parse.
            float[] fontSize = new float[] { 6.0f, 7.0f, 8.0f, 9.0f, 10.0f, 11.0f, 12.0f, 14.0f };

            lbl_image.Text = LangSel.GetString("logo");
            Textbox_Color.Text = LangSel.GetString("lbl_headerColor");
            Textbox_textColor.Text = LangSel.GetString("pick");
            
            lbl_preffix.Text = LangSel.GetString("lbl_QuotePre");
            lbl_saleTaxNum.Text = LangSel.GetString("lbl_SalesTaxNumber");
            lbl_footer.Text = LangSel.GetString("lbl_footer");
            Label_disclaimer.Text = LangSel.GetString("Disclaimer");

            btn_save.Text = LangSel.GetString("Save");

            HttpContext currentcontext = HttpContext.Current;

            // The Act session manager stored under this key supplies the logged-on user and the
            // current database, which together choose the settings folder.
            _actApp = (Act.Web.Framework.ACTSessionManager)ACTSessionManager.ACTSession["New_ActSession_Manager"];
            // Constructing the manager creates the folders if needed and sets the static imgPath
            // read on the next line.
            cMgr = new Act4QuoteWeb.ConfigManager(_actApp.Framework.CurrentUser.UserLogOn, _actApp.Framework.CurrentDatabase);
            fileSaveDir = Act4QuoteWeb.ConfigManager.imgPath;

            string imengepath = "";
            string footertext = "";
            string saleTaxnumber = "";
            string proffix = "";
            string DisclaimeTxt = "";
            string EmailBody = "";

            // The "actSession" entry holds the logo path; it is cleared here and set again on
            // every path through this method.
            currentcontext.Session.Add("actSession", null);


            if (!Page.IsPostBack)
            {
                try
                {
                    DropDownList_table_font.Items.Clear();
                    DropDownList_titlefont.Items.Clear();
                    DropDownList_titalfontSize.Items.Clear();
                    DropDownList_tablefontSize.Items.Clear();

                    foreach (string font in fonts)
                    {
                        DropDownList_table_font.Items.Add(font);
                        DropDownList_titlefont.Items.Add(font);
                    }

                    foreach (float fSize in fontSize)
                    {
                        DropDownList_titalfontSize.Items.Add(fSize.ToString());
                        DropDownList_tablefontSize.Items.Add(fSize.ToString());
                    }

                    // A missing settings file gives null, so defaults are built and written at
                    // once; later loads then find a file.
                    cItem = cMgr.LoadConfig();
                    if (cItem == null)
                    {
                        cItem = new Act4QuoteWeb.ConfigurationItem();
                        cMgr.SaveConfig(cItem);
                    }

                    // Each stored tax becomes a row with a new Guid; the fourth value is not
                    // given, so the Default column keeps its default value.
                    if (cItem.TaxTypes != null)
                    {
                        foreach (string taxType in cItem.TaxTypes.Keys)
                        {
                            float taxValue = cItem.TaxTypes[taxType];
                            dtable.Rows.Add(new object[] { Guid.NewGuid(), taxType, taxValue });
                        }
                    }
                    // With no stored taxes, one blank row is added so the grid has a row to edit;
                    // a blank Tax Type is skipped on save, so this row writes nothing.
                    if (dtable.Rows.Count == 0)
                    {
                        dtable.Rows.Add(new object[] { Guid.NewGuid(), "", 0, false });
                    }

                    // The grid's edit/delete buttons and the two data columns are added in code;
                    // the command field comes first, so the two bound fields supply NewValues[0]
                    // and NewValues[1] in GridView1_RowUpdating.
                    CommandField buttons = new CommandField();
                    buttons.EditText = "Edit";
                    buttons.DeleteText = "Delete";
                    buttons.UpdateText = "Update";
                    buttons.CancelText = "Cancel";
                    buttons.InsertText = "Insert";
                    buttons.ShowEditButton = true;
                    buttons.ShowDeleteButton = true;
                    buttons.ShowInsertButton = false;
                    this.dgvTaxes.Columns.Add(buttons);

                    BoundField taxTypeColumn = new BoundField();
                    taxTypeColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                    taxTypeColumn.HeaderText = "Tax Type";
                    taxTypeColumn.DataField = "Tax Type";
                    taxTypeColumn.ReadOnly = false;
                    this.dgvTaxes.Columns.Add(taxTypeColumn);



                    BoundField taxValueColumn = new BoundField();
                    taxValueColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                    taxValueColumn.HeaderText = "Tax Value";
                    taxValueColumn.DataField = "Tax Value";
                    this.dgvTaxes.Columns.Add(taxValueColumn);

                    this.dgvTaxes.DataSource = dtable;
                    this.dgvTaxes.DataBind();

                    // Setting Text selects the list item with that value, and setting Font.Name
                    // shows the list in the chosen font.
                    DropDownList_table_font.Text = cItem.tableFont;
                    DropDownList_titlefont.Text = cItem.titleFont;
                    DropDownList_titalfontSize.Text = cItem.titlefontSize.ToString();
                    DropDownList_tablefontSize.Text = cItem.tablefontSize.ToString();
                    DropDownList_table_font.Font.Name = cItem.tableFont;
                    DropDownList_titlefont.Font.Name = cItem.titleFont;


                    imengepath = cItem.imagePath;
                    currentcontext.Session["actSession"] = imengepath;
                        footertext = cItem.footerText;
                        proffix = cItem.quoteProffix;
                        saleTaxnumber = cItem.saleTaxNumber;
                        DisclaimeTxt = cItem.disclaimerText;
                        EmailBody = cItem.emailBody;



                    // Only the last backslash-separated part of the stored path goes into the URL;
                    // for "C:\folder\logo.png" the URL ends in img=logo.png.
                    string[] simgpath = imengepath.Split(new[] { "\\" }, StringSplitOptions.None);
                    string imagename = simgpath[simgpath.Length - 1];


                    // The preview image is set only when the stored logo file still exists.
                    if (File.Exists(cItem.imagePath))
                    {
                        img_box.ImageUrl = "ImageHandler.ashx?img=" + imagename;
                    }
                }
                catch (Exception)
                {
                    // On any failure during the first load, this fallback stores an uploaded logo
                    // when one is posted, reloads or creates the settings, saves them, and resets
                    // the font lists; a second failure is shown to the user in an alert.
                    try
                    {
                        if (file_load_img.HasFile)
                        {
                            string fileName = file_load_img.FileName;
                            imengepath = fileSaveDir + "\\" + fileName;
                            FileInfo file = new FileInfo(imengepath);
                            // IsFileLocked also returns true when the file cannot be opened at
                            // all, and in that case the upload is not written.
                            if (!IsFileLocked(file))
                            {
                                file_load_img.SaveAs(imengepath);
                            }

                            imengepath = Act4QuoteWeb.ConfigManager.imgPath + "\\" + file_load_img.FileName;
                        }

                        cItem = cMgr.LoadConfig();
                        if (cItem == null)
                        {
                            cItem = new Act4QuoteWeb.ConfigurationItem();
                        }
                        cMgr.SaveConfig(cItem);

                        DropDownList_table_font.Text = cItem.tableFont;
                        DropDownList_titlefont.Text = cItem.titleFont;
                        DropDownList_titalfontSize.Text = cItem.titlefontSize.ToString();
                        DropDownList_tablefontSize.Text = cItem.tablefontSize.ToString();

                        DropDownList_table_font.Font.Name = cItem.tableFont;
                        DropDownList_titlefont.Font.Name = cItem.titleFont;


                    }
                    catch (Exception ex1)
                    {
                        ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page), "UpdateMsg", "alert('" + HttpUtility.JavaScriptStringEncode(ex1.ToString()) + "')", true);
                    }

                }
            }
            else
            {
                // Postback: the settings are reread from disk and overwritten with the posted form
                // values, but not saved here; saving happens in the click and change handlers that
                // run after Page_Load.
                cItem = cMgr.LoadConfig();
                // A missing settings file gives null here, so the null-conditional keeps the path
                // as an empty string.
                imengepath = cItem?.imagePath ?? "";
                currentcontext.Session["actSession"] = imengepath;
                footertext = Text_footer.Text;
                proffix = Text_surffix.Text;
                saleTaxnumber = SalesTxNumber_Text.Text;
                DisclaimeTxt = Text_Disclaimer.Text;
                EmailBody = Textbox_EmailBody.Text;

                // Without a settings file, defaults are used and an uploaded logo is written
                // unconditionally into the settings folder.
                if (cItem == null)
                {
                    cItem = new Act4QuoteWeb.ConfigurationItem();
                    if (file_load_img.HasFile)
                    {
                        string fileName = file_load_img.FileName;
                        imengepath = fileSaveDir + "\\" + fileName;

                        file_load_img.SaveAs(imengepath);
                    }
                }
                else if (file_load_img.HasFile)
                {
                    string fileName = file_load_img.FileName;
                    imengepath = fileSaveDir + "\\" + fileName;
                    FileInfo file = new FileInfo(imengepath);
                    // The upload is written when the target file is free or not there at all; a
                    // locked existing file is left as it is, though the path still points to it.
                    if (!IsFileLocked(file) || !File.Exists(imengepath)) {
                        file_load_img.SaveAs(imengepath);
                    }
                }
                else
                {
                    // With no upload the stored logo path stays in place.
                    imengepath = cItem.imagePath;
                }
                cItem.imagePath = imengepath;
                currentcontext.Session["actSession"] = imengepath;
                cItem.footerText = Text_footer.Text;
                cItem.quoteProffix = Text_surffix.Text;
                cItem.saleTaxNumber = SalesTxNumber_Text.Text;
                cItem.disclaimerText = Text_Disclaimer.Text;
                cItem.emailBody = Textbox_EmailBody.Text;
                // Page.Validate runs both colour validators, so an invalid "R,G,B" text leaves the
                // colour loaded from disk in cItem.
                Page.Validate();
                if (Validator_ColorCode.IsValid) cItem.colorCode = Textbox_ColorCode.Text;
                if (CustomValidator1.IsValid) cItem.fontColorCode = Textbox_textColorCode.Text;
                cItem.tableFont = DropDownList_table_font.SelectedValue;
                cItem.titleFont = DropDownList_titlefont.SelectedValue;
                // The size lists hold only whole numbers, so this parses, for example "12" gives
                // 12.
                cItem.tablefontSize = Int32.Parse(DropDownList_tablefontSize.SelectedValue);
                cItem.titlefontSize = Int32.Parse(DropDownList_titalfontSize.SelectedValue);

                string[] simgpath = imengepath.Split(new[] { "\\" }, StringSplitOptions.None);
                string imagename = simgpath[simgpath.Length - 1];


                if (File.Exists(cItem.imagePath))
                {
                    img_box.ImageUrl = "ImageHandler.ashx?img=" + imagename;
                }
            }

            // Event handlers run after Page_Load, so they can rely on dtable being the Session
            // table from here on.
            dtable = Session["Q4ASettingsTaxConfig"] as DataTable;

            if (!Page.IsPostBack)
            {
                // Postbacks do not rebind here; the grid handlers rebind after changing the table.
                this.BindGrid();
            }

            currentcontext.Session["actSession"] = imengepath;

            Text_footer.Text = footertext;
            Text_surffix.Text = proffix;
            SalesTxNumber_Text.Text = saleTaxnumber;
            Text_Disclaimer.Text = DisclaimeTxt;
            Textbox_EmailBody.Text = EmailBody;


            // The colour boxes are refilled from cItem, so an invalid posted code is replaced by
            // the stored one.
            Textbox_ColorCode.Text = cItem.colorCode;
            Textbox_textColorCode.Text = cItem.fontColorCode;
            // The header colour is split into three integers; the default "255,255,255" gives
            // R=255, G=255, B=255, a white background.
            string[] codes = Textbox_ColorCode.Text.Split(',');
            var R = Int32.Parse(codes[0]);
            var G = Int32.Parse(codes[1]);
            var B = Int32.Parse(codes[2]);
            Textbox_Color.BackColor = System.Drawing.Color.FromArgb(R, G, B);
            // Both swatches get the header colour as background, and the text swatch also gets the
            // font colour as foreground, showing header text on the header colour.
            Textbox_textColor.BackColor = System.Drawing.Color.FromArgb(R, G, B);

            string[] fcodes = Textbox_textColorCode.Text.Split(',');
            var tr = Int32.Parse(fcodes[0]);
            var tg = Int32.Parse(fcodes[1]);
            var tb = Int32.Parse(fcodes[2]);
            Textbox_textColor.ForeColor = System.Drawing.Color.FromArgb(tr, tg, tb);
            DropDownList_table_font.Text = cItem.tableFont;
            DropDownList_titlefont.Text = cItem.titleFont;

            DropDownList_table_font.Font.Name = cItem.tableFont;
            DropDownList_titlefont.Font.Name = cItem.titleFont;
        }
        
        /// <summary>
        /// Relies on Page_Load having already put the posted form values into cItem; only the tax
        /// dictionary is rebuilt here, from the Session table, before the whole item is written.
        /// </summary>
        protected void button_save_Click(object sender, EventArgs e)
        {
            try
            {
                // The dictionary is rebuilt from scratch, so rows deleted in the grid disappear
                // from the saved settings.
                cItem.TaxTypes = new Dictionary<string, float>(); 
                for (int rowCounter = 0; rowCounter < dtable.Rows.Count; rowCounter++)
                {
                    //see whether the name is blank or not.
                    string taxType = dtable.Rows[rowCounter][1]?.ToString(); 
                    if (!string.IsNullOrEmpty(taxType))
                    {
                        //if not blank then add, if blank then no interaction with the config file

                        float taxVal = (float)dtable.Rows[rowCounter][2];
                        // Dictionary.Add throws on a repeated tax type; that exception, like any
                        // other here, is shown in an alert and the settings are not written.
                        cItem.TaxTypes.Add(taxType, taxVal);
                    }
                }
                cMgr.SaveConfig(cItem);
            }
            catch (Exception ex1)
            {
                ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page), "UpdateMsgss", "alert('" + HttpUtility.JavaScriptStringEncode(ex1.ToString()) + "')", true);
            }
            // The window is told to close whether or not the save succeeded.
            ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page), "closePage1", "window.close();", true);

        }
        /// <summary>
        /// Closes the window without writing anything, so the form values Page_Load put into cItem
        /// on this postback are dropped.
        /// </summary>
        protected void button2_Click(object sender, EventArgs e)
        {
            Page.ClientScript.RegisterStartupScript(typeof(Act.Web.Framework.Page), "closePage", @"window.close();", true);
        }
        /// <summary>
        /// The file counts as free only if it can be opened for reading with no sharing; the stream
        /// is closed right away in finally.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        /// <summary>
        /// Server check for an "R,G,B" colour: exactly three comma-separated integers, each 0 to
        /// 255. "12,300,4" fails on 300, and "1,2" fails because it has two parts.
        /// </summary>
        protected void validateColorCode(object sourse, ServerValidateEventArgs e)
        {

            //Check the format if it is correct string format i.e. 0-255,0-255,0-255

            string input = e.Value;

            //Using the Split() methode
            string[] values = input.Split(',');

            if (values.Length == 3)
            {
                int r = 0, g = 0, b = 0;

                if (Int32.TryParse(values[0], out r) && Int32.TryParse(values[1], out g) && Int32.TryParse(values[2], out b)
                    && r >= 0 && r <= 255 && g >= 0 && g <= 255 && b >= 0 && b <= 255)
                {
                    e.IsValid = true;
                }
                else
                {
                    e.IsValid = false;
                }
            }
            else
            {
                e.IsValid = false;
            }
        }
        /// <summary>
        /// Page_Load has already put a valid posted header colour into cItem, so saving here writes
        /// that colour together with the other posted values.
        /// </summary>
        protected void OnTextColorCodeChanging(object sender, EventArgs e)
        {
            if (Validator_ColorCode.IsValid)
            {
                string[] codes = Textbox_ColorCode.Text.Split(',');
                var R = Int32.Parse(codes[0]);
                var G = Int32.Parse(codes[1]);
                var B = Int32.Parse(codes[2]);
                Textbox_Color.BackColor = System.Drawing.Color.FromArgb(R, G, B);
                Textbox_textColor.BackColor = System.Drawing.Color.FromArgb(R, G, B);
                cMgr.SaveConfig(cItem);
            }
        }
        /// <summary>
        /// Same as for the header colour, for the font colour and its text swatch.
        /// </summary>
        protected void OnFontColorCodeChanging(object sender, EventArgs e)
        {
            if (CustomValidator1.IsValid)
            {
                string[] codes = Textbox_textColorCode.Text.Split(',');
                var R = Int32.Parse(codes[0]);
                var G = Int32.Parse(codes[1]);
                var B = Int32.Parse(codes[2]);
                Textbox_textColor.ForeColor = System.Drawing.Color.FromArgb(R, G, B);
                cMgr.SaveConfig(cItem);
            }
        }

        /// <summary>
        /// cItem is reloaded from disk, so only the title font changes in the file here. Page_Load
        /// has set the list's Font.Name to the selected value, and that is the name stored; an
        /// empty name becomes Times New Roman.
        /// </summary>
        protected void DropDownList_titlefont_save(object sender, EventArgs e)
        {
            cItem = cMgr.LoadConfig();
            if (cItem == null)
            {
                cItem = new Act4QuoteWeb.ConfigurationItem();
                cMgr.SaveConfig(cItem);
            }
            cItem.titleFont = DropDownList_titlefont.Font.Name;
            DropDownList_titlefont.Font.Name = cItem.titleFont;
            if (string.IsNullOrEmpty(cItem.titleFont))
            {
                cItem.titleFont = "Times New Roman";
                cMgr.SaveConfig(cItem);
            }
            cMgr.SaveConfig(cItem);
        }
        /// <summary>
        /// The same reload-and-store steps as for the title font, using the table font list.
        /// </summary>
        protected void DropDownList_table_font_save(object sender, EventArgs e)
        {
            cItem = cMgr.LoadConfig();
            if (cItem == null)
            {
                cItem = new Act4QuoteWeb.ConfigurationItem();
                cMgr.SaveConfig(cItem);
            }
            cItem.tableFont = DropDownList_table_font.Font.Name;
            DropDownList_table_font.Font.Name = cItem.tableFont;
            if (string.IsNullOrEmpty(cItem.tableFont))
            {
                cItem.tableFont = "Times New Roman";
                cMgr.SaveConfig(cItem);
            }
            cMgr.SaveConfig(cItem);
        }
        /// <summary>
        /// ListItem.ToString gives the item text, such as "10", which is parsed as the new table
        /// size. The size is reset to 9 when the stored table font name is empty.
        /// </summary>
        protected void DropDownList_table_otherfontsize_save(object sender, EventArgs e)
        {
            cItem = cMgr.LoadConfig();
            if (cItem == null)
            {
                cItem = new Act4QuoteWeb.ConfigurationItem();
                cMgr.SaveConfig(cItem);
            }
            cItem.tablefontSize = Int32.Parse(DropDownList_tablefontSize.SelectedItem.ToString());
            if (string.IsNullOrEmpty(cItem.tableFont))
            {
                cItem.tablefontSize = 9;
                cMgr.SaveConfig(cItem);
            }
            cMgr.SaveConfig(cItem);
        }

        /// <summary>
        /// The same as for the table size, using the title size list and the stored title font
        /// name.
        /// </summary>
        protected void DropDownList_table_titalfontSize_save(object sender, EventArgs e)
        {
            cItem = cMgr.LoadConfig();
            if (cItem == null)
            {
                cItem = new Act4QuoteWeb.ConfigurationItem();
                cMgr.SaveConfig(cItem);
            }
            cItem.titlefontSize = Int32.Parse(DropDownList_titalfontSize.SelectedItem.ToString());
            if (string.IsNullOrEmpty(cItem.titleFont))
            {
                cItem.titlefontSize = 9;
                cMgr.SaveConfig(cItem);
            }
            cMgr.SaveConfig(cItem);
        }

        /// <summary>
        /// Adds a blank row with a new Guid to the Session table; it is written to the settings
        /// only after a tax type is entered and Save is clicked.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            dtable.Rows.Add(new object[] { Guid.NewGuid(), "", 0, false });

            this.BindGrid();
        }

        /// <summary>
        /// Clicking a row that is not in edit mode posts a "Select$&lt;index&gt;" command back for
        /// that grid row.
        /// </summary>
        protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                if ((e.Row.RowState & DataControlRowState.Edit) != DataControlRowState.Edit)
                {
                    e.Row.Attributes.Add("onclick",
                        Page.ClientScript.GetPostBackEventReference(sender as System.Web.UI.Control, "Select$" + e.Row.RowIndex));
                }

            }
        }

        /// <summary>
        /// The grid is bound by hand, so each change of EditIndex needs a rebind to take effect.
        /// </summary>
        protected void GridView1_RowEditing(object sender, GridViewEditEventArgs e)
        {
            dgvTaxes.EditIndex = e.NewEditIndex;
            BindGrid();
        }

        protected void GridView1_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            dgvTaxes.EditIndex = -1;
            BindGrid();
        }

        /// <summary>
        /// NewValues hold the edited Tax Type and Tax Value in column order; the change stays in
        /// the Session table until Save writes the settings.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            dtable.Rows[e.RowIndex][1] = e.NewValues[0];
            dtable.Rows[e.RowIndex][2] = e.NewValues[1];
            dtable.AcceptChanges();
            dgvTaxes.EditIndex = -1;
            BindGrid();
        }
        protected void GridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {


            // An index of -1 is ignored; deleting the last row leaves an empty table, and saving
            // then stores no taxes.
            if (e.RowIndex != -1)
            {
                if (e.RowIndex == 0 && dtable.Rows.Count == 0)
                {
                    return;
                }
                dtable.Rows.RemoveAt(e.RowIndex);
                this.BindGrid();
                
            }
        }
        /// <summary>
        /// Binds the grid to the Session table, so every rebind shows its current rows.
        /// </summary>
        private void BindGrid()
        {
            this.dgvTaxes.DataSource = dtable;

            this.dgvTaxes.DataBind();
       }
    }
    
    public static class WebHelper
    {
        /// <summary>
        /// Check user type if the user is an admin
        /// </summary>
        public static bool IsAdmin(Act.Framework.ActFramework actFwk)
        {
            // Managers count as admins here, as well as administrators.
            return
                (actFwk.CurrentUser.Role == actFwk.Roles.Role_Administrator || actFwk.CurrentUser.Role == actFwk.Roles.Role_Manager);
        }

        /// <summary>
        /// Check user type if the user is at least a standard user
        /// </summary>
        public static bool IsStdUserOrHigher(Act.Framework.ActFramework actFwk, System.ComponentModel.LicenseManager lm)
        {
            // Administrator, manager and standard roles pass; any other role does not.
            return
                (
                actFwk.CurrentUser.Role == actFwk.Roles.Role_Administrator ||
                actFwk.CurrentUser.Role == actFwk.Roles.Role_Manager ||
                actFwk.CurrentUser.Role == actFwk.Roles.Role_Standard);
        }

        /// <summary>
        /// Creates and initializes the KQCSerial from scratch with a period of
        /// 14 days and a reference to the Framework, and then places it in the Session.
        /// </summary>
        public static KQCSerial.KQCSerial InitializeKQCSerial(System.Web.SessionState.HttpSessionState actSession, string kqcSerialName, object actFwk)
        {
            // A new licence object with a 14-day trial period always replaces whatever is stored
            // under this name in the session.
            KQCSerial.KQCSerial kqcs = actSession[kqcSerialName] as KQCSerial.KQCSerial;
            kqcs = null;
            kqcs = new KQCSerial.KQCSerial("Quoting4Act", KQCSerial.KQCSerial.LicensingMode.Web, ref actFwk, true, TimeSpan.FromDays(14d));
            kqcs.FrameworkReference = actFwk;
            actSession[kqcSerialName] = kqcs;
            return kqcs;
        }

        /// <summary>
        /// Gets an existing instance of KQCSerial from Session. If the
        /// KQCSerial is not found then a new instance is created instead by
        /// calling InitializeKQCSerial.
        /// </summary>
        public static KQCSerial.KQCSerial GetKQCSerial(System.Web.SessionState.HttpSessionState actSession, string kqcSerialName, object actFwk)
        {
            // The licence object is reused for the whole session and created only on first use.
            KQCSerial.KQCSerial kqcs = actSession[kqcSerialName] as KQCSerial.KQCSerial;
            if (kqcs == null)
            {
                return WebHelper.InitializeKQCSerial(actSession, kqcSerialName, actFwk);
            }
            return kqcs;
        }


        /// <summary>
        /// Checks that the product is licensed or within its trial period.
        /// If not, an exception is raised when E is true, otherwise false is returned.
        /// </summary>
        public static bool CheckActivation(System.Web.SessionState.HttpSessionState actSession, object actFwk, bool E)
        {
            // The licence object is kept in the session under "KQCSQ4A"; the check passes when the
            // product is licensed or still within its trial period.
            KQCSerial.KQCSerial kqcSerial = WebHelper.GetKQCSerial(actSession, "KQCSQ4A", actFwk);
            if (!kqcSerial.IsLicensed() && !kqcSerial.IsWithinTrialPeriod())
            {
                if (E)
                {
                    throw new Exception("Custom tables are not activated.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a request variable of the page, or an empty string if it can't be read.
        /// </summary>
        public static string GetRequestVariable(Page Page, string VariableName)
        {
            try
            {
                // HttpRequest's indexer searches query string, form, cookies and server variables,
                // and gives null when the name is not found; only an exception while reading leads
                // to the empty string.
                return Page.Request[VariableName];
            }
            catch
            {
            }
            return "";
            
        }

    }
}
