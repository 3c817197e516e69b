namespace WebForProductQuote
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// GridViewCheckBoxTemplate の概要の説明です
    /// </summary>
    internal class GridViewCheckBoxTemplate : ITemplate
    {
        /// <summary>
        /// Header or DataRow
        /// </summary>
        private DataControlRowType templateType;

        /// <summary>
        /// カラム名
        /// </summary>
        private string colname;

        /// <summary>
        /// コントロールID
        /// </summary>
        private string controlID;

        /// <summary>
        /// データソースバインド
        /// </summary>
        private string expression;

        /// <summary>
        /// Define the header caption and checkbox type
        /// </summary>
        /// <param name="type">Header or DataRow</param>
        /// <param name="colname">caption</param>
        /// <param name="controlID">Control ID</param>
        /// <param name="expression">Data Source bind</param>
        public GridViewCheckBoxTemplate(DataControlRowType type, string colname, string controlID, string expression)
        {
            this.templateType = type;
            this.colname = colname;
            this.controlID = controlID;
            this.expression = expression;
        }

        #region ITemplate 実装メンバ
        /// <summary>
        /// 定義に基づいて GridView コントロールのセルを定義し、Page コントロールを追加
        /// </summary>
        /// <param name="container">GridView のセルにある上位の参照オブジェクトです。</param>
        public void InstantiateIn(Control container)
        {
            // Row types other than Header and DataRow, such as Footer or Pager, get no controls.
            switch (this.templateType)
            {
                case DataControlRowType.Header:
                    Literal header = new Literal();
                    header.Text = "<B>" + this.colname + "</B>";

                    container.Controls.Add(header);
                    break;

                case DataControlRowType.DataRow:
                    CheckBox chbx = new CheckBox();
                    // Every row reuses this ID. The GridViewRow naming container keeps the
                    // rendered IDs distinct per row.
                    chbx.ID = this.controlID;
                    // The value is read when DataBind runs on the row, not here, because the row's
                    // data item is not yet available while the template is built.
                    chbx.DataBinding += new EventHandler(this.chbxbinding);

                    container.Controls.Add(chbx);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// データソースと紐づけ
        /// </summary>
        /// <param name="sender">ホストオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void chbxbinding(object sender, EventArgs e)
        {
            CheckBox myChbx = (CheckBox)sender;

            // 親コントロールの取得
            GridViewRow parentContainer = (GridViewRow)myChbx.NamingContainer;

            // The naming container of the checkbox is its GridViewRow, and DataItem on that row is
            // only set while the row is being data-bound.
            object val = DataBinder.Eval(parentContainer.DataItem, this.expression);
            // Null and DBNull both leave the box unticked. Any other value must be a boxed bool,
            // or the cast below throws InvalidCastException.
            if (val == null || val.GetType() == typeof(System.DBNull))
            {
                myChbx.Checked = false;
            }
            else
            {
                myChbx.Checked = (bool)val;
            }
        }
    }
}
