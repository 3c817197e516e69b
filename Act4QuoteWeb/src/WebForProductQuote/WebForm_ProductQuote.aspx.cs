/*
 * Builds a price quote for the current opportunity in the CRM session and renders it as a PDF.
 * Page_Load reads the opportunity, its contacts and its products into the product DataTable and
 * GridView. It also loads the user's configuration and fills a tax grid from it. The product grid,
 * its table and the tax table are kept in Session ("dgv", "dtable", "Q4ATaxConfig"), and
 * sumCalculate, SaveQuote and generateTamplate read them back on later postbacks, so a first load
 * must have run. Preview and save both go through SaveQuote, which advances the quote counter,
 * writes quote fields and product flags to the opportunity when saving, then has generateTamplate
 * build the PDF with MigraDocCore, attach it to a history record when saving, and offer it for
 * download or mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.IO;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;
using System.Security.Principal;
using System.ComponentModel;
using System.Text;
using Act.Shared;
using Quoting4ActLanguage;
using System.Drawing.Imaging;
using System.Data;
using System.Web.Services;
using Act.Framework;
using Act.Framework.Global;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;
using Act.Web.Framework;
using Act4QuoteWeb;
using Act.Framework.CustomEntities;
using System.Globalization;
using System.Linq;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;
using Style = MigraDocCore.DocumentObjectModel.Style;
using Unit = MigraDocCore.DocumentObjectModel.Unit;

namespace WebForProductQuote
{
    public partial class WebForm_ProductQuote : Act.Web.Framework.Page
    {
        /// <summary>
        /// Shared resource lookup; the product table's column names come from it, so every later
        /// access to a product column by name must pass the same key through lang.GetString.
        /// </summary>
        LanguageSelector lang = LanguageSelector.GetInstance();
        /// <summary>
        /// Product rows of the quote, one per opportunity product, with localized column names. On
        /// postbacks it is replaced by the copy kept in Session["dtable"], and createMainQuoteTable
        /// takes the PDF header texts from its columns.
        /// </summary>
        private DataTable dtable = new DataTable();
        DataTable tblTax = new DataTable();
        Dictionary<Contact, Guid> idList = new Dictionary<Contact, Guid>();
        /// <summary>
        /// Tax rows with columns ID, Tax Type, Tax Value and Enabled. Other methods address them by
        /// position: 1 is the name, 2 the value and 3 the enabled flag. Page_Load reads the table
        /// back from Session["Q4ATaxConfig"] on every request.
        /// </summary>
        DataTable dTableTaxes;
        /// <summary>
        /// Tax figure of the last sumCalculate call; that method resets it to zero before summing.
        /// </summary>
        decimal _taxAmount = 0.00m;
        /// <summary>
        /// First summed from the rounded product line totals in Page_Load, then replaced in
        /// sumCalculate by the sum of its four row buckets.
        /// </summary>
        decimal _ProductTotle = 0.00m;
        decimal _subtotle = 0.00m;
        decimal _totle = 0.00m;
        /// <summary>
        /// Exchange uplift from sumCalculate: the exchange percent applied to the rows ticked for
        /// foreign exchange.
        /// </summary>
        decimal _exchangeAmount;

        /// <summary>
        /// Settings for the current user and database, such as numbering, currency, colors, fonts,
        /// footer, logo and disclaimer. Changes to this instance last only for the request unless
        /// SaveConfig is called, which SaveQuote does after reloading it.
        /// </summary>
        ConfigurationItem citem = new ConfigurationItem();
        /// <summary>
        /// Created in Page_Load for the current user's logon and database, so each user has their
        /// own configuration.
        /// </summary>
        ConfigManager confMgr;

        /// <summary>
        /// The opportunity being quoted. It is the first entry of the list returned for the
        /// session's current opportunity ID.
        /// </summary>
        private Opportunity _opp
        {
            get;
            set;
        }

        /// <summary>
        /// Session manager stored in ACTSession under "New_ActSession_Manager"; every framework
        /// call on the page goes through it.
        /// </summary>
        private ACTSessionManager _actApp
        {
            get;
            set;
        }

        /// <summary>
        /// The first history type the framework returns. CreateHistoryRecord files the PDF
        /// attachment under this type.
        /// </summary>
        Act.Framework.Histories.HistoryType attachmentHistoryType
        {
            get;
            set;
        }

        /// <summary>
        /// The last history type whose name contains the localized QuoteDescriptor text, compared
        /// in lower case. It stays null when no type matches.
        /// </summary>
        public Act.Framework.Histories.HistoryType quoteHistoryType
        {
            get;
            set;
        }

        /// <summary>
        /// Contacts of the opportunity. They fill the contact dropdown, and loadProducts links each
        /// created entity to them.
        /// </summary>
        private Act.Framework.Contacts.ContactList oppConList
        {
            get;
            set;
        }

        /// <summary>
        /// One-entry list holding _opp, passed where the framework wants an opportunity list.
        /// </summary>
        Act.Framework.Opportunities.OpportunityList _opplst
        {
            get;
            set;
        }

        /// <summary>
        /// Contact chosen in the dropdown. Its company, name and address fill the ship-to boxes and
        /// the sold-to block of the PDF.
        /// </summary>
        Act.Framework.Contacts.Contact oppCon;

        /// <summary>
        /// Current HttpContext, captured in Page_Load; generateTamplate stores the file path and
        /// name in its session.
        /// </summary>
        private HttpContext context
        {
            get;           
            set;
        }
        /// <summary>
        /// Runs on every request. The first load checks activation, builds the tax grid, fills
        /// default fields and computes totals once. Every load re-reads session state, labels,
        /// configuration, the opportunity and its contacts. When the opportunity has no contacts,
        /// the product part is skipped and the Calculate and Save buttons are disabled.
        /// </summary>
        [WebMethod(EnableSession=true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // An install that is not activated ends the request with an exception, before any
                // tax table is put in session.
                if (!WebForProductQuoteV1.WebHelper.CheckActivation(ACTSessionManager.ACTSession, ACTSessionManager.Framework, true))
                {
                    throw new Exception("Program not activated - Quoting4Act");
                }
                dTableTaxes = new DataTable();
                // The column order matters: the edit, toggle and save code reads Tax Type, Tax
                // Value and Enabled as indexes 1, 2 and 3.
                dTableTaxes.Columns.Add("ID",typeof(Guid));
                dTableTaxes.Columns.Add("Tax Type", typeof(string));
                dTableTaxes.Columns.Add("Tax Value", typeof(float));
                dTableTaxes.Columns.Add("Enabled", typeof(bool));
                // The table goes into session before any rows exist. The tax rows added further
                // down in this first load are added to this same table object.
                Session["Q4ATaxConfig"] = dTableTaxes;
                foreach (DataColumn col in dTableTaxes.Columns)
                {
                    // ID is kept internal and gets no grid column, so Tax Type is the first shown
                    // column. That is why RowUpdating reads NewValues[0] as the type and
                    // NewValues[1] as the value.
                    if (col.ColumnName == "ID")
                    {
                        continue;
                    }
                    // Bool columns become checkbox template columns whose header and cell controls
                    // come from GridViewCheckBoxTemplate, keyed by the column name. All other
                    // columns are plain bound text.
                    if (col.DataType.Equals(typeof(bool)))
                    {
                        TemplateField templateCheckBox = new TemplateField();
                        templateCheckBox.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                        templateCheckBox.HeaderTemplate = new GridViewCheckBoxTemplate(DataControlRowType.Header, col.ColumnName, col.ColumnName, col.ColumnName);
                        templateCheckBox.ItemTemplate = new GridViewCheckBoxTemplate(DataControlRowType.DataRow, col.ColumnName, col.ColumnName, col.ColumnName);
                        dgvTaxes.Columns.Add(templateCheckBox);
                        continue;
                    }
                    else
                    {
                        BoundField bf = new BoundField();
                        bf.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                        bf.HeaderText = col.ColumnName;
                        bf.DataField = col.ColumnName;
                        dgvTaxes.Columns.Add(bf);
                    }
                }
                dgvTaxes.DataSource = dTableTaxes;
                dgvTaxes.DataBind();
            }
            // Read on every request, so the postback handlers work on the table kept in session
            // rather than on a new empty one.
            dTableTaxes = Session["Q4ATaxConfig"] as DataTable;
            context = System.Web.HttpContext.Current;
            // Resets the file keys on each load; generateTamplate sets them again only when
            // download or mail is chosen.
            context.Session.Add("pdfFile", null);
            context.Session.Add("filename", null);
            _actApp = (ACTSessionManager)ACTSessionManager.ACTSession["New_ActSession_Manager"];
            // The configuration is stored per user logon and per database.
            confMgr = new ConfigManager(_actApp.Framework.CurrentUser.UserLogOn, _actApp.Framework.CurrentDatabase);
            LinkButton_setting.Text = lang.GetString("Document_Settings");
            Label_oppPro.Text = lang.GetString("label_pList");
            Label_QuoteInfor.Text = lang.GetString("gbx_QInfo");
            Label_oppName.Text = lang.GetString("label_oppName");
            Label_ConName.Text = lang.GetString("label_conName");
            LabelEmail.Text = lang.GetString("label_email");
            LabelPhoneNum.Text = lang.GetString("label_phonNum");
            Label_Rmgr.Text = lang.GetString("label_RMgr");
            LabelDHType.Text = lang.GetString("label_DHType");
            Label_Product_total.Text = lang.GetString("Product_Total");
            Label_shippingCost.Text = lang.GetString("Shipping");
            Label_QuoteCultulation.Text = lang.GetString("gbx_quoteTotle");
            // The rate labels say (%) because sumCalculate divides the rate boxes by 100.
            Label_taxRate.Text = lang.GetString("Tax_Rate") + "(%)";
            Label_TaxAmount.Text = lang.GetString("Tax_Amount") + "($)";
            Label_subtotle.Text = lang.GetString("Col_Subtotle") + "($)";
            Label_FEAmount.Text = lang.GetString("Foreign_Exchange_Amount") + "($)";
            Label_Total.Text = lang.GetString("Total");
            Button_Calculate.Text = lang.GetString("Calculate");
            CheckBox_tSave.Text = lang.GetString("checkBox_print");
            CheckBox_tMail.Text = lang.GetString("checkBox_sendQmail");
            checkBox_isInner.Text = lang.GetString("checkBox_isInner");
            Button_saveQuote.Text = lang.GetString("buttonSave");
            Button_Cancel.Text = lang.GetString("bntCancel");
            Label_QuotNumber.Text = lang.GetString("label_QuoteNumber");

            // Shipping starts at 0 so the decimal.Parse calls in sumCalculate and SaveQuote have a
            // number on the first calculation.
            if (!Page.IsPostBack) TextBox_shipping.Text = "0";
            //clean the file
            if (!ConfigManager.imgPath.Equals(string.Empty))
            {
                // Removes generated .pdf, .eml and .gz files whose creation date is more than two
                // days before today. Only dates are compared: a file made three days ago gives 3
                // and is deleted, while one made two days ago gives 2 and stays.
                DirectoryInfo tdir = new DirectoryInfo(ConfigManager.imgPath);
                FileInfo[] existingpdfs = tdir.GetFiles("*.pdf");
                foreach (FileInfo fi in existingpdfs)
                {
                    TimeSpan t = DateTime.Today.Subtract(fi.CreationTime.Date);
                    if (t.TotalDays > 2)
                    {
                        System.IO.File.Delete(fi.FullName);
                    }
                }
                FileInfo[] existingemails = tdir.GetFiles("*.eml");
                foreach (FileInfo fi in existingemails)
                {
                    TimeSpan t = DateTime.Today.Subtract(fi.CreationTime.Date);
                    if (t.TotalDays > 2)
                    {
                        System.IO.File.Delete(fi.FullName);
                    }
                }
                FileInfo[] existinggzs = tdir.GetFiles("*.gz");
                foreach (FileInfo fi in existinggzs)
                {
                    TimeSpan t = DateTime.Today.Subtract(fi.CreationTime.Date);
                    if (t.TotalDays > 2)
                    {
                        System.IO.File.Delete(fi.FullName);
                    }
                }
            }
            // A missing configuration is replaced by a default one and saved at once, so later
            // LoadConfig calls in SaveQuote and on postbacks return an item.
            citem = confMgr.LoadConfig();
            if (citem == null)
            {
                citem = new ConfigurationItem();
                confMgr.SaveConfig(citem);
            }
            if (!Page.IsPostBack)
            {
                // Each configured tax type becomes an enabled row with a new ID. This happens on
                // the first load only, so postbacks keep whatever the tax grid handlers have done
                // to the table.
                if(citem.TaxTypes != null)
                {

                    foreach (string ttype in citem.TaxTypes.Keys)
                    {
                        float tfloat = citem.TaxTypes[ttype];
                        dTableTaxes.Rows.Add(Guid.NewGuid(),ttype, tfloat,true);
                    }
                }
            }
            if (!Page.IsPostBack)
            {
                BindGrid();
            }
            //Get the curernt opportunity
            Guid _oppID = new Guid(_actApp.Opportunities.CurrentOpportunityID);
            // The lookup returns a list and its first entry is used, so the page needs a current
            // opportunity in the session manager.
            _opplst = _actApp.Framework.Opportunities.GetOpportunitiesByID(null, new Guid[] { _oppID });
            _opp = _opplst[0];

            //email
            TextBox_email.Text =  _opp.Name;

            
            // These contacts drive the rest of the load; with none, the product table and defaults
            // below are not built.
            oppConList=_opp.GetContacts(null);
            TextBox_opportunityName.Text = _opp.Name;
            ListItem[] contactItems = new ListItem[oppConList.Count];
            int dex = 0;
            dtable = new DataTable();
            // The chosen value is read before the items are cleared, because clearing the list
            // drops the selection.
            string selectedContact = DropDownList_ContactName.SelectedValue;
            DropDownList_ContactName.Items.Clear();
            foreach (Contact _oppCon in oppConList)
            {
                string _conID = _oppCon.ID.ToString();
                string _conName = _oppCon.FullName;
                contactItems[dex] = new ListItem(_conName, _conID);
                dex++;
            }
            DropDownList_ContactName.Items.AddRange(contactItems);
            if (DropDownList_ContactName.Items.Count > 0)
            {
                // A postback keeps the contact the user chose.
                DropDownList_ContactName.SelectedValue = IsPostBack && DropDownList_ContactName.Items.FindByValue(selectedContact) != null ? selectedContact : DropDownList_ContactName.Items[0].Value;
               
                // Both history types are picked here, once per load, for use by
                // CreateHistoryRecord.
                Act.Framework.Histories.HistoryType [] historyTypes = _actApp.Framework.Histories.GetHistoryTypes();
                if (historyTypes.Length > 0) { attachmentHistoryType = historyTypes[0]; }
                // Every match overwrites the previous one, so the last matching type wins.
                foreach (Act.Framework.Histories.HistoryType h in historyTypes)
                {
                    if (h.Name.ToLower().Contains(lang.GetString("QuoteDescriptor").ToLower()))
                    {
                        quoteHistoryType = h;
                    }
                }

                // The phone field is found by its alias; the same lookup is repeated in
                // generateTamplate and in the contact change handler.
                MutableEntityFieldDescriptor phoneField = (from F in _actApp.Framework.Contacts.GetMutableEntityFieldDescriptors()
                                                           where F.Alias == "PHONE"
                                                           select F).FirstOrDefault();

                // The contact is fetched again by the ID in the selected item, not taken from
                // oppConList.
                Guid id = new Guid(DropDownList_ContactName.SelectedItem.Value);
                Contact contact = _actApp.Framework.Contacts.GetContactsByID(null, id)[0];
                oppCon = contact;
                TextBox_email.Text = contact.ValidEmailAddress;
                TextBox_phone.Text = GetObjectValue(phoneField.GetValue(contact));
                TextBox_RecordManager.Text = _actApp.Framework.CurrentUser.Contact.FullName;
                CustomEntityList<OpportunityProduct> products = _opp.GetProducts(null);
                // Column names are localized texts, so the same lang keys must be used when
                // reading the table or finding checkbox controls. The three bool columns, at
                // positions 8, 9 and 10, become checkboxes, and createMainQuoteTable hides columns
                // by these positions.
                dtable.Columns.Add(lang.GetString("Quantity"));
                dtable.Columns.Add(lang.GetString("Name"));
                dtable.Columns.Add(lang.GetString("Item_Number"));
                dtable.Columns.Add(lang.GetString("Unit_Cost"));
                dtable.Columns.Add(lang.GetString("Unit_Price"));
                dtable.Columns.Add(lang.GetString("Adjusted_Price"));
                dtable.Columns.Add(lang.GetString("Discount"));
                dtable.Columns.Add(lang.GetString("Total_Price"));
                dtable.Columns.Add(new DataColumn(lang.GetString("Tax_Included"), typeof(bool)));
                dtable.Columns.Add(new DataColumn(lang.GetString("Apply_foreign_exchange"), typeof(bool)));
                // This column name is a literal, not a resource, and SaveQuote finds its checkbox
                // by the same literal.
                dtable.Columns.Add(new DataColumn("Deposit Override", typeof(bool)));

                _actApp.Framework.Products.GetFieldDescriptors();

                foreach (OpportunityProduct _op in products)
                {  
                    DataRow newrow = dtable.NewRow();
                    newrow[lang.GetString("Quantity")] = Convert.ToInt32(_op.Quantity);
                    newrow[lang.GetString("Name")] = _op.Name;
                   
                        newrow[lang.GetString("Adjusted_Price")] = Math.Round(_op.DiscountPrice, 2);
                   
                    newrow[lang.GetString("Item_Number")] = _op.ItemNumber;
                    newrow[lang.GetString("Unit_Cost")] = Math.Round(_op.Cost, 2);
                    newrow[lang.GetString("Unit_Price")] = Math.Round(_op.Price, 2);
                    // The line total is the discounted unit price times the quantity, rounded to
                    // cents with decimal half-to-even rounding. For example, 19.995 × 3 = 59.985
                    // becomes 59.98. The same rounded value is added to _ProductTotle.
                    newrow[lang.GetString("Total_Price")] = Math.Round(_op.DiscountPrice * _op.Quantity * 1.00m, 2);
                    _ProductTotle += Math.Round(_op.DiscountPrice * _op.Quantity * 1.00m, 2);
                    // Discount is stored as a fraction of the list price: price 100 and discounted
                    // price 80 give 0.2. A zero price gives 0, which avoids dividing by zero.
                    if (_op.Price > 0.00m)
                    {
                        newrow[lang.GetString("Discount")] = Math.Round((_op.Price - _op.DiscountPrice) / _op.Price, 2);
                    }
                    else
                    {
                        newrow[lang.GetString("Discount")] = 0.00f;
                    }
                    // New rows default to taxed, without exchange, and without deposit override. A
                    // stored quote overwrites these flags further down.
                    newrow[lang.GetString("Tax_Included")] = true;
                    newrow[lang.GetString("Apply_foreign_exchange")] = false;
                    newrow["Deposit Override"] = false;
                    dtable.Rows.Add(newrow);
                    
                }

                // The product grid is emptied and its columns cleared on every load. It is rebuilt
                // from a table in whichever branch runs below.
                GridView_product.DataSource = null;
                GridView_product.DataBind();
                GridView_product.Columns.Clear();
                GridView_product.AutoGenerateColumns = true;
                // First load: the columns are built from the fresh dtable and the form defaults
                // are set from configuration or from a quote already stored on the opportunity.
                if (!IsPostBack)
                {
                    GridView_product.AutoGenerateColumns = false;
                    Session.Add("sortIndex", null);
                    Session.Add("sortOrder", null);
                    Session.Add("dtable", null);

                    
                    // Expiry comes from configuration and the deposit deadline is ten days from
                    // today, unless a stored quote gives a deposit date.
                    Calendar_expire.SelectedDate = citem.validto;
                    Calendar_depositUntil.SelectedDate = DateTime.Today.AddDays(10);

                    TextBox_currency.Text = citem.defaultCurrency;
                    CheckBox_includeForeignExchange.Checked = citem.hasExchange;
                    CheckBox_showGridLine.Checked = citem.showgridLine;
                    // The exchange boxes can be edited only while foreign exchange is switched on;
                    // fExchangeIncluded keeps them in step later.
                    TextBox_exchangePercent.Enabled = CheckBox_includeForeignExchange.Checked;
                    TextBox_exchangeRate.Enabled = CheckBox_includeForeignExchange.Checked;
                    foreach (DataColumn col in dtable.Columns)
                    {
                        if (col.DataType.Equals(typeof(bool)))
                        {
                            TemplateField templateCheckBox = new TemplateField();
                            templateCheckBox.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                            templateCheckBox.HeaderTemplate = new GridViewCheckBoxTemplate(DataControlRowType.Header, col.ColumnName, col.ColumnName, col.ColumnName);
                            templateCheckBox.ItemTemplate = new GridViewCheckBoxTemplate(DataControlRowType.DataRow, col.ColumnName, col.ColumnName, col.ColumnName);
                            GridView_product.Columns.Add(templateCheckBox);
                            continue;
                        }
                        else
                        {
                            BoundField bf = new BoundField();
                            bf.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                            bf.HeaderText = col.ColumnName;
                            bf.DataField = col.ColumnName;
                            GridView_product.Columns.Add(bf);
                        }
                    }
                    GridView_product.DataSource = dtable;
                    GridView_product.DataBind();

                    Session.Add("dgv", null);
                    // The grid control itself goes into session. sumCalculate, SaveQuote and
                    // loadProducts read its rows and checkboxes from this stored instance.
                    Session["dgv"] = GridView_product;
                    Session["dtable"] = dtable;
                    //shipto

                    string[] _addrKeys = new string[] { "ADDRESS_1", "ADDRESS_2", "CITY", "STATE", "ZIP_CODE" };
                    MutableEntityFieldDescriptor[] list = _actApp.Framework.Contacts.GetMutableEntityFieldDescriptors();
                    string useraddress = "";
                    string coneaddress = "";
                    int index = 0;
                    // Lines are joined by position: keys 0, 1 and 3 end with a newline, and keys 2
                    // and 4 end with ", ". Street, suite, city, state and zip therefore give
                    // "street\nsuite\ncity, state\nzip, ".
                    foreach (string key in _addrKeys)
                    {
                        try
                        {
                            MutableEntityFieldDescriptor addressField = (from F in list
                                                                         where F.Alias == key
                                                                         select F).FirstOrDefault();

                            if ((index % 2 > 0) || index == 0)
                            {
                                useraddress += GetObjectValue(addressField.GetValue(_actApp.Framework.CurrentUser.Contact)) + "\n";
                                coneaddress += GetObjectValue(addressField.GetValue(oppCon)) + "\n";

                            }
                            else
                            {
                                useraddress += GetObjectValue(addressField.GetValue(_actApp.Framework.CurrentUser.Contact)) + ", ";
                                coneaddress += GetObjectValue(addressField.GetValue(oppCon)) + ", ";
                            }
                        }
                        catch (Exception)
                        {
                            // A field not found by its alias leaves addressField null, so the call
                            // throws. That key is then skipped and the text built so far is kept.
                            useraddress = useraddress??"";
                            coneaddress = coneaddress??"";
                        }

                        index++;
                    }
                    if(string.IsNullOrEmpty(TextBox_shipName.Text.Trim())&&string.IsNullOrEmpty(TextBox_shippCompanyName.Text.Trim())&&
                        string.IsNullOrEmpty(TextBox_ShipTo.Text.Trim()))
                    {
                    TextBox_ShipTo.Text = coneaddress;
                        }
                    // The ship-to boxes end up filled from the chosen contact: the company, the
                    // full name, and a block with a leading newline, the address, the email and
                    // the phone.
                    TextBox_shippCompanyName.Text = oppCon.Company;
                   TextBox_shipName.Text = oppCon.FullName;
                   
                    TextBox_ShipTo.Text = Environment.NewLine + coneaddress + Environment.NewLine + oppCon.ValidEmailAddress + Environment.NewLine + TextBox_phone.Text;

                    // The counter was advanced by SaveQuote on the last preview or save of an
                    // opportunity that had no number yet.
                    string counter = citem.quoteNumberConf.ToString();
                    //generate quote number
                    object storedQuoteNumber = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "quote number").GetValue(_opp);

                    // Without a stored quote number, a new one is built from the prefix and the
                    // counter with three zeros in front. Prefix Q and counter 7 give Q_0007;
                    // counter 123 gives Q_000123.
                    if (string.IsNullOrEmpty(this.GetFieldValue<string>(storedQuoteNumber)))
                    {
                        TextBox_QuoteNumber.Text = citem.quoteProffix + "_" + counter.PadLeft(counter.Length + 3, '0');
                    }
                    else
                    {
                        // A quote already saved on the opportunity is reloaded: its number,
                        // currency, deposit date, enabled taxes, shipping and per-product flags
                        // replace the defaults.
                        TextBox_QuoteNumber.Text = this.GetFieldValue<string>(storedQuoteNumber);
                        TextBox_currency.Text = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "quote currency")?.GetValue(_opp)?.ToString();
                        object depositDate = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "deposit required")?.GetValue(_opp);
                        if (depositDate != null)
                        {
                            Calendar_depositUntil.SelectedDate = (DateTime)depositDate;

                        }
                        string applicableTaxes = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "applicable taxes")?.GetValue(_opp)?.ToString();
                        if (!string.IsNullOrEmpty(applicableTaxes))
                        {
                            // SaveQuote writes the enabled tax names joined by ';'. Each tax row
                            // is enabled exactly when its name is in that list; a trailing empty
                            // entry matches no row.
                            string[] split = applicableTaxes.Split(';');
                            foreach (DataRow r in dTableTaxes.Rows)
                            {
                               string tname= r[1]?.ToString();
                                if (split.Contains(tname))
                                {
                                    r[3] = true;
                                }
                                else
                                {
                                    r[3] = false;
                                }
                            }

                        }
                        // The stored shipping cost is shown as text; sumCalculate parses it back
                        // with decimal.Parse.
                        TextBox_shipping.Text = _opp.Fields["Shipping Cost", FieldNameType.Display]?.ToString();

                        //products
                        CustomEntityList<OpportunityProduct> storedProducts = _opp.GetProducts();
                        if (storedProducts != null)
                        {
                            // Stored flags are copied by position, so product r of this list must
                            // be row r of dtable.
                            for (int r = 0; r < storedProducts.Count; r++)
                            {
                                OpportunityProduct product = storedProducts[r];
                                dtable.Rows[r][lang.GetString("Tax_Included")] = product.Fields["Tax Included", FieldNameType.Display];
                                dtable.Rows[r][lang.GetString("Apply_foreign_exchange")] = product.Fields["Apply Foreign Exchange", FieldNameType.Display];
                                dtable.Rows[r]["Deposit Override"] = product.Fields["Deposit Override", FieldNameType.Display];
                            }
                        }
                        // The tax grid is rebound to show the reloaded enabled flags, and the
                        // product grid to show the stored product flags.
                        BindGrid();
                        GridView_product.DataSource = dtable;
                        GridView_product.DataBind();
                    }
                }
                else
                {
                    // On postbacks the rows come from the first load's table kept in session, not
                    // from the table just rebuilt above.
                    dtable = (DataTable)Session["dtable"];
                    citem = confMgr.LoadConfig();
                    GridView_product.AutoGenerateColumns = false;
                    // The columns are added back because they were cleared above.
                    foreach (DataColumn col in dtable.Columns)
                    {
                        if (col.DataType.Equals(typeof(bool)))
                        {
                            TemplateField templateCheckBox = new TemplateField();
                            templateCheckBox.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                            templateCheckBox.HeaderTemplate = new GridViewCheckBoxTemplate(DataControlRowType.Header, col.ColumnName, col.ColumnName, col.ColumnName);
                            templateCheckBox.ItemTemplate = new GridViewCheckBoxTemplate(DataControlRowType.DataRow, col.ColumnName, col.ColumnName, col.ColumnName);
                            GridView_product.Columns.Add(templateCheckBox);
                            continue;
                        }
                        else
                        {
                            BoundField bf = new BoundField();
                            bf.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                            bf.HeaderText = col.ColumnName;
                            bf.DataField = col.ColumnName;
                            GridView_product.Columns.Add(bf);
                        }
                    }
                    GridView_product.DataSource = dtable;
                    GridView_product.DataBind();
                    GridView_product.AllowSorting = true;

                    // The freshly bound grid is stored again, so later handlers in this request
                    // read its rows.
                    Session["dgv"] = GridView_product;
                    string counter = citem.quoteNumberConf.ToString();
                    // The number is regenerated only when the box is empty, so a number typed by
                    // the user is kept.
                    if (TextBox_QuoteNumber.Text.Equals(""))
                    {
                        TextBox_QuoteNumber.Text = citem.quoteProffix + "_" + counter.PadLeft(counter.Length + 3, '0');

                    }
                }
                // Shows the sum of the rounded line totals collected while building dtable.
                TextBox_ProductTotal.Text = Math.Round(_ProductTotle, 2).ToString("0.00");
            }
            else {
                // With no contact, there is nothing to quote to, so calculating and saving are
                // blocked.
                Button_Calculate.Enabled = false;
                Button_saveQuote.Enabled = false;
            }
            if (!Page.IsPostBack)
            {
                // Postbacks recalculate only through the Calculate, preview and save handlers.
                sumCalculate();
            }
        }
    #region tax grid
        /// <summary>
        /// The checkbox column's template is not kept across postbacks, so before each render of a
        /// postback it is added again and the grid bound; the first load has both already.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                return;
            }
            // Any template column still on the grid is removed first, so the Enabled column
            // appears only once.
            foreach (TemplateField lost in dgvTaxes.Columns.OfType<TemplateField>().ToList())
            {
                dgvTaxes.Columns.Remove(lost);
            }
            TemplateField enabledColumn = new TemplateField();
            enabledColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
            enabledColumn.HeaderTemplate = new GridViewCheckBoxTemplate(DataControlRowType.Header, "Enabled", "Enabled", "Enabled");
            enabledColumn.ItemTemplate = new GridViewCheckBoxTemplate(DataControlRowType.DataRow, "Enabled", "Enabled", "Enabled");
            dgvTaxes.Columns.Add(enabledColumn);
            BindGrid();
        }

        /// <summary>
        /// Null gives default(T), and anything else goes through Convert.ChangeType, so a value
        /// that cannot be converted to T throws.
        /// </summary>
        private T GetFieldValue<T>(object val)
        {
            if (val == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(val, typeof(T));
        }

        /// <summary>
        /// Writes the edited type and value into the same row of the session table, leaves edit
        /// mode and rebinds. The grid row index is used as the table row index, so the two orders
        /// must match.
        /// </summary>
        protected void GridView1_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            dTableTaxes.Rows[e.RowIndex][1] = e.NewValues[0];
            dTableTaxes.Rows[e.RowIndex][2] = e.NewValues[1];
            dTableTaxes.AcceptChanges();
            dgvTaxes.EditIndex = -1;
            BindGrid();
        }
        /// <summary>
        /// An index of -1 means no row. The index is used directly on the table, and the grid is
        /// rebound after the removal.
        /// </summary>
        protected void GridView_RowDeleting(Object sender, GridViewDeleteEventArgs e)
        {
            if (e.RowIndex != -1)
            {
                if(e.RowIndex==0 && dTableTaxes.Rows.Count==0)
                {
                    return;
                }
                dTableTaxes.Rows.RemoveAt(e.RowIndex);
                BindGrid();
            }
        }
        /// <summary>
        /// Flips the Enabled flag of the row chosen by the row-click script set in RowCreated. A
        /// null or DBNull flag is left alone, and the table gains no rows here.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            GridViewRow row = dgvTaxes.SelectedRow;
            if(row!=null)
            {
                int index = row.RowIndex;
                object enabledValue = dTableTaxes.Rows[index][3];
                if (enabledValue != null && enabledValue.GetType() != typeof(DBNull))
                {
                    bool check = Convert.ToBoolean(enabledValue);
                    dTableTaxes.Rows[index][3] = !check;
                }
            }          
            BindGrid();
          
        }
        /// <summary>
        /// Each data row not being edited gets a click script that posts back "Select$index". This
        /// is how a row becomes SelectedRow for btnAdd_Click.
        /// </summary>
        protected void GridView1_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow && !e.Row.RowState.HasFlag(DataControlRowState.Edit))
            {
                    e.Row.Attributes.Add("onclick", Page.ClientScript.GetPostBackEventReference((Control)sender, "Select$" + e.Row.RowIndex.ToString()));
            }
        }
        /// <summary>
        /// Puts the clicked row in edit mode; RowUpdating or RowCancelingEdit resets EditIndex to
        /// -1.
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
        /// Every handler of the tax grid calls this so the grid shows the table's current rows.
        /// </summary>
        private void BindGrid()
        {
            dgvTaxes.DataSource = dTableTaxes;
            dgvTaxes.DataBind();
        }
        #endregion

        /// <summary>
        /// Get the string value from object
        /// </summary>
        /// <param name="value"></param>
        /// <returns>string value</returns>
        private string GetObjectValue(object value)
        {
            // Null becomes an empty string, so an empty field adds nothing to the address and
            // phone texts.
            if (value != null)
            {
                return value.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// To generate a .pdf record about the quotation
        /// with the information contained in the GridView and the Web Form.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        [WebMethod(EnableSession=true)]
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            // A preview renders the PDF but writes nothing to the opportunity and creates no
            // history record.
            SaveQuote(true);
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="previewOnly">If set to true, file will only be created and displayed and not saved.</param>
        private void SaveQuote(bool previewOnly)
        {
            // The product flags and totals are read from the grid Page_Load stored in session; a
            // new GridView is used only when none is stored.
            GridView gdv = new GridView();
            if (Session["dgv"] != null)
            {
                gdv = (GridView)Session["dgv"];
            }
            // The configuration is reloaded, updated from the form and saved below, so the PDF's
            // styling and the next page load use these choices.
            citem = confMgr.LoadConfig();
            citem.showgridLine = CheckBox_showGridLine.Checked;
            citem.hasExchange = CheckBox_includeForeignExchange.Checked;
            TextBox_exchangePercent.Enabled = CheckBox_includeForeignExchange.Checked;
            TextBox_exchangeRate.Enabled = CheckBox_includeForeignExchange.Checked;
            citem.validto = Calendar_expire.SelectedDate;
            // Opportunity fields are found by display name, compared in lower case. A field that
            // does not exist gives null, and the GetValue or SetValue call on it throws.
            MutableEntityFieldDescriptor quoteNumberField = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "quote number");
            MutableEntityFieldDescriptor quoteDateField = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "deposit required");
           
            MutableEntityFieldDescriptor applicableTaxField = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "applicable taxes");
            MutableEntityFieldDescriptor quotecurrencyField = _actApp.Framework.Opportunities.GetMutableEntityFieldDescriptors().FirstOrDefault(x => x.DisplayName.ToLower() == "quote currency");
            // A blank currency box leaves the configured default unchanged.
            if (!string.IsNullOrEmpty(TextBox_currency.Text.Trim()))
            {
                citem.defaultCurrency = TextBox_currency.Text;
                
            }
            if(string.IsNullOrEmpty(GetObjectValue(quoteNumberField.GetValue(_opp))))
            {
                // When the opportunity has no quote number yet, the preview or save gives out the
                // shown number, so the counter moves on once in this call.
                citem.quoteNumberConf = citem.quoteNumberConf + 1;
                }
            confMgr.SaveConfig(citem);
            // Totals are recomputed from the current text boxes before saving and rendering, so
            // the PDF shows the figures that were entered.
            sumCalculate();
            if (!previewOnly)
            {
                // The deposit deadline is written both to the deposit field and to the estimated
                // close date.
                quoteDateField.SetValue(_opp, Calendar_depositUntil.SelectedDate);
                quoteNumberField.SetValue(_opp, TextBox_QuoteNumber.Text);
                _opp.EstimatedCloseDate = Calendar_depositUntil.SelectedDate;
                 string tax = "";
                // Enabled tax names are joined with ';' after each one, for example "GST;PST;".
                // This is the form Page_Load splits when it reloads the quote.
                foreach (DataRow r in dTableTaxes.Rows)
                {
                    bool enabled = false;
                    if (r[3] != null)
                    {
                        enabled = (bool)r[3];
                    }
                    if (enabled)
                    {
                    string taxName = r[1]?.ToString();
                    if (!string.IsNullOrEmpty(taxName))
                    {
                        tax = tax + taxName + ";";
                    }
                    }
                    }
                applicableTaxField.SetValue(_opp, tax);
                //set quote currency
                quotecurrencyField.SetValue(_opp, TextBox_currency.Text);
                
                // The shipping text must parse as a decimal, or the save stops here with an
                // exception before the products are written.
                _opp.Fields["Shipping Cost", FieldNameType.Display] = decimal.Parse(TextBox_shipping.Text);
                _opp.Update();
                // Flags are written by position, so product r must be grid row r. The checkbox IDs
                // are the localized column names.
                CustomEntityList<OpportunityProduct> products = _opp.GetProducts();
                if (products != null)
                {
                    for (int r = 0; r < products.Count; r++)
                    {
                        OpportunityProduct product = products[r];
                        // The flags are what the user ticked in the grid's checkboxes, whose IDs
                        // are the column names.
                        product.Fields["Tax Included", FieldNameType.Display] = ((CheckBox)gdv.Rows[r].FindControl(lang.GetString("Tax_Included"))).Checked;
                        product.Fields["Apply Foreign Exchange", FieldNameType.Display] = ((CheckBox)gdv.Rows[r].FindControl(lang.GetString("Apply_foreign_exchange"))).Checked;
                        product.Fields["Deposit Override", FieldNameType.Display] = ((CheckBox)gdv.Rows[r].FindControl("Deposit Override")).Checked;
                        product.Update();
                    }
                }
                
            }

            // Both preview and save render the PDF; previewOnly only decides whether a history
            // record is created.
            generateTamplate(gdv,TextBox_QuoteNumber.Text, previewOnly);
        }

        /// <summary>
        /// Save the quotation to self database and generate a pdf for it.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        [WebMethod(EnableSession=true)]
        protected void Button_saveQuote_Click(object sender, EventArgs e)
        {
            SaveQuote(false);
        }

        /// <summary>
        /// Recalculates from the current text boxes and the checkboxes of the stored grid.
        /// </summary>
        protected void CalculateClick(object sender, EventArgs e)
        {
            sumCalculate();
        }

        /// <summary>
        /// Splits each product row's Total_Price into four buckets by its Tax_Included and
        /// Apply_foreign_exchange checkboxes. It then derives the exchange amount, subtotal, tax,
        /// total and deposit and writes them to the text boxes. The deposit, tax and exchange
        /// percent boxes must hold decimal text, or decimal.Parse throws.
        /// </summary>
        public void sumCalculate()
        {
            GridView gdv = new GridView();
            if (Session["dgv"] != null)
            {
                gdv = (GridView)Session["dgv"];
            }

            _taxAmount = 0.00m;
            _totle = 0.00m;
            _subtotle = 0.00m;
            _exchangeAmount = 0.00m;
            decimal taxprod = 0.00m;
            decimal taxExchange = 0.00m;
            decimal taxExchangeProd = 0.00m;
            decimal nontax = 0.00m;
            int colNumber = 0;
            // The deposit box holds a percent: 10 becomes 0.10.
            decimal deposit_perc = (decimal.Parse(TextBox_depositR.Text)) / (100M);
            //find subtotal column 
            foreach (TableCell t in gdv.HeaderRow.Cells)
            {
                // This finds the column whose header is the localized Total_Price. If no header
                // matches, colNumber stays 0, which is the Quantity column.
                if (t.Text.Equals(lang.GetString("Total_Price")))
                {
                    colNumber = gdv.HeaderRow.Cells.GetCellIndex(t);
                    break;
                }
            }
            foreach (GridViewRow gvr in gdv.Rows)
            {
                // Every cell with a child control is taken to hold a checkbox; the first control's
                // ID is used to find it.
                int i = 0;
                List<CheckBox> cbList = new List<CheckBox>();
                string controlID = "";
                foreach (TableCell t in gvr.Cells)
                {
                    Control tempControl;
                    if (t.Controls.Count > 0)
                    {
                        tempControl = t.Controls[0];
                        i = gvr.Cells.GetCellIndex(t);
                        controlID = tempControl.ID;
                        cbList.Add((CheckBox)gvr.Cells[i].FindControl(controlID));
                    }
                }
                bool isfExchange = false;
                // A row with no Tax_Included checkbox counts as taxed and without exchange.
                bool isTax = true;
                foreach (CheckBox cb in cbList)
                {
                    if (cb.ID.Equals(lang.GetString("Apply_foreign_exchange")))
                    {
                        if (cb != null && cb.Checked)
                        {
                            isfExchange = true;
                        }
                        else
                        {
                            isfExchange = false;
                        }

                    }
                    if (cb.ID.Equals(lang.GetString("Tax_Included")))
                    {
                        if (cb != null && cb.Checked)
                        {
                            isTax = true;
                        }
                        else
                        {
                            isTax = false;
                        }
                    }
                }
                // Each row falls into exactly one bucket: taxed with exchange, taxed only,
                // exchange only, or neither.
                if (isfExchange | isTax)
                {
                    if (isfExchange && isTax)
                    {
                        taxExchangeProd += decimal.Parse(gvr.Cells[colNumber].Text);
                    }
                    else if (isTax)
                    {
                        taxprod += decimal.Parse(gvr.Cells[colNumber].Text);
                    }
                    else if (isfExchange)
                    {
                        taxExchange += decimal.Parse(gvr.Cells[colNumber].Text);
                    }
                }

                else
                {
                    nontax += decimal.Parse(gvr.Cells[colNumber].Text);
                }
                i++;
            }
            // The box shows the field's value before it is replaced by the bucket sum on the next
            // line.
            TextBox_ProductTotal.Text = _ProductTotle.ToString("0.00");
            _ProductTotle = taxExchangeProd + taxprod + taxExchange + nontax;
            // Both rates are percents: 5 becomes 0.05.
            decimal _taxrate = decimal.Parse(TextBox_taxRate.Text) / 100M;
            decimal _exchangerate = decimal.Parse(TextBox_exchangePercent.Text) / 100m;

            // The exchange uplift applies only to rows ticked for exchange, whether they are taxed
            // or not.
            if (CheckBox_includeForeignExchange.Checked)
            {
                _exchangeAmount = taxExchangeProd * _exchangerate + taxExchange * _exchangerate;
            }
            else
            {
                // With exchange switched off, the percent is forced to 0.00 so the tax formula
                // below adds no uplift.
                TextBox_exchangePercent.Text = "0.00";
                _exchangerate = 0.00m;
            }
            if (TextBox_shipping.Text == "")
            {
                TextBox_shipping.Text = "0";
            }
            TextBox_exchangeRate.Text = _exchangeAmount.ToString("0.00");
            // The subtotal is products plus exchange uplift plus shipping. Example: buckets of 100
            // taxed with exchange, 200 taxed, 50 exchange only and 30 neither, with 10% exchange
            // and shipping 20, give an exchange amount of 15 and a subtotal of 415.
            _subtotle = _ProductTotle + _exchangeAmount + decimal.Parse(TextBox_shipping.Text);
            TextBox_Subtotal.Text = _subtotle.ToString("0.00");
            // Tax covers taxed rows, the uplift on taxed exchange rows, and shipping. Continuing
            // the example at 5%: 100 × 1.1 × 0.05 + 200 × 0.05 + 20 × 0.05 = 5.5 + 10 + 1 = 16.5,
            // so the total is 431.5.
            _taxAmount = taxExchangeProd * (1.00m + _exchangerate) * _taxrate + taxprod * _taxrate + decimal.Parse(TextBox_shipping.Text) * _taxrate;
            TextBox_TaxAmount.Text = _taxAmount.ToString("0.00");
            _totle = _subtotle + _taxAmount;
            TextBox_total.Text = Math.Round(_totle, 2).ToString("0.00");
            // The deposit is a percentage of the total: 10% of 431.5 gives 43.15.
            deposit_perc = _totle * deposit_perc;
            TextBox_depositV.Text = deposit_perc.ToString("0.00");
            // The memo prints the deposit amount and the calendar's DateTime in the current
            // culture, time part included; generateTamplate copies this memo into the PDF.
            TextBox_Memo.Text = "Deposit amount: $" + TextBox_depositV.Text + Environment.NewLine + "Deposit Before : " + Calendar_depositUntil.SelectedDate.ToString() + Environment.NewLine;
         }

        /// <summary>
        /// Upper-cases the text of whichever TextBox raised the event.
        /// </summary>
        public void txtChanged(object sender, EventArgs e)
        {
            TextBox y = (TextBox)sender;
            y.Text = y.Text.ToUpper();
        }
        /// <summary>
        /// Creates one custom sub-entity per row of the given grid. Each entity is linked to the
        /// opportunity's contacts, the opportunity and the current user. Fields are filled from
        /// cells whose column header equals the field's display name. Returns false after showing
        /// the error in an alert.
        /// </summary>
        public bool loadProducts(GridView table, Guid id)
        {
            GridView gdv = new GridView();
            if (Session["dgv"] != null)
            {
                gdv = (GridView)Session["dgv"];
            }
            #region CustomEntity
            CustomEntityManager cus = _actApp.Framework.CustomEntities;
            // The custom entity type is found by the localized TableProducts name.
            CustomEntityDescriptor desc = cus.GetCustomEntityDescriptor(lang.GetString("TableProducts"));
            CustomSubEntityManager<CustomSubEntity> subManger = cus.GetSubEntityManager<CustomSubEntity>(desc);
            CustomEntityFieldDescriptor[] fieldArray = subManger.GetCustomEntityFieldDescriptors();
            subManger.GetCustomEntities(null);
            try
            {
                foreach (GridViewRow g in table.Rows)
                {
                    // Each grid row becomes a new entity linked to the same contacts, opportunity
                    // and record manager.
                    CustomSubEntity entity = subManger.CreateCustomEntity();
                    entity.SetContacts(oppConList);
                    entity.SetOpportunities(_opplst);
                    entity.SetRecordManager(_actApp.Framework.CurrentUser);
                    CustomEntityFieldsList cel = entity.CustomEntityFields;
                    int cellIndex = 0;
                    // Each column is checked against every field descriptor; cellIndex follows the
                    // column, so cells and columns must line up one to one.
                    foreach (DataControlField bf in table.Columns)
                    {
                        foreach (CustomEntityFieldDescriptor F in fieldArray)
                        {
                            // The FKuID field gets the given ID on every pass, which ties every
                            // row's entity to that ID.
                            if (F.DisplayName.Equals("FKuID"))
                            {
                                F.SetValue(entity, id.ToString());
                            }

                            // A cell that holds a control is read as a checkbox, and only the
                            // Tax_Included field takes its state. Other fields in such a column
                            // are left unset.
                            if ((g.Cells[cellIndex].Controls.Count) > 0)
                            {

                                String cInnerControlID = g.Cells[cellIndex].Controls[0].ID;
                                CheckBox cInnerControl = (CheckBox)g.Cells[cellIndex].FindControl(cInnerControlID);
                                if (F.DisplayName.Equals(lang.GetString("Tax_Included")))
                                {
                                    if (cInnerControl != null && cInnerControl.Checked)
                                    {
                                        F.SetValue(entity, true);
                                    }
                                    else
                                    {
                                        F.SetValue(entity, false);
                                    }
                                }
                            }
                           else if (bf.HeaderText.Equals(F.DisplayName))
                            {
                                try
                                {
                                    // Rows with an empty product name are skipped. Text is stored
                                    // as decimal when it parses, then as int, otherwise as a
                                    // string. A field that fails is reported by the outer catch.
                                    if (!g.Cells[columnIndex(g, lang.GetString("Name"))].Text.Equals(""))
                                    {
                                        decimal number = 0.0m;
                                        int number2 = 0;
                                        if (decimal.TryParse(g.Cells[columnIndex(g, bf.HeaderText)].Text, out number))
                                        {
                                            F.SetValue(entity, number);
                                        }
                                        else if (int.TryParse(g.Cells[columnIndex(g, bf.HeaderText)].Text, out number2))
                                        {
                                            F.SetValue(entity, number2);
                                        }
                                        else
                                        {
                                            F.SetValue(entity, g.Cells[columnIndex(g, bf.HeaderText)].Text);
                                        }
                                     }
                                }
                                catch (Exception)
                                {
                                    throw;
                                }

                            }

                        }
                        cellIndex++;
                    }
                    // Each row's entity is saved on its own, so an exception partway through
                    // leaves the earlier rows saved.
                    entity.Update();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception text is JavaScript-encoded before it is put inside the alert
                // string.
                ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page), "UpdateMsg", "alert('" + HttpUtility.JavaScriptStringEncode(ex.ToString()) + "')", true);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Returns the position of the first bound cell whose DataField equals the name. When no
        /// cell matches, it returns the cell count, which is past the last cell.
        /// </summary>
        private int columnIndex(GridViewRow row,string columnName)
        {
            int index = 0;
           
            foreach (DataControlFieldCell cell in row.Cells)
            {
              if (cell.ContainingField is BoundField  &&
                        ((BoundField)cell.ContainingField).DataField.Equals(columnName))
                break;
                index++;
            }
            return index;
        }
        /// <summary>
        /// Opens the settings page in a 800 by 725 pop-up through a startup script.
        /// </summary>
        protected void Button_Link_Click(object sender, EventArgs e)
        {
            string link = "../Act4QuoteWeb/SettingsForm.aspx";

            #region popup window
            ScriptManager.RegisterStartupScript(this,
                typeof(Act.Web.Framework.Page),
                "opensetting",
                "var link = window.location.href; window.open('" + link + "', 'Setting','height=725,width=800');", true);
            #endregion

        }

        /// <summary>
        /// produce a pdf with above functions.
        /// </summary>
        /// <param name="gdv">the product grid</param>
        /// <param name="QNumber">the quote number</param>
        /// <param name="previewOnly">If set to true, no history record is created.</param>
        [WebMethod(EnableSession=true)]
        public void generateTamplate(GridView gdv,string QNumber,bool previewOnly)
        {
            // Builds the quote PDF: a header with the quote number and page count, the seller
            // block with logo and address, sold-to and ship-to, the sales row, the product table
            // with totals, the deposit memo, signature lines and disclaimer. It saves the file
            // under ConfigManager.imgPath, then records, downloads, mails or deletes it.
            Document doc = new Document();
            // The document is still empty here, so the DDL file written to the working directory
            // holds no content.
            DdlWriter.WriteToFile(doc, "MigraDoc.mdddl");
            doc.Info.Title = lang.GetString("Production_Quote") + ":_" + QNumber;
            doc.Info.Subject = _opp.Name;
            doc.Info.Author = _actApp.Framework.CurrentUser.Contact.FullName;
            // The page width and margins of this A4 setup drive every column width computed below.
            doc.DefaultPageSetup.PageFormat = PageFormat.A4;
            DefineStyles(doc);
            //in the main section
            string[] _addrKeys = new string[] { "ADDRESS_1", "ADDRESS_2", "CITY", "STATE", "ZIP_CODE" };
            MutableEntityFieldDescriptor[] list = _actApp.Framework.Contacts.GetMutableEntityFieldDescriptors();
            string useraddress = "";
            string coneaddress = "";
            int index = 0;
            // This uses the same joining rule as Page_Load: keys 0, 1 and 3 end with a newline,
            // and keys 2 and 4 end with ", ".
            foreach (string key in _addrKeys)
            {
                try
                {
                    MutableEntityFieldDescriptor addressField = (from F in list
                                                                 where F.Alias == key
                                                                 select F).FirstOrDefault();

                    if ((index % 2 > 0) || index == 0)
                    {
                        useraddress += GetObjectValue(addressField.GetValue(_actApp.Framework.CurrentUser.Contact)) + "\n";
                        coneaddress += GetObjectValue(addressField.GetValue(oppCon)) + "\n";

                    }
                    else
                    {
                        useraddress += GetObjectValue(addressField.GetValue(_actApp.Framework.CurrentUser.Contact)) + ", ";
                        coneaddress += GetObjectValue(addressField.GetValue(oppCon)) + ", ";
                    }
                }
                catch (Exception)
                {
                    useraddress = useraddress ?? "";
                    coneaddress = coneaddress ?? "";
                }

                index++;
            }
            // When all three ship-to boxes are blank, the ship-to text falls back to the contact's
            // address.
            if (string.IsNullOrEmpty(TextBox_shipName.Text.Trim()) && string.IsNullOrEmpty(TextBox_shippCompanyName.Text.Trim()) &&
                        string.IsNullOrEmpty(TextBox_ShipTo.Text.Trim()))
            {
                TextBox_ShipTo.Text = coneaddress;
            }
            MutableEntityFieldDescriptor phoneField = (from F in list
                                                       where F.Alias == "PHONE"
                                                       select F).FirstOrDefault();
            // The phone printed in the seller block belongs to the current user, not to the chosen
            // contact.
            string _phone = phoneField.GetValue(_actApp.Framework.CurrentUser.Contact)?.ToString();
            Section s = new Section();
            s.PageSetup.DifferentFirstPageHeaderFooter = false;

            // Both the even-page and primary footers carry the configured footer text;
            // DifferentFirstPageHeaderFooter is false, so the first page uses the primary ones.
            Paragraph parag = s.Footers.EvenPage.AddParagraph(citem.footerText);
            parag.Format.Alignment = ParagraphAlignment.Center;
            parag.Format.Font.Color = Colors.Black;

            // The header table holds the quote number on the left and "Page X of Y" on the right.
            // MigraDoc fills both page fields when it renders.
            Table headlogo = s.Headers.Primary.AddTable();
            Column infocol = headlogo.AddColumn();
            Column pagecol = headlogo.AddColumn();
            Column pagenumcol = headlogo.AddColumn();
            Row row1 = headlogo.AddRow();
            infocol.Width = 300;
            pagenumcol.Width = 100;
            Paragraph parq=row1.Cells[0].AddParagraph("Quote#: " + QNumber);
            parq.Format.Font.Bold = true;
            parq.Format.Alignment = ParagraphAlignment.Left;

            Paragraph pagenum = row1.Cells[2].AddParagraph();
            pagenum.Format.Alignment = ParagraphAlignment.Right;
            pagenum.AddFormattedText("Page ");
            pagenum.AddPageField();
            pagenum.AddFormattedText(" of ");
            pagenum.AddNumPagesField();

            Paragraph par = s.Footers.Primary.AddParagraph(citem.footerText);
            par.Format.Alignment = ParagraphAlignment.Center;
            par.Format.Font.Color = Colors.Black;
            // With no header texts, createInfoTable adds no header row, so the logo sits in row 0
            // and the address in row 1.
            Table tab = createInfoTable(doc,2, 3, true, new string[] { });
            tab.Borders.Visible = false;
            //right infomation of giver to buyer
            Paragraph headPar = tab.Rows[0].Cells[1].AddParagraph();
            // The logo is drawn only when the configured image file exists; otherwise the cell
            // stays empty.
            if (File.Exists(citem.imagePath))
            {
                headPar.AddCharacter(SymbolName.Tab);
                // MigraDocCore needs an image source before ImageSource.FromFile; an ImageSharp
                // Rgba32 source is set on first use and kept for later documents.
                if (ImageSource.ImageSourceImpl == null) ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
                MigraDocCore.DocumentObjectModel.Shapes.Image img = headPar.AddImage(ImageSource.FromFile(citem.imagePath));
                tab.Columns[0].LeftPadding = 0.0;

                // The row has no height of its own and grows with the logo, so only the width
                // bounds it.
                double? scalingFactor = CalculateImageScaling(citem.imagePath, (float)tab.Columns[0].Width, tab.Rows[0].Height.IsEmpty ? float.MaxValue : (float)tab.Rows[0].Height);
                if (scalingFactor != null)
                {
                    img.ScaleHeight = (double)scalingFactor;
                    img.ScaleWidth = (double)scalingFactor;
                }
            }
            // The seller's address and phone span all three columns because MergeRight is 2, and
            // are centered.
            tab.Rows[1].Cells[0].AddParagraph(useraddress + "\n" + "Phone : " + _phone).Format.Font.Name = citem.tableFont;
            tab.Rows[1].Cells[0].MergeRight = 2;
            tab.Rows[1].Cells[0].Format.Alignment = ParagraphAlignment.Center;
            tab.Rows[1].Cells[1].Format.LeftIndent = 3.00;
            tab.Rows[1].Cells[2].Format.LeftIndent = 3.00;
            s.Add(tab);
            s.AddParagraph("\n\n");
            //left infomation of buyer to giver
            Table buyer_info = createInfoTable(doc,1, 3, true, new string[] { "Sold To", "", "Ship To" });
            // The header row takes index 0, so the sold-to data goes into row 1.
            buyer_info.Rows[1].Cells[0].AddParagraph("\n" + oppCon.Company).Format.Font.Bold = true;
            buyer_info.Rows[1].Cells[0].AddParagraph(oppCon.FullName).Format.Font.Bold = true;
            buyer_info.Rows[1].Cells[0].AddParagraph("\n" + coneaddress + "\n" + TextBox_email.Text + "\n" + TextBox_phone.Text);
            
            // Ship-to has four cases: a name only, a company only, all boxes blank (the address
            // fallback set above), or the company, name and address together.
            if (string.IsNullOrEmpty(TextBox_shippCompanyName.Text.Trim()) && !string.IsNullOrEmpty(TextBox_shipName.Text.Trim()))
            {
                
                buyer_info.Rows[1].Cells[2].AddParagraph("\n" + TextBox_shipName.Text).Format.Font.Bold = true;
                buyer_info.Rows[1].Cells[2].AddParagraph("\n" + TextBox_ShipTo.Text
);

            }
            else if (string.IsNullOrEmpty(TextBox_shipName.Text.Trim()) && !string.IsNullOrEmpty(TextBox_shippCompanyName.Text.Trim()))
            {
                buyer_info.Rows[1].Cells[2].AddParagraph("\n" + TextBox_shippCompanyName.Text).Format.Font.Bold = true;
                // The first line of the ship-to text is dropped. "Acme\n1 Main St" becomes "\n1
                // Main St", while text that starts with a newline is kept whole.
                buyer_info.Rows[1].Cells[2].AddParagraph("\n" + TextBox_ShipTo.Text.Substring(TextBox_ShipTo.Text.Split('\n')[0].Length));
                
            }
            else if (string.IsNullOrEmpty(TextBox_ShipTo.Text.Trim()) && string.IsNullOrEmpty(TextBox_shipName.Text.Trim()) && string.IsNullOrEmpty(TextBox_shippCompanyName.Text.Trim())) {
                buyer_info.Rows[1].Cells[2].AddParagraph(
     "\n" + TextBox_ShipTo.Text);
                
            }
            else
            {
                buyer_info.Rows[1].Cells[2].AddParagraph("\n" + TextBox_shippCompanyName.Text).Format.Font.Bold = true;
                buyer_info.Rows[1].Cells[2].AddParagraph(TextBox_shipName.Text??"").Format.Font.Bold = true;
                buyer_info.Rows[1].Cells[2].
    AddParagraph(TextBox_ShipTo.Text ?? "");
            }
            s.Add(buyer_info);
            s.AddParagraph("\n\n");
            //sec info table sales person...
            Table sales_section = createInfoTable(doc,1, 5, false, new string[] { lang.GetString("Sales_Person"), lang.GetString("Currency"), lang.GetString("QuoteDescriptor")+" #", lang.GetString("IssueDate"), lang.GetString("ExpirationDate") });
          
            sales_section.Rows[1].Format.Alignment = ParagraphAlignment.Center;
            sales_section.Rows[1].Cells[0].AddParagraph(_actApp.Framework.CurrentUser.Contact.FullName);
            sales_section.Rows[1].Cells[1].AddParagraph(TextBox_currency.Text);
            sales_section.Rows[1].Cells[2].AddParagraph(QNumber);
            // Issue and expiry dates use the current culture's short date pattern.
            sales_section.Rows[1].Cells[3].AddParagraph(DateTime.Today.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
            sales_section.Rows[1].Cells[4].AddParagraph(Calendar_expire.SelectedDate.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));

            s.AddParagraph("\n");
            s.Add(sales_section);
            s.AddParagraph("\n");

            //main Table
            int[] idArray = { 2, 3, 5, 6, 8, 9 };
            // In the customer layout, the usable width is shared by the columns left after hiding
            // six. With the eleven product columns, five remain: Quantity, Name, Unit_Price,
            // Total_Price and Deposit Override.
            double colWidth = ((float)doc.DefaultPageSetup.PageWidth - (float)doc.DefaultPageSetup.LeftMargin - (float)doc.DefaultPageSetup.RightMargin) / (gdv.Columns.Count - idArray.Length);
            if (checkBox_isInner.Checked)
            {
                // The inner layout shows every grid column, so the width is split across all of
                // them.
                colWidth = ((float)doc.DefaultPageSetup.PageWidth - (float)doc.DefaultPageSetup.LeftMargin - (float)doc.DefaultPageSetup.RightMargin) / (gdv.Columns.Count);
            }
            Table quote = createMainQuoteTable(gdv, colWidth, idArray, (float)doc.DefaultPageSetup.PageWidth - (float)doc.DefaultPageSetup.LeftMargin - (float)doc.DefaultPageSetup.RightMargin);
            s.Add(quote);

            s.AddParagraph("\n");
            // The deposit memo built by sumCalculate sits beside the configured sales tax number.
            Table memosec = createInfoTable(doc,1, 2, false, new string[] { lang.GetString("Deposit_Required"),lang.GetString("Sale_Tax_Number") });
            memosec.Rows[1].Cells[0].AddParagraph(TextBox_Memo.Text);
            memosec.Rows[1].Cells[1].Format.Alignment = ParagraphAlignment.Center;
            memosec.Rows[1].Cells[1].AddParagraph(citem.saleTaxNumber);
            s.Add(memosec);
            s.AddParagraph("\n\n");

            #region signatures
            s.AddParagraph("\n\n");
            // The signature row has only its top border, which draws the line to sign on.
            Table signTable = createInfoTable(doc, 1, 3, false, new string[] { });
            signTable.Borders.Visible = false;
            signTable.Borders.Top.Visible = true;
            signTable.Rows[0].Format.Alignment = ParagraphAlignment.Center;

            signTable.Rows[0].Cells[0].AddParagraph(lang.GetString("Print_Name"));
            signTable.Rows[0].Cells[1].AddParagraph(lang.GetString("Signature"));
            signTable.Rows[0].Cells[2].AddParagraph(lang.GetString("Date"));
            s.Add(signTable);
            s.AddParagraph("\n\n");
            Paragraph disOut= s.AddParagraph(lang.GetString("Disclaimer") + ": " + "\n");
            Paragraph disIn = s.AddParagraph(citem.disclaimerText);
            disOut.Format.LeftIndent = Unit.FromCentimeter(0.3);
            disOut.Format.Font.Bold = true;
            disIn.Format.LeftIndent = Unit.FromCentimeter(0.3);
            #endregion

            // Every table is shifted by the same small indent so their edges line up.
            headlogo.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            sales_section.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            quote.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            buyer_info.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            signTable.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            memosec.Rows.LeftIndent = Unit.FromCentimeter(0.1);
            
            doc.Add(s);
            // The true argument asks MigraDoc for Unicode text in the rendered PDF.
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);
            pdfRenderer.Document = doc;
            pdfRenderer.RenderDocument();
            // The name joins the localized descriptor, the quote number passed through
            // FileNamePart and a time stamp. The stamp uses the 12-hour hh with no AM/PM part.
            string fileName = lang.GetString("QuoteDescriptor")+"_"+ConfigManager.FileNamePart(QNumber)+"_"+ DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss") + ".pdf";
            pdfRenderer.Save(ConfigManager.imgPath + "\\" + fileName);
            // Only a save creates the history record with the PDF attached.
            if (!previewOnly)
            {
                CreateHistoryRecord(ConfigManager.imgPath + "\\" + fileName, fileName,QNumber);
            }
            // Response.Redirect ends the response, so when download is chosen the mail branch and
            // the delete below do not run. The download handler gets the path from session.
            if (CheckBox_tSave.Checked)
            {
                context.Session["pdfFile"] = ConfigManager.imgPath + "\\" + fileName;
                context.Session["filename"] = fileName;
                Response.Redirect("FileDownLoad.ashx?file=" + fileName);
            }

            // For mail, the path and quote number go into session for the mail page, which opens
            // in a pop-up.
            if (CheckBox_tMail.Checked)
            {
                context.Session["pdfFile"] = ConfigManager.imgPath + "\\" + fileName;
                context.Session["QuotNum"] = TextBox_QuoteNumber.Text;
                string link = "../Act4QuoteWeb/QMailForm.aspx";


                #region popup window

                ScriptManager.RegisterStartupScript(this,
                    typeof(Act.Web.Framework.Page),
                    "opensetting",
                    "var link = window.location.href; window.open('" + link + "', 'Setting','height=600,width=800');", true);
                #endregion

            }
            else if (System.IO.File.Exists(ConfigManager.imgPath + "\\" + fileName))
            {
                // With neither download nor mail chosen, the rendered file is removed at once; a
                // save has already built its history attachment from it.
                System.IO.File.Delete(ConfigManager.imgPath + "\\" + fileName);
            }
        }

        /// <summary>
        /// Download and mail exclude each other: ticking one clears the other.
        /// </summary>
        protected void CheckBox_tSave_checkChanged(object sender, EventArgs e)
        {
            if (CheckBox_tSave.Checked)
            {
                CheckBox_tMail.Checked = false;
            }
        }


        protected void CheckBox_tMail_checkChanged(object sender, EventArgs e)
        {
            if (CheckBox_tMail.Checked)
            {
                CheckBox_tSave.Checked = false;
            }
        }

        /// <summary>
        /// customizable functions to create infomation tables.
        /// </summary>
        /// <returns>Table</returns>
        public Table createInfoTable(Document document, int numOfRows, int numOfCols, bool haslogo, string[] headers)
        {
            // Every column gets an equal share of the usable page width. When header texts are
            // given, a header row comes first, so callers address data rows from index 1; without
            // headers, data starts at row 0.
            double colWidth = ((float)document.DefaultPageSetup.PageWidth - (float)document.DefaultPageSetup.LeftMargin - (float)document.DefaultPageSetup.RightMargin) / numOfCols;
            Table infotable = new Table();
            infotable.Borders.Width = 0.01;
            infotable.Borders.Color = Colors.Gray;
            infotable.Borders.Visible = false;
           

            // Colors are stored as "r,g,b" text. Each part must parse as a byte from 0 to 255, or
            // byte.Parse throws.
            byte headerColor1 = byte.Parse(citem.colorCode.Split(',')[0]);
            byte headerColor2 = byte.Parse(citem.colorCode.Split(',')[1]);
            byte headerColor3 = byte.Parse(citem.colorCode.Split(',')[2]);
            byte fheaderColor1 = byte.Parse(citem.fontColorCode.Split(',')[0]);
            byte fheaderColor2 = byte.Parse(citem.fontColorCode.Split(',')[1]);
            byte fheaderColor3 = byte.Parse(citem.fontColorCode.Split(',')[2]);
            for (int i = 0; i < numOfCols; i++)
            {
                infotable.AddColumn().Width = colWidth;
            }
            // An empty header text leaves its cell without border or shading; the buyer table uses
            // this for its middle column.
            if (headers.Length > 0)
            {
                Row headerRow = infotable.AddRow();
                headerRow.Borders.Visible = true;
                for (int i = 0; i < headers.Length; i++)
                {
                    if(!string.IsNullOrEmpty(headers[i]))
                    {
                    //set the cells bg and font color
                    headerRow.Cells[i].Format.Font.Size = citem.titlefontSize;
                    headerRow.Cells[i].Format.Alignment = ParagraphAlignment.Center;
                    headerRow.Cells[i].Format.Font.Bold = true;
                    headerRow.Cells[i].Format.Font.Name = citem.titleFont;
                    headerRow.Cells[i].Shading.Color = new MigraDocCore.DocumentObjectModel.Color(headerColor1, headerColor2, headerColor3);
                    headerRow.Cells[i].Format.Font.Color = new MigraDocCore.DocumentObjectModel.Color(fheaderColor1, fheaderColor2, fheaderColor3);
                    headerRow.Cells[i].AddParagraph(headers[i]);
                        }
                    else
                    {
                        headerRow.Cells[i].Borders.Visible = false;
                    }
                }
            }

            //creat the rows
            for (int i = 0; i < numOfRows; i++)
            {
                // numOfRows counts data rows only; the optional header row is extra.
                infotable.AddRow();
            }
            // Tables without a logo get 6 points of top, bottom and left padding. The logo table
            // gets no bottom padding so the image sits flush.
            if (!haslogo)
            {
                infotable.TopPadding = 6;
                infotable.BottomPadding = 6;
                infotable.LeftPadding = 6;
            }
            else
            {
                infotable.BottomPadding = 0.00;
            }

            return infotable;
        }

       
        /// <summary>
        /// This is the table we want to fill general parameters from website into the PDF.
        /// </summary>
        /// <param name="gdv">Gridview object</param>
        /// <param name="colWidth">the width of columns</param>
        /// <param name="hiddenIndex">the hidden index we do not want to display</param>
        /// <param name="pagewidth">the total page width</param>
        /// <returns></returns>
        public Table createMainQuoteTable(GridView gdv, double colWidth, int[] hiddenIndex, double pagewidth)
        {
            // Labels and values are paired by index. Switching exchange on adds the exchange
            // percent and amount after shipping, giving seven pairs instead of five.
            string[] values = { TextBox_shipping.Text, TextBox_Subtotal.Text, TextBox_taxRate.Text, TextBox_TaxAmount.Text, TextBox_total.Text };
            string[] labels = { lang.GetString("Shipping_Cost"), lang.GetString("Col_Subtotle"), lang.GetString("Tax_Rate") + "(%)",
                              lang.GetString("Tax_Amount"),lang.GetString("Total") };
            if (CheckBox_includeForeignExchange.Checked)
            {
                values = new string[]{TextBox_shipping.Text, TextBox_exchangePercent.Text, TextBox_exchangeRate.Text, TextBox_Subtotal.Text, TextBox_taxRate.Text,
                                  TextBox_TaxAmount.Text,TextBox_total.Text};
                labels = new string[]{lang.GetString("Shipping_Cost"), lang.GetString("Foreign_Exchange_Rate")+"(%)",lang.GetString("Foreign_Exchange_Amount"), lang.GetString("Col_Subtotle"), lang.GetString("Tax_Rate") + "(%)",
                              lang.GetString("Tax_Amount"),lang.GetString("Total") };
            }
            Table fquoteTable = new Table();
            fquoteTable.Borders.Width = 0.01;
            fquoteTable.Borders.Color = Colors.Gray;

            // The gridline checkbox also decides whether the summary labels get the header colors.
            if (!CheckBox_showGridLine.Checked)
            {
                fquoteTable.Borders.Visible = false;
            }
            bool isInner = true;
            fquoteTable.Rows.Height = Unit.FromCentimeter(0.6);

            // Create columns

            int tcount = gdv.Columns.Count - 3;
            // The inner layout shows every grid column. Otherwise tcount is unused, and
            // hiddenIndex decides which columns appear.
            if (checkBox_isInner.Checked)
            {
                tcount = gdv.Columns.Count;
            }
            else
            {
                isInner = false;
            }
            int i = 0;
            int j = 0;
            //the second column should be much wider
            // In the customer layout, column 1 (the product name) gets colWidth + 100 points and
            // the rest share what is left. Example: width 481, colWidth 96.2 and 5 visible columns
            // give (481 - 196.2) / 4 = 71.2 each.
            double middleColWidth = (pagewidth - (colWidth + 100.00)) / (gdv.Columns.Count - hiddenIndex.Length - 1);
            //add the columns.
            foreach (object col in gdv.Columns)
            {
                // Customer layout: hidden indexes get no column. The product name column (index 1)
                // gets colWidth + 100, and every other shown column gets middleColWidth.
                if (!isInner)
                {
                    // Add the column
                    if (!hiddenIndex.Contains(j))
                    {
                        MigraDocCore.DocumentObjectModel.Tables.Column column = fquoteTable.AddColumn();
                        if(j==1)
                        {
                            column.Width = colWidth + 100.00;
                        }
                        else { 
                        column.Width = middleColWidth;
                    }
                    }
                    j++;
                }
                else
                {

                    if (j < tcount)
                    {
                        fquoteTable.AddColumn().Width = colWidth;
                    }
                    j++;
                }
            }
            j = 0;
            // The header colors use the same "r,g,b" parsing as createInfoTable and throw on the
            // same bad input.
            byte headerColor1 = byte.Parse(citem.colorCode.Split(',')[0]);
            byte headerColor2 = byte.Parse(citem.colorCode.Split(',')[1]);
            byte headerColor3 = byte.Parse(citem.colorCode.Split(',')[2]);
            byte fheaderColor1 = byte.Parse(citem.fontColorCode.Split(',')[0]);
            byte fheaderColor2 = byte.Parse(citem.fontColorCode.Split(',')[1]);
            byte fheaderColor3 = byte.Parse(citem.fontColorCode.Split(',')[2]);
            // The header row and one row per product, from the grid columns that the layout shows;
            // checkbox columns print Yes or No.
            Row headerRow = fquoteTable.AddRow();
            headerRow.HeadingFormat = true;
            headerRow.Format.Font.Bold = true;
            headerRow.Format.Font.Name = citem.titleFont;
            headerRow.Format.Font.Size = citem.titlefontSize;
            headerRow.Format.Font.Color = new MigraDocCore.DocumentObjectModel.Color(fheaderColor1, fheaderColor2, fheaderColor3);
            headerRow.Shading.Color = new MigraDocCore.DocumentObjectModel.Color(headerColor1, headerColor2, headerColor3);
            List<int> shown = new List<int>();
            for (int col = 0; col < gdv.Columns.Count; col++)
            {
                // shown maps each PDF cell to its grid column, so header and product rows pick the
                // same columns in the same order.
                if (isInner ? col < tcount : !hiddenIndex.Contains(col))
                {
                    headerRow.Cells[shown.Count].AddParagraph(dtable.Columns[col].ColumnName);
                    shown.Add(col);
                }
            }
            foreach (GridViewRow g in gdv.Rows)
            {
                Row productRow = fquoteTable.AddRow();
                for (int c = 0; c < shown.Count; c++)
                {
                    // Checkbox cells print the localized Yes or No. Text cells are HTML-decoded
                    // because bound grid cells hold encoded text.
                    CheckBox box = g.Cells[shown[c]].Controls.Count > 0 ? g.Cells[shown[c]].Controls[0] as CheckBox : null;
                    productRow.Cells[c].AddParagraph(box != null ? lang.GetString(box.Checked ? "Yes" : "No") : HttpUtility.HtmlDecode(g.Cells[shown[c]].Text));
                }
            }
            // Product rows end here; the summary rows start at this index.
            int productRows = fquoteTable.Rows.Count;
            //add the rows

            for (; i < values.Length + 1; i++)
            {
                // One more row than there are values is added. The last one gets no label or value
                // but is bolded and bordered as the foot of the table.
                fquoteTable.AddRow();
            }
            // A top border on the header row closes the table even when gridlines are hidden.
            fquoteTable.Rows[0].Borders.Top.Visible = true;
            //the foot of the table
            int summaryIndex = 0;
            // Row r gets the summaryIndex-th label and value until the values run out.
            for (int r = productRows; r < fquoteTable.Rows.Count; r++)
            {
                if (summaryIndex < values.Length)
                {
                    // labelColumn and valueColumn are the 1-based positions of the label cell and the
                    // value cell of the summary block. They are reset in each branch.
                    int labelColumn = fquoteTable.Columns.Count - 3;
                    int valueColumn = fquoteTable.Columns.Count - 1;
                    // Inner layout with eleven columns: the label sits in cell 5 merged over cell
                    // 6, and the value in cell 7 merged over cell 8.
                    if (checkBox_isInner.Checked)
                    {
                        labelColumn = fquoteTable.Columns.Count - 5;
                        valueColumn = fquoteTable.Columns.Count - 3;

                        fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Alignment = ParagraphAlignment.Right;
                        fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Font.Italic = true;
                        if (CheckBox_showGridLine.Checked)
                        {
                            fquoteTable.Rows[r].Cells[labelColumn - 1].Shading.Color = new MigraDocCore.DocumentObjectModel.Color(headerColor1, headerColor2, headerColor3);
                            fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Font.Color = new MigraDocCore.DocumentObjectModel.Color(fheaderColor1, fheaderColor2, fheaderColor3);
                        }
                        fquoteTable.Rows[r].Cells[labelColumn - 1].AddParagraph(labels[summaryIndex]);
                        fquoteTable.Rows[r].Cells[labelColumn - 1].MergeRight = 1;
                        fquoteTable.Rows[r].Cells[valueColumn - 1].MergeRight = 1;
                        fquoteTable.Rows[r].Cells[valueColumn - 1].Format.Alignment = ParagraphAlignment.Right;
                        // A trailing percent sign is dropped, since the label already says (%):
                        // "5%" prints as "5".
                        if (values[summaryIndex].Contains("%"))
                        {
                            fquoteTable.Rows[r].Cells[valueColumn - 1].AddParagraph(values[summaryIndex].Substring(0, values[summaryIndex].Length - 1));
                        }
                        else
                        {
                            fquoteTable.Rows[r].Cells[valueColumn - 1].AddParagraph(values[summaryIndex]);
                        }
                    }
                    else
                    {
                        // Customer layout with five columns: the label is in cell 1 merged over
                        // cells 2 and 3, and the value is in the last cell, 4.
                        labelColumn = fquoteTable.Columns.Count - 3;
                        valueColumn = fquoteTable.Columns.Count ;

                        fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Alignment = ParagraphAlignment.Right;
                        fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Font.Italic = true;
                        if (CheckBox_showGridLine.Checked)
                        {
                            fquoteTable.Rows[r].Cells[labelColumn - 1].Shading.Color = new MigraDocCore.DocumentObjectModel.Color(headerColor1, headerColor2, headerColor3);
                            fquoteTable.Rows[r].Cells[labelColumn - 1].Format.Font.Color = new MigraDocCore.DocumentObjectModel.Color(fheaderColor1, fheaderColor2, fheaderColor3);
                        }
                        fquoteTable.Rows[r].Cells[labelColumn - 1].AddParagraph(labels[summaryIndex]);
                        fquoteTable.Rows[r].Cells[labelColumn - 1].MergeRight = 2;
                        fquoteTable.Rows[r].Cells[valueColumn - 1].Format.Alignment = ParagraphAlignment.Right;
                        if (values[summaryIndex].Contains("%"))
                        {
                            fquoteTable.Rows[r].Cells[valueColumn - 1].AddParagraph(values[summaryIndex].Substring(0, values[summaryIndex].Length - 1));
                        }
                        else
                        {
                            fquoteTable.Rows[r].Cells[valueColumn - 1].AddParagraph(values[summaryIndex]);
                        }
                    }
                }
                summaryIndex++;
                // Only the final, empty row is bolded and gets the bottom border.
                if (r == fquoteTable.Rows.Count - 1)
                {
                    fquoteTable.Rows[r].Format.Font.Bold = true;
                    fquoteTable.Rows[r].Borders.Bottom.Visible = true;
                }
            }

            return fquoteTable;
        }

        /// <summary>
        ///  Creates the styles which are used for this document.
        /// </summary>
        /// <param name="document"></param>
        void DefineStyles(Document document)
        {
            // Get the predefined style Normal.
            Style style = document.Styles["Normal"];
            // Because all styles are derived from Normal, the next line changes the 
            // font of the whole document. Or, more exactly, it changes the font of
            // all styles and paragraphs that do not redefine the font.
            style.Font.Name = citem.tableFont;
            // The body and table fonts come from the configuration.
            style.Font.Size = citem.tablefontSize;

            // Right tab stop at 16 cm in the header style and centered one at 8 cm in the footer
            // style.
            document.Styles["Header"].ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);

            document.Styles["Footer"].ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);

            // Create a new style called Table based on style Normal
            Style tableStyle = document.Styles.AddStyle("Table", "Normal");
            // The Table style derives from Normal and only sets its size again.
            tableStyle.Font.Size = citem.tablefontSize;

            // Create a new style called Reference based on style Normal
            Style referenceStyle = document.Styles.AddStyle("Reference", "Normal");
            // The Reference style adds 5 mm of space around its paragraphs and a right tab at 16
            // cm.
            referenceStyle.ParagraphFormat.SpaceBefore = "5mm";
            referenceStyle.ParagraphFormat.SpaceAfter = "5mm";
            referenceStyle.ParagraphFormat.TabStops.AddTabStop("16cm", TabAlignment.Right);
        }

        #region utilities
        /// <summary>
        /// create file history record .
        /// </summary>
        /// <param name="filePath">the file path from pdf to be saved.</param>
        /// <param name="fileName">the file name which should be in the format xxxxxx.pdf</param>
        /// <returns>the atttachment's file name</returns>
        public string CreateHistoryRecord(string filePath, string fileName,string QuoteNum)
        {
            // Returns the attachment file name of the new history record, or an empty string if
            // any step throws. In that case the error is shown in an alert.
            string res = "";
            try
            {
                
                Act.Framework.SupplementalFiles.SupplementalFileManager files = _actApp.Framework.SupplementalFileManager;
                Act.Framework.Histories.HistoryManager hm = _actApp.Framework.Histories;
                // The attachment is made from the saved PDF's path and name.
                Act.Framework.SupplementalFiles.Attachment cur_attach = files.CreateAttachment(Act.Framework.SupplementalFiles.AttachmentMate.AttachmentFile, filePath, fileName, false);
                _actApp.Framework.Opportunities.GetOpportunityAsOpportunityList(_opp);
                Contact cur_user = _actApp.Framework.Contacts.GetMyRecord();
                _actApp.Framework.Contacts.GetContactAsContactList(cur_user);
                // The history is created on the user's own contact record and linked to the
                // opportunity. It uses attachmentHistoryType, with the opportunity name as
                // regarding text and the localized Quote_Created as details.
                Act.Framework.Histories.History hist = hm.CreateHistory
                                                    (cur_user,
                                                    _opp,
                                                     Guid.Empty,
                                                    attachmentHistoryType,
                                                    false,
                                                    DateTime.Now,
                                                    DateTime.Now,
                                                     _opp.Name,
                                                    lang.GetString("Quote_Created"));

                hist.Attachment = cur_attach;
                hist.Update();
                res = hist.AttachmentFileName;
                // A second history entry is written through SaveToActHistory under
                // quoteHistoryType's name. If Page_Load matched no quote type, that property is
                // null, reading Name throws, and the catch below handles it.
                new SaveToActHistory(_actApp.Framework.CurrentUser.Contact,
                                     _actApp,
                                     _actApp.Framework.CurrentUser.Contact.FullName,
                                     _actApp.Framework.CurrentUser.Contact.ValidEmailAddress,
                                     _opp.Name + ": " + QuoteNum,
                                     _opp.Name + " Quote Created, File Name: " + fileName,
                                     res, quoteHistoryType.Name);
            }
            catch (Exception ex)
            {
                // The exception text is JavaScript-encoded before it is put inside the alert.
                ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page),
                                                           "errMsghistory",
                                                           "alert('" + HttpUtility.JavaScriptStringEncode(ex.ToString()) + "')", true);
                res = "";
            }
            return res;
        }

        /// <summary>
        /// close the web page
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        protected void button2_Click(object sender, EventArgs e)
        {
            // Closes the browser window through a startup script.
            ScriptManager.RegisterStartupScript(this, typeof(Act.Web.Framework.Page),
                                                          "closePage",
                                                          "window.close();", true);
        }

        /// <summary>
        /// About opening window with about information
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        protected void buttonAbout_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the exchange boxes editable only while foreign exchange is switched on.
        /// </summary>
        protected void fExchangeIncluded(object sender, EventArgs e)
        {
            if (!CheckBox_includeForeignExchange.Checked)
            {
                TextBox_exchangePercent.Enabled = false;
                TextBox_exchangeRate.Enabled = false;
            }
            else
            {
                TextBox_exchangePercent.Enabled = true;
                TextBox_exchangeRate.Enabled = true;

            }
        }
        #endregion 
        /// <summary>
        /// Reloads the chosen contact's email and phone and sets oppCon for the rest of this
        /// request.
        /// </summary>
        protected void lst_combo_con_SelectedIndexChanged(object sender, EventArgs e)
        {
            MutableEntityFieldDescriptor phoneField = (from F in _actApp.Framework.Contacts.GetMutableEntityFieldDescriptors()
                                                       where F.Alias == "PHONE"
                                                       select F).FirstOrDefault();
            Guid id = new Guid(DropDownList_ContactName.SelectedItem.Value);
            Contact contact = _actApp.Framework.Contacts.GetContactsByID(null, id)[0];
            TextBox_email.Text = contact.ValidEmailAddress;
            TextBox_phone.Text = GetObjectValue(phoneField.GetValue(contact));
            TextBox_RecordManager.Text = _actApp.Framework.CurrentUser.Contact.FullName;
            oppCon = contact;

        }

        /// <summary>
        /// calculate scaling factor for a logo image on a pdf file
        /// </summary>
        /// <param name="filename">the image's file path</param>
        /// <param name="colwidth">the available width</param>
        /// <param name="colHeight">the available height</param>
        /// <returns>stretching factor</returns>
        private double? CalculateImageScaling(string filename, float colwidth, float colHeight)
        {
            float dpiX;
            float dpiY;
            // The screen DPI is read from a Windows Forms control's Graphics object, which is
            // needed to turn pixel sizes into points.
            using (var dummyForm = new System.Windows.Forms.Control())
            {
                using (var graphics = dummyForm.CreateGraphics())
                {
                    dpiX = graphics.DpiX;
                    dpiY = graphics.DpiY;

                }
            }
            // Backslashes are turned into the platform's separator before the file is opened.
            System.Drawing.Image image = new System.Drawing.Bitmap(filename.Replace('\\', Path.DirectorySeparatorChar));
            float width;
            float height;
            // 72 divided by DPI turns pixels into points: a 600 × 200 pixel image at 96 DPI
            // measures 450 × 150 points.
            float conversionX = (72f / dpiX);
            float conversionY = (72f / dpiY);

            width = image.Width * conversionX;
            height = image.Height * conversionY;
            image.Dispose();
            // An image smaller than the cell in both directions returns null, which means no
            // scaling.
            if (height < colHeight && width < colwidth)
            {
                return null;
            }
            float dist = width - colwidth;
            // The image is scaled by whichever side overflows more. With a column height of
            // float.MaxValue, the width always decides: 450 points in a 150-point column gives 150
            // / 450 ≈ 0.33.
            if (height - colHeight > dist)
            {
                return colHeight / height;
            }
            return colwidth / width;

        }


    }
}
