namespace IxmeNo
{
    public partial class Total
    {
        protected global::System.Web.UI.WebControls.Label lbl_t_pbx_title;
        protected global::System.Web.UI.WebControls.DropDownList ddl_total_pbx;
        protected global::System.Web.UI.WebControls.Label lbl_t_startdate_title;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_tot_startdate;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_startdate0;
        protected global::System.Web.UI.WebControls.Label lbl_dateseparator1;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_startdate1;
        protected global::System.Web.UI.WebControls.Label lbl_dateseparator2;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_startdate2;
        protected global::System.Web.UI.HtmlControls.HtmlImage img_t_cal_start;
        protected global::System.Web.UI.WebControls.Label lbl_t_pbx_section;
        protected global::System.Web.UI.WebControls.DropDownList ddl_total_section;
        protected global::System.Web.UI.WebControls.Label lbl_t_enddate_title;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_tot_enddate;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_enddate0;
        protected global::System.Web.UI.WebControls.Label lbl_dateseparator3;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_enddate1;
        protected global::System.Web.UI.WebControls.Label lbl_dateseparator4;
        protected global::System.Web.UI.HtmlControls.HtmlInputText tbx_tot_enddate2;
        protected global::System.Web.UI.HtmlControls.HtmlImage img_t_cal_end;
        protected global::System.Web.UI.WebControls.Button btn_t_apply;
        protected global::System.Web.UI.WebControls.Button btn_t_clear;
        protected global::System.Web.UI.HtmlControls.HtmlTable total_table;
        protected global::System.Web.UI.WebControls.Panel p_top_button;
        protected global::System.Web.UI.WebControls.Button btn_total_top_export;
        protected global::System.Web.UI.WebControls.Button btn_total_top_print;
        protected global::System.Web.UI.WebControls.Panel pnl_total;
        protected global::System.Web.UI.WebControls.Panel p_bottom_button;
        protected global::System.Web.UI.WebControls.Button btn_total_bottom_export;
        protected global::System.Web.UI.WebControls.Button btn_total_bottom_print;
    }
}
