/*
 * Date-picker popup page: on the first request it only asks the client to run GetDate(), and on
 * the postback it reads the day, month and year hidden fields into cal_select. When that date
 * cannot be built or fails Common.ValidateDateTime, it alerts and closes the popup. Picking a day
 * writes the chosen date into three fields of the parent form, whose names arrive in the query
 * string, and closes the popup. Culture and translated texts come from the session language id,
 * loaded in InitializeCulture before OnPreLoad sets the title.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite; 

namespace IxmeNo
{
    public partial class Calendar : System.Web.UI.Page
    {
        #region Culture
        /// <summary>
        /// Runs after InitializeCulture, so the texts are reloaded here to give the title in the
        /// session language.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            ReloadLanguageXML();

            this.Title = objMultilingual.GetText("Select Date");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            

            if (!Page.IsPostBack)
            {
                // GetDate() is client script; no date is read on the server during the first
                // request.
                this.Page.ClientScript.RegisterStartupScript(typeof(Calendar), "getdate", "GetDate();", true);               
            }
            else
            {
                int year = 2000;
                int month = 01;
                int day = 01;

                // Only the result of the day parse is left in b, so it alone decides whether the
                // date is built.
                bool b = Int32.TryParse(year_hidden.Value, out year);
                 b = Int32.TryParse(month_hidden.Value, out month);
                b = Int32.TryParse(day_hidden.Value, out day);

                // Stays at DateTime.MinValue (1 January 0001) when the constructor is skipped or
                // throws, and that value is still shown in the calendar.
                DateTime dt = default(DateTime);

                if (b == true)
                {
                    // The constructor throws for out-of-range parts, e.g. year 2023, month 2, day
                    // 30, which leads to the alert.
                    try
                    {
                        dt = new DateTime(year, month, day);
                    }
                    catch (Exception)
                    {
                        // Apostrophes in the translated text are escaped so it stays inside the
                        // single-quoted JavaScript string, e.g. l'heure becomes l\'heure.
                        this.ClientScript.RegisterClientScriptBlock(typeof(Calendar), "timeNG", "alert('" + objMultilingual.GetText("Invalid date format.").Replace("'", @"\'") + "'); parent.hidePopWin(false);", true);
                    }
                }

                cal_select.VisibleDate = dt.Date;
                cal_select.SelectedDate = dt.Date;

                bool bRet = Common.ValidateDateTime(cal_select.SelectedDate);

                if (bRet == false)
                {
                    // Uses the same type and key, timeNG, as the alert above, so at most one of
                    // the two blocks is emitted per request.
                    this.ClientScript.RegisterClientScriptBlock(typeof(Calendar), "timeNG", "alert('" + objMultilingual.GetText("Invalid date format.").Replace("'", @"\'") + "'); parent.hidePopWin(false);", true);                  
                }
            }
        }

        protected override void InitializeCulture()
        {
            int intLanguageId;
            string cultureInfo;
            System.Globalization.CultureInfo cI;
            
            ReloadLanguageXML();
            // Language id 1 is used when the session holds none; id 10 leaves the thread culture
            // unchanged.
            intLanguageId = SessionData<int>.GetSessionData(this.Page.Session, "APPLICATION_LANGUAGE", 1);

            if (intLanguageId != 10)
            {
                //Set Language
                cultureInfo = objMultilingual.GetCultureInfo();

                if (cultureInfo != null && cultureInfo != "")
                {
                    cI = new System.Globalization.CultureInfo(cultureInfo, true);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cI;
                    // CreateSpecificCulture turns a neutral name into a specific one for
                    // formatting, e.g. "de" gives "de-DE", while the UI culture keeps the name as
                    // given.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cI.Name);
                }
            }        
        }

        
        /// <summary>
        /// Any failure is swallowed, so objMultilingual keeps whatever texts it held before.
        /// </summary>
        protected void ReloadLanguageXML()
        {
            int intLanguageId;
                   
            try
            {
                intLanguageId = SessionData<int>.GetSessionData(this.Page.Session, "APPLICATION_LANGUAGE", 1);
                objMultilingual.ReloadXML(intLanguageId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Created with the page instance, so it exists before InitializeCulture first uses it.
        /// </summary>
        protected Multilingual objMultilingual = new Multilingual();
        #endregion

        /// <summary>
        /// Day-render handler: only the cell of the currently selected day gets a client click that
        /// calls Close().
        /// </summary>
        protected void Render(Object sender, DayRenderEventArgs e)
        {
            if (e.Day.Date == this.cal_select.SelectedDate)
            {
                e.Cell.Attributes["onclick"] = "Close();";
            }
        }

        protected void cal_select_SelectionChanged(object sender, EventArgs e)
        {
            bool bRet = Common.ValidateDateTime(cal_select.SelectedDate);

            if (bRet == false)
            {
                this.ClientScript.RegisterClientScriptBlock(typeof(Calendar), "timeNG", "alert('" + objMultilingual.GetText("Invalid date format.").Replace("'", @"\'") + "'); parent.hidePopWin(false);", true);
                return;                
            }


            // These query values are the names of the parent form's input fields, not date parts.
            String strDay  = Request.QueryString.Get("day");
            String strMonth = Request.QueryString.Get("month");
            String strYear = Request.QueryString.Get("year");

            // Strips every character that is not a word character or $, so only identifier-like
            // names reach the script, e.g. "txt-day" becomes "txtday"; a missing value becomes
            // empty.
            strDay = Regex.Replace(strDay ?? "", @"[^\w$]", "");
            strMonth = Regex.Replace(strMonth ?? "", @"[^\w$]", "");
            strYear = Regex.Replace(strYear ?? "", @"[^\w$]", "");

            String strD, strM, strY;
            // Zero-padded text, e.g. 5 March 987 gives "05", "03" and "0987".
            strD = cal_select.SelectedDate.Day.ToString().PadLeft(2, '0');
            strM = cal_select.SelectedDate.Month.ToString().PadLeft(2, '0');
            strY = cal_select.SelectedDate.Year.ToString().PadLeft(4, '0');


            String sScript = "<script language='javascript'>";
            sScript = sScript + @"parent.document.aspnetForm." + strDay + ".value='";
            sScript = sScript + strD + @"';";
            sScript = sScript + @"parent.document.aspnetForm." + strMonth + ".value='";
            sScript = sScript + strM + @"';";
            sScript = sScript + @"parent.document.aspnetForm." + strYear + ".value='";
            sScript = sScript + strY + @"';";
            sScript += "parent.hidePopWin(false);";
            sScript += "</script>";

            // The script block is emitted as the literal's raw text, so it runs in the popup and
            // acts on the parent window.
            Literal1.Text = sScript;
            
            Literal1.Text = sScript.ToString();
           
        }
    }
}
