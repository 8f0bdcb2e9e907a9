namespace IxmeNo
{
    public partial class Options
    {
        protected global::System.Web.UI.WebControls.Label lbl_options_no1;
        protected global::System.Web.UI.WebControls.LinkButton lb_options_callchargesettings;
        protected global::System.Web.UI.WebControls.Label lbl_options_no2;
        protected global::System.Web.UI.WebControls.LinkButton lb_options_contactlist;
        protected global::System.Web.UI.WebControls.Label lbl_options_no3;
        protected global::System.Web.UI.WebControls.LinkButton lb_options_othersettings;
    }
}
