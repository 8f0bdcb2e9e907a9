namespace IxmeNo
{
    public partial class TimeTable_MultiSetting
    {
        protected global::System.Web.UI.WebControls.HiddenField saveFlag;
        protected global::System.Web.UI.WebControls.HiddenField localSaveFlag;
        protected global::System.Web.UI.WebControls.HiddenField timesettingSaveFlag;
        protected global::System.Web.UI.WebControls.Label lbl_multisetting_week_title;
        protected global::System.Web.UI.WebControls.DropDownList ddl_multisetting_week;
        protected global::System.Web.UI.WebControls.Label lbl_multisetting_ope_title;
        protected global::System.Web.UI.WebControls.DropDownList ddl_multisetting_ope;
        protected global::System.Web.UI.WebControls.GridView dgv_multisetting;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_0;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_1;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_2;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_3;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_4;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_5;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_6;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_7;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_8;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_9;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_10;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_11;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_12;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_13;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_14;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_15;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_16;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_17;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_18;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_19;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_20;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_21;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_22;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox chk_multisetting_23;
        protected global::System.Web.UI.WebControls.Button btn_multisetting_ok;
        protected global::System.Web.UI.WebControls.Button btn_multisetting_cancel;
    }
}
