namespace IxmeNo
{
    public partial class TimeTable_TimeSetting
    {
        protected global::System.Web.UI.WebControls.HiddenField localSaveFlag;

        protected global::System.Web.UI.WebControls.HiddenField saveFlag;

        protected global::System.Web.UI.WebControls.Label lbl_timesetting_pbxtitle;

        protected global::System.Web.UI.WebControls.Label lbl_timesetting_pbx;

        protected global::System.Web.UI.WebControls.Label lbl_timesetting_tabletitle;

        protected global::System.Web.UI.WebControls.Label lbl_timesetting_table;

        protected global::System.Web.UI.WebControls.LinkButton lb_timesetting_am;

        protected global::System.Web.UI.WebControls.LinkButton lb_timesetting_pm;

        protected global::System.Web.UI.WebControls.Label lbl_timesetting_ope_legend;

        protected global::System.Web.UI.WebControls.GridView dgv_timesetting_am;

        protected global::System.Web.UI.WebControls.GridView dgv_timesetting_pm;

        protected global::System.Web.UI.WebControls.Button btn_timesetting_save;

        protected global::System.Web.UI.WebControls.Button btn_timesetting_cancel;

        protected global::System.Web.UI.WebControls.Button btn_timesetting_copy;

        protected global::System.Web.UI.WebControls.Button btn_timesetting_multisetting;
    }
}
