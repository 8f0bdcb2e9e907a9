namespace IxmeNo.error
{
    public partial class DefaultError
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lbl_errormessage1;

        protected global::System.Web.UI.WebControls.Label lbl_errormessage2;
    }
}
