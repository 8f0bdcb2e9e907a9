using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace IxmeNo
{
    /// <summary>
    /// HolidayTable page class
    /// extends from GeneralPage
    /// </summary>
    public class HolidayTable : GeneralPage
    {
        #region Fields and Constants
        /// <summary>
        /// HolidayTable.aspx URL
        /// </summary>
        public const string Path = "~/module/CallChargeSetting/HolidayTable.aspx";

        /// <summary>
        /// Flag telling whether there is unsaved data
        /// </summary>
        protected HiddenField saveFlag;

        /// <summary>
        /// PBX title label
        /// </summary>
        protected Label lbl_holidaytable_pbxtitle;

        /// <summary>
        /// PBX number and name label
        /// </summary>
        protected Label lbl_holidaytable_pbx;

        /// <summary>
        /// Holiday table grid
        /// </summary>
        protected GridView dgv_holidaytable;

        /// <summary>
        /// Buttons
        /// </summary>
        protected Button btn_holidaytable_ok;
        protected Button btn_holidaytable_cancel;
        protected Button btn_holidaytable_apply;
        protected System.Web.UI.HtmlControls.HtmlInputButton btn_holidaytable_import;

        /// <summary>
        /// pbx number
        /// </summary>
        public int iPbx;

        /// <summary>
        /// pbx name
        /// </summary>
        public string strPbxName = "";
        #endregion

        #region OnPreLoad
        /// <summary>
        /// OnPreLoad
        /// This function is called before the page load
        /// Sets page type in session
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreLoad(EventArgs e)
        {
            #region PreLoad
            PageSelected = typeof(HolidayTable);
            #endregion
        }
        #endregion
    }
}
