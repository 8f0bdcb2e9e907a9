namespace IxmeNo
{
    public partial class CopyDay
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lbl_from;

        protected global::System.Web.UI.WebControls.DropDownList ddl_day_from;

        protected global::System.Web.UI.WebControls.Label lbl_to;

        protected global::System.Web.UI.WebControls.DropDownList ddl_day_to;

        protected global::System.Web.UI.WebControls.Button btn_ok;

        protected global::System.Web.UI.WebControls.Button btn_cancel;

        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
