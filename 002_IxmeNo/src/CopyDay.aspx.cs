/*
 * Runs a popup page that copies one day's 24 hourly values onto another day in a time-setting
 * DataSet kept in session. InitializeCulture and OnPreLoad load the language file chosen by the
 * APPLICATION_LANGUAGE session value into the shared objMultilingual instance. Page_Load then
 * translates control texts and, on first load, fills both day lists. The OK handler copies the
 * row, writes the DataSet back to session and emits script that tells the parent window to set its
 * save flag, refresh and close the popup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;

namespace IxmeNo
{
    public partial class CopyDay : System.Web.UI.Page
    {
        
        protected override void OnPreLoad(EventArgs e)
        {
            // The language file is reloaded here as well as in InitializeCulture, which runs
            // earlier in the page lifecycle, so the title lookup works from the same loaded file.
            ReloadLanguageXML();

            Title = objMultilingual.GetText("Week Copy");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, before the list filling below.
            SetLanguage(this.Controls);
            if (!Page.IsPostBack)
            {
                // Cancel closes the popup on the client side only, so no server handler is
                // involved.
                btn_cancel.Attributes.Add("onclick", "parent.hidePopWin(false);");
                // On first load, Sunday (0) is offered only as a source. For example, the source
                // list holds values 0 to 7 while the target list holds 1 to 7.
                ddl_day_from.Items.Add(new ListItem(GetDay(0), "0"));
                for (int i = 1; i < 8; ++i)
                {
                    string iDay = i.ToString();
                    ddl_day_from.Items.Add(new ListItem(GetDay(i), iDay));
                    ddl_day_to.Items.Add(new ListItem(GetDay(i), iDay));
                }
            }
        }

        private void ReloadLanguageXML()
        {
            try
            {
                int lang = SessionData<int>.GetSessionData(this.Page.Session, String.Format("APPLICATION_LANGUAGE"), 1);

                objMultilingual.ReloadXML(lang);
            }
            catch
            {
                // Any exception from the session read or the file load ends up here. The page
                // keeps running and shows an alert rather than redirecting.
                ShowError("Fail to load language file. Defaults to English.", false);
            }
        }

        public void MessageBox(string message)
        {
            message = objMultilingual.GetText(message);

            // Encoding keeps quotes and line breaks in the translated text from breaking out of
            // the single-quoted alert argument.
            message = HttpUtility.JavaScriptStringEncode(message);

            // Startup scripts are keyed by type and key, so if this runs twice in one request,
            // only the first alert is registered.
            Page.ClientScript.RegisterStartupScript(typeof(CopyDay), "message", "alert('" + message + "')", true);
        }

        protected void ShowError(string message, bool redirect)
        {
            if (redirect)
                Response.Redirect(String.Format("{0}?error=True&message={1}", "~/Default.aspx", message), true);
            else
                MessageBox(message);
        }

        protected void ShowErrorIfPresent()
        {
            // The value of the error parameter itself is what gets displayed.
            string message = Request.QueryString["error"];

            if (!String.IsNullOrEmpty(message))
                MessageBox(message);
        }

        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control ctrl1 in ctrl)
            {
                // This compares the exact runtime type name, so a subclass of Label, Button or the
                // others is not translated by these branches. Its children are still visited by
                // the recursion below.
                if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label x = (Label)ctrl1;
                    x.Text = objMultilingual.GetText(x.Text);
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button x = (Button)ctrl1;
                    x.Text = objMultilingual.GetText(x.Text);
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton x = (LinkButton)ctrl1;
                    x.Text = objMultilingual.GetText(x.Text);
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink x = (HyperLink)ctrl1;
                    x.Text = objMultilingual.GetText(x.Text);
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.GridView")
                {
                    GridView gv = (GridView)ctrl1;
                    for (int x = 0; x < gv.Columns.Count; x++)
                    {
                        gv.Columns[x].HeaderText = objMultilingual.GetText(gv.Columns[x].HeaderText);
                    }
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.FileUpload")
                {
                    FileUpload x = (FileUpload)ctrl1;
                }
                else if (ctrl1.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox x = (CheckBox)ctrl1;
                    x.Text = objMultilingual.GetText(x.Text);
                }

                // The recursion walks the whole control tree, so controls nested in the form and
                // in containers are reached.
                if (ctrl1.HasControls())
                {
                    SetLanguage(ctrl1.Controls);
                }
            }
        }

        protected override void InitializeCulture()
        {
            ReloadLanguageXML();

            // The same session value, defaulting to 1, is read again. When it equals 10, the
            // thread cultures are left as they are.
            int useEnglish = SessionData<int>.GetSessionData(this.Page.Session, String.Format("APPLICATION_LANGUAGE"), 1);
            if (useEnglish != 10)
            {
                String selectedLanguage = objMultilingual.GetCultureInfo();
                if ((selectedLanguage != null) && (selectedLanguage != ""))
                {
                    CultureInfo ci = new CultureInfo(selectedLanguage, true);
                    Thread.CurrentThread.CurrentUICulture = ci;
                    // CreateSpecificCulture is used for CurrentCulture because formatting needs a
                    // specific culture, while the UI culture may be neutral.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ci.Name);
                }
            }
        }

        protected void ddl_day_from_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The target list is rebuilt from scratch. For example, choosing 3 (Wednesday) yields
            // targets 0, 1, 2, 4, 5, 6 and 7, so a day cannot be copied onto itself from this
            // list. If the value does not parse, the list stays empty.
            ddl_day_to.Items.Clear();

            string iDayFrom="";
            int iDay = 0;
            if (Int32.TryParse(ddl_day_from.SelectedValue, out iDay))
            {
                for (int i = 0; i < 8; ++i)
                {
                    if (i != iDay)
                    {
                        iDayFrom = i.ToString();
                        ddl_day_to.Items.Add(new ListItem(GetDay(i), iDayFrom));
                    }
                }
            }
        }

        protected string GetDay(int iDay)
        {
            // Values outside 0 to 7 fall through the switch and return an empty string.
            string szDay = "";
            switch (iDay)
            {
                case 0: szDay = objMultilingual.GetText("Sunday"); break;
                case 1: szDay = objMultilingual.GetText("Monday"); break;
                case 2: szDay = objMultilingual.GetText("Tuesday"); break;
                case 3: szDay = objMultilingual.GetText("Wednesday"); break;
                case 4: szDay = objMultilingual.GetText("Thursday"); break;
                case 5: szDay = objMultilingual.GetText("Friday"); break;
                case 6: szDay = objMultilingual.GetText("Saturday"); break;
                case 7: szDay = objMultilingual.GetText("Holiday"); break;
            }

            return szDay;
        }

        protected void btn_ok_Click(object sender, EventArgs e)
        {
            // The DataSet shared with the parent page is read from session, with the default
            // supplied when none is stored.
            DataSet TimeSettingDataset = SessionData<DataSet>.GetSessionData(this.Page.Session, String.Format("TIME_SETTING_DATASET"), SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);

            int iDayFrom = 0, iDayTo = 0;
            if (Int32.TryParse(ddl_day_from.SelectedValue, out iDayFrom) && Int32.TryParse(ddl_day_to.SelectedValue, out iDayTo))
            {
                string sTableName = "";
                // The table to edit comes from the Table query string parameter. Rows are indexed
                // by day value and columns are named "0" to "23".
                sTableName = Request.QueryString.Get("Table");
                for (int i = 0; i < 24; ++i)
                {
                    string sHour = "";
                    sHour = i.ToString();
                    // Each hour cell is copied as a string. For example, with from 1 and to 3,
                    // Rows[3]["14"] receives Rows[1]["14"].ToString().
                    TimeSettingDataset.Tables[sTableName].Rows[iDayTo][sHour] = TimeSettingDataset.Tables[sTableName].Rows[iDayFrom][sHour].ToString();
                }
                
                // The changed DataSet is stored back under the same key so the parent page can
                // pick it up when it refreshes.
                SessionData<DataSet>.SetIntSessionData(this.Page.Session, String.Format("TIME_SETTING_DATASET"), TimeSettingDataset);
               
                // The script is rendered through the literal, so it runs when the postback
                // response loads in the popup frame and calls back into the parent window.
                string script = "<script language='javascript'>";
                script += "parent.SetSaveFlag();parent.RefreshTimeSetting();";
                script += "parent.hidePopWin(false);";
                script += "</script>";

                Literal1.Text = script;
                Literal1.Text = script.ToString();
            }
        }

        /// <summary>
        /// One instance per request is shared by every method. ReloadXML must have run before
        /// GetText returns text in the selected language.
        /// </summary>
        protected Multilingual objMultilingual = new Multilingual();
    }
}
