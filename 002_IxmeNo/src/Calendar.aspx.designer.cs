namespace IxmeNo
{
    public partial class Calendar
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HiddenField day_hidden;
        protected global::System.Web.UI.WebControls.HiddenField month_hidden;
        protected global::System.Web.UI.WebControls.HiddenField year_hidden;
        protected global::System.Web.UI.WebControls.Calendar cal_select;
        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
