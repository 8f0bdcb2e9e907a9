namespace IxmeNo
{
    public partial class Upload
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.FileUpload fld_upload;
        protected global::System.Web.UI.WebControls.Button btn_upload_ok;
        protected global::System.Web.UI.WebControls.Button btn_upload_cancel;
        protected global::System.Web.UI.WebControls.Literal Literal1;
    }
}
