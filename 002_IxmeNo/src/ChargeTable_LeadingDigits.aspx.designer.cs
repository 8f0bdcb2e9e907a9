namespace IxmeNo
{
    public partial class ChargeTable_LeadingDigits
    {
        protected global::System.Web.UI.WebControls.HiddenField saveFlag;
        protected global::System.Web.UI.WebControls.Label lbl_leadingnumber_pbx_title;
        protected global::System.Web.UI.WebControls.Label lbl_leadingnumber_pbx;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_top_ok;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_top_cancel;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_top_apply;
        protected global::IxmeNo.GridView dgv_leadingdigit;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_bottom_ok;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_bottom_cancel;
        protected global::System.Web.UI.WebControls.Button btn_leadingdigit_bottom_apply;
    }
}
