namespace IxmeNo
{
    public partial class TimeTable
    {
        protected global::System.Web.UI.WebControls.HiddenField saveFlag;

        protected global::System.Web.UI.WebControls.Label lbl_timetable_pbxtitle;

        protected global::System.Web.UI.WebControls.Label lbl_timetable_pbx;

        protected global::System.Web.UI.WebControls.Label lbl_timetable_tabletitle;

        protected global::System.Web.UI.WebControls.DropDownList ddl_timetable_table;

        protected global::System.Web.UI.WebControls.LinkButton lb_timesetting;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_peak_color;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_offpeak_color;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_economy_color;

        protected global::System.Web.UI.WebControls.GridView dgv_timetable;

        protected global::System.Web.UI.WebControls.Button btn_timetable_ok;

        protected global::System.Web.UI.WebControls.Button btn_timetable_cancel;

        protected global::System.Web.UI.WebControls.Button btn_timetable_apply;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_timetable_copy;

        protected global::System.Web.UI.WebControls.Button btn_timetable_export;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_timetable_import;
    }
}
