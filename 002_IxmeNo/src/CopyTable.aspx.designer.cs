namespace IxmeNo
{
    public partial class CopyTable
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lbl_description;

        protected global::System.Web.UI.WebControls.DropDownList ddl_table;

        protected global::System.Web.UI.WebControls.Button btn_ok;

        protected global::System.Web.UI.WebControls.Button btn_cancel;

        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
