namespace IxmeNo
{
    public partial class UploadContactList
    {
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_description;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_description2;
        protected global::System.Web.UI.WebControls.Panel pnl_contactlist;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_action;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx0;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path0;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist0;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok0;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete0;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx1;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path1;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist1;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok1;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete1;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx2;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path2;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist2;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok2;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete2;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx3;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path3;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist3;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok3;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete3;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx4;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path4;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist4;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok4;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete4;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx5;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path5;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist5;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok5;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete5;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx6;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path6;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist6;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok6;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete6;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx7;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path7;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist7;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok7;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete7;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_pbx8;
        protected global::System.Web.UI.WebControls.Label lbl_contactlist_path8;
        protected global::System.Web.UI.WebControls.FileUpload fld_contactlist8;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_ok8;
        protected global::System.Web.UI.WebControls.Button btn_contactlist_delete8;
    }
}
