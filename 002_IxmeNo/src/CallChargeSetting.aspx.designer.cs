namespace IxmeNo
{
    public partial class CallChargeSetting
    {
        protected global::System.Web.UI.WebControls.Label lbl_callcharge_pbx;

        protected global::System.Web.UI.WebControls.DropDownList ddl_callcharge_pbx;

        protected global::System.Web.UI.WebControls.LinkButton btn_help;

        protected global::System.Web.UI.WebControls.Label lbl_callchargesettings_no1;

        protected global::System.Web.UI.WebControls.LinkButton lb_callcharge_co;

        protected global::System.Web.UI.WebControls.Label lbl_callchargesettings_no2;

        protected global::System.Web.UI.WebControls.LinkButton lb_callcharge_timetable;

        protected global::System.Web.UI.WebControls.Label lbl_callchargesettings_no3;

        protected global::System.Web.UI.WebControls.LinkButton lb_callcharge_holidaytable;

        protected global::System.Web.UI.WebControls.Label lbl_callchargesettings_no4;

        protected global::System.Web.UI.WebControls.LinkButton lb_callcharge_chargetable;
    }
}
