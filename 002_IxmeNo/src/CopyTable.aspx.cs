/*
 * Runs inside a popup and copies one table's settings onto another inside a session DataSet. The
 * table number in the table query string is the source; the dropdown lists the other three of
 * tables 1 to 4 as destinations. In timetable mode it copies the 24 hour cells of each row of the
 * time-setting grids and then stores a copy of the result as TIME_SETTING_DATASET_TEMP; in any
 * other mode it copies four charge columns across the O, P and E tables of the charge dataset. On
 * success the parent page is flagged, resubmitted and the popup closed.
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

namespace IxmeNo
{
    public partial class CopyTable : System.Web.UI.Page
    {
        /// <summary>
        /// Used by every translation on this page; it is reloaded for the session language in
        /// InitializeCulture and again in OnPreLoad.
        /// </summary>
        protected Multilingual objMultilingual = new Multilingual();

        protected override void OnPreLoad(EventArgs e)
        {
            ReloadLanguageXML();

            string _table = Request.QueryString.Get("table");
            // The title is the translated prefix followed by the raw table query value.
            this.Title = objMultilingual.GetText("Copy from Table ") + _table;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Translation runs before the IsPostBack check, so it happens on every request.
            SetLanguage(this.Controls);
            
            if (!this.Page.IsPostBack)
            {
                // Cancel calls the parent's hidePopWin(false) in the browser.
                btn_cancel.Attributes.Add("onclick", "parent.hidePopWin(false);");
                
                string _table = Request.QueryString.Get("table");
                int _iDestination = 0;

                // A missing or non-numeric table closes the popup; _iDestination then stays 0, so
                // all four tables are still listed.
                if (int.TryParse(_table, out _iDestination) == false)
                {
                    this.Page.ClientScript.RegisterStartupScript(typeof(CopyTable), "close", "parent.hidePopWin(false);", true);
                }

                // Lists tables 1 to 4 except the one named in the query string, e.g. table=2 gives
                // Table 1, Table 3 and Table 4, with the numbers as values.
                for(int p=1;p<5;p++)
                {
                    if (p != _iDestination)
                    {
                        ddl_table.Items.Add(new ListItem(objMultilingual.GetText("Table " + p.ToString()), p.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Get the current language in the session and reload the multilingual object
        /// </summary>
        private void ReloadLanguageXML()
        {
            try
            {
                // Language 1 is used when the session holds no language value.
                int _language = SessionData<int>.GetSessionData(this.Page.Session, "APPLICATION_LANGUAGE", 1);
                objMultilingual.ReloadXML(_language);
            }
            catch
            {
                ShowError("Fail to load language file. Defaults to English.", false);
            }
        }

        /// <summary>
        /// Show a message box with the given message
        /// </summary>
        /// <param name="message">Message to display</param>
        public void MessageBox(String message)
        {
            message = objMultilingual.GetText(message);
            // Single quotes are escaped because the text is placed inside a single-quoted
            // JavaScript string, e.g. Don't becomes Don\'t.
            message = message.Replace("'", "\\'");
            // Every call uses the key "message" under typeof(Main), and a startup script with a
            // repeated type and key is ignored, so only the first message in a request is emitted.
            this.Page.ClientScript.RegisterStartupScript(typeof(Main), "message", "alert('" + message + "');", true);
        }

        protected void ShowError(String message, bool redirect)
        {
            if (redirect)
            {
                // The message goes into the query string as is; Default.aspx shows it through its
                // message parameter.
                Response.Redirect(String.Format("{0}?error=True&message={1}", "~/Default.aspx", message), true);
                // Redirect with true ends the response, so this return is not reached.
                return;
            }
            MessageBox(message);
        }
        protected void ShowErrorIfPresent()
        {
            // The error parameter's own value is what gets displayed, after translation in
            // MessageBox.
            String message = Request.QueryString["error"];
            if (!String.IsNullOrEmpty(message))
            {
                MessageBox(message);
            }
        }

        /// <summary>
        /// Extends the translation walk to GridView column headers and check boxes; FileUpload
        /// controls are matched but left unchanged.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label l = (Label)c;
                    l.Text = objMultilingual.GetText(l.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button b = (Button)c;
                    b.Text = objMultilingual.GetText(b.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lb = (LinkButton)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink lb = (HyperLink)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.GridView")
                {
                    GridView gv = (GridView)c;
                    for (int i = 0; i < gv.Columns.Count; i++)
                        gv.Columns[i].HeaderText = objMultilingual.GetText(gv.Columns[i].HeaderText);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.FileUpload")
                {
                    FileUpload fu = (FileUpload)c;
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                {
                    CheckBox cb = (CheckBox)c;
                    cb.Text = objMultilingual.GetText(cb.Text);
                }

                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }

        /// <summary>
        /// Runs early in the page life cycle, before controls are created, so the thread cultures
        /// set here apply to the whole request. Any language id other than 10 takes its culture
        /// name from the language file; a null or empty name keeps the thread's current culture.
        /// </summary>
        protected override void InitializeCulture()
        {
            ReloadLanguageXML();
            int iSelectedLanguage = SessionData<int>.GetSessionData(this.Page.Session, "APPLICATION_LANGUAGE", 1);
            if (iSelectedLanguage != 10)
            {
                string strCultureInfo = objMultilingual.GetCultureInfo();
                if (strCultureInfo != null && strCultureInfo != "")
                {
                    System.Globalization.CultureInfo culturInfo = new System.Globalization.CultureInfo(strCultureInfo, true);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culturInfo;
                    // CreateSpecificCulture turns a neutral name such as "fr" into a specific one
                    // such as "fr-FR" for formatting, while the UI culture keeps the name as
                    // given.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(culturInfo.Name);
                }
            }
        }

        /// <summary>
        /// Copies hour columns "0" to "23" of each row of table iSrc onto the row at the same index
        /// in table iDest, relying on both grids listing days in the same order. Returns 0 on
        /// success or 1 if anything throws, for example on a missing table or a destination with
        /// fewer rows; rows already copied stay changed.
        /// </summary>
        protected int CopyTimetable(DataSet dataset, int iDest, int iSrc)
        {
            int iResult = 0;

            try
            {
                for (int j = 0; j < dataset.Tables[iSrc.ToString()].Rows.Count; j++)
                {
                    for (byte i = 0; i < 24; i++)
                    {
                        DataRow row = dataset.Tables[iDest.ToString()].Rows[j];
                        DataRow rowCopy = dataset.Tables[iSrc.ToString()].Rows[j];
                        // DBNull cells are not null, so they pass this test and are written as
                        // empty strings, since DBNull.ToString() is empty.
                        if (row[i.ToString()] != null && rowCopy[i.ToString()] != null)
                        {
                            row[i.ToString()] = rowCopy[i.ToString()].ToString();
                        }
                    }
                }
            }
            catch
            {
                iResult = 1;
            }

            return iResult;
        }

        /// <summary>
        /// Copies flat_charge, flat_charge_duration, unit_charge and unit_charge_duration row by
        /// row between tables named by table number plus O, P or E, e.g. iSrc 1 and iDest 3 copy 1O
        /// to 3O, 1P to 3P and 1E to 3E. Returns 0 on success, 1 on a missing table or any
        /// exception.
        /// </summary>
        protected int CopyChargeTable(DataSet dataset, int iDest, int iSrc)
        {
            int iResult = 0;

            try
            {
                string szChargeType;
                for (byte i=0;i<3;i++)
                {
                    if (i == 0)
                        szChargeType = "O";
                    else if (i == 1)
                        szChargeType = "P";
                    else
                        szChargeType = "E";
                    DataTable dtSrcTable = dataset.Tables[iSrc.ToString() + szChargeType];
                    DataTable dtDestTable = dataset.Tables[iDest.ToString() + szChargeType];

                    // A missing table stops the loop with result 1; tables handled before it keep
                    // their copied values.
                    if ((dtSrcTable == null) || (dtDestTable == null))
                    {
                        iResult = 1;
                        break;
                    }

                    for (int j = 0; j < dtSrcTable.Rows.Count; j++)
                    {
                        DataRow dr = dtSrcTable.Rows[j];
                        DataRow drDest = dtDestTable.Rows[j];
                        if (drDest["flat_charge"] != null && dr["flat_charge"] != null
                        && drDest["flat_charge_duration"] != null && dr["flat_charge_duration"] != null
                        && drDest["unit_charge"] != null && dr["unit_charge"] != null
                        && drDest["unit_charge_duration"] != null && dr["unit_charge_duration"] != null)
                        {
                            drDest["flat_charge"] = dr["flat_charge"].ToString();
                            drDest["flat_charge_duration"] = dr["flat_charge_duration"].ToString();
                            drDest["unit_charge"] = dr["unit_charge"].ToString();
                            drDest["unit_charge_duration"] = dr["unit_charge_duration"].ToString();
                        }
                    }
                }
            }
            catch
            {
                iResult = 1;
            }
            return iResult;
        }

        /// <summary>
        /// Any status other than 0 reports the same failure message.
        /// </summary>
        private void ShowErrorMessage(int saveStatus)
        {
            switch (saveStatus)
            {
                case 0: // SUCCESS
                    MessageBox("Table was successfully copied.");
                    break;
                case 1: // WRITE_ERROR
                    MessageBox("Fail to copy table.");
                    break;
                default:
                    MessageBox("Fail to copy table.");
                    break;
            }
        }

        protected void btn_ok_Click(object sender, EventArgs e)
        {
            string mode = Request.QueryString.Get("mode");
            string strSrcTable = Request.QueryString.Get("table");

            int iRet = 0;

            int iDest = 0;
            int iSrc = 0;

            // Both numbers must parse; otherwise the click does nothing and no message is shown.
            if (!int.TryParse(ddl_table.SelectedValue, out iDest) || !int.TryParse(strSrcTable, out iSrc))
            {
                return;
            }

            // Any mode other than "timetable" is treated as a charge table copy.
            if (mode == "timetable")
            {
                DataSet dataset = SessionData<DataSet>.GetSessionData(this.Page.Session, "TIME_SETTING_DATASET", SessionData<DataSet>.DEFAULT_TIME_SETTING_DATASET);
                iRet = CopyTimetable(dataset, iDest, iSrc);

                DataSet dtCopieds = new DataSet();
                dtCopieds = dataset.Copy();

                // After the copy, TEMP receives an independent Copy of the modified grids,
                // replacing the copy stored by CallChargeSetting.
                SessionData<DataSet>.SetIntSessionData(Session, "TIME_SETTING_DATASET_TEMP", dtCopieds);
            }
            else
            {
                DataSet dataset = SessionData<DataSet>.GetSessionData(this.Page.Session, "CHARGE_TABLE_DATASET", SessionData<DataSet>.DEFAULT_CHARGE_TABLE_DATASET) as DataSet;
                iRet = CopyChargeTable(dataset, iDest, iSrc);
            }

            // The alert is registered before the success script, so it is emitted first.
            ShowErrorMessage(iRet);
            
            if (iRet == 0)
            {
                // Flags the parent, submits its form and closes the popup, in that order.
                string script = "parent.SetSaveFlag();parent.document.aspnetForm.submit();parent.hidePopWin(false);";
                this.Page.ClientScript.RegisterStartupScript(typeof(CopyTable), "success", script, true);
            }
        }
    }
}
