/*
 * Colour-picker popup that edits one of three colours (peak, off-peak, economy) held in a
 * ColorSettings object in the session; the "button" query value chooses the slot. The first GET
 * translates the page's controls, fills the textbox and swatch with the current colour and wires
 * client handlers. The OK postback checks the entered text as a # colour and stores it in the
 * session and in the settings table of the SQLite database. It then submits the parent form and
 * closes the popup. A failed save or an invalid colour gives a translated alert and leaves the
 * popup open.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SQLite;
using System.Drawing;

namespace IxmeNo
{
    public partial class ColorPicker : System.Web.UI.Page
    {
        /// <summary>
        /// Set from the query string on the first GET, and again in SaveOPEColor on the OK
        /// postback, whose address keeps the popup's query string.
        /// </summary>
        public String strBtn = "";

        #region Culture
        protected override void OnPreLoad(EventArgs e)
        {
            ReloadLanguageXML();

            this.Title = objMultilingual.GetText("Color Picker");
        }

        #region SetLanguage

        /// <summary>
        /// Walks the control tree depth first and replaces each label, button, link button and
        /// hyperlink text with its translation, using the current text as the lookup key.
        /// </summary>
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control objCtrl in ctrl)
            {
                // The comparison is on the exact runtime type name, so controls of derived types
                // are not matched, though their children are still visited.
                if (objCtrl.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lblObj;
                    lblObj = ((Label)objCtrl);
                    lblObj.Text = objMultilingual.GetText(lblObj.Text);
                }
                else if (objCtrl.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button btnObj;
                    btnObj = ((Button)objCtrl);
                    btnObj.Text = objMultilingual.GetText(btnObj.Text);
                }
                else if (objCtrl.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton btnObj;
                    btnObj = ((LinkButton)objCtrl);
                    btnObj.Text = objMultilingual.GetText(btnObj.Text);
                }
                else if (objCtrl.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink hlObj;
                    hlObj = ((HyperLink)objCtrl);
                    hlObj.Text = objMultilingual.GetText(hlObj.Text);
                }

                if (objCtrl.HasControls())
                {
                    SetLanguage(objCtrl.Controls);
                }
            }
        }

        #endregion

        protected override void InitializeCulture()
        {
            int intLanguageId;
            string cultureInfo;
            System.Globalization.CultureInfo cI;
            
            ReloadLanguageXML();
            intLanguageId = SessionData<int>.GetSessionData(this.Page.Session, "APPLICATION_LANGUAGE", 1);

            // Id 10 keeps the server's default culture; otherwise the culture named by the
            // language file is applied.
            if (intLanguageId != 10)
            {
                //Set Language
                cultureInfo = objMultilingual.GetCultureInfo();
                cI = new System.Globalization.CultureInfo(cultureInfo, true);

                if (cultureInfo != null && cultureInfo != "")
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cI;
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cI.Name);
                }
            }        
        }

        
        /// <summary>
        /// Exceptions are swallowed, so objMultilingual keeps any texts it already had.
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

        protected Multilingual objMultilingual = new Multilingual();
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Translation runs only on the first request, not on the OK postback.
                SetLanguage(this.Controls);

                strBtn = Request.QueryString.Get("button");

                // Cancel closes the popup on the client through the parent's hidePopWin, without a
                // postback.
                btn_cancel.Attributes.Add("onclick", "parent.hidePopWin(false);");

                // AssignColorToTextbox is client script run when the textbox loses focus.
                tbx_selected_color.Attributes["onblur"] = "AssignColorToTextbox(this);";

                ColorSettings objColorSetting = SessionData<ColorSettings>.GetSessionData(this.Session, "APPLICATION_COLOR_SETTING", SessionData<ColorSettings>.DEFAULT_APPLICATION_COLOR_SETTING);

                // Any other button value leaves the textbox and swatch as rendered from markup.
                if (strBtn == "btn_peak_color")
                {
                    // ToHtml gives a #RRGGBB string for colours without a known name, e.g. RGB 18,
                    // 52, 86 gives "#123456".
                    tbx_selected_color.Text = System.Drawing.ColorTranslator.ToHtml(objColorSetting.Peak);
                    tbx_selected_color_bck.BackColor = objColorSetting.Peak;
                }
                else if (strBtn == "btn_offpeak_color")
                {
                    tbx_selected_color.Text = System.Drawing.ColorTranslator.ToHtml(objColorSetting.Off_Peak);
                    tbx_selected_color_bck.BackColor = objColorSetting.Off_Peak;
  
                }
                else if (strBtn == "btn_economy_color")
                {
                    tbx_selected_color.Text = System.Drawing.ColorTranslator.ToHtml(objColorSetting.Economy);
                    tbx_selected_color_bck.BackColor = objColorSetting.Economy;
                }
            }
        }

        /// <summary>
        /// Updates the session copy first and then the database. The database write is only
        /// attempted when the textbox is not empty. Returns false when the database write fails.
        /// </summary>
        protected bool SaveOPEColor()
        {
            ColorSettings objColorSetting = SessionData<ColorSettings>.GetSessionData(this.Session, "APPLICATION_COLOR_SETTING", SessionData<ColorSettings>.DEFAULT_APPLICATION_COLOR_SETTING);
            String strField = "";
            // Read again here because each request gets a new page instance, so the field set on
            // the first GET is gone.
            strBtn = Request.QueryString.Get("button");

            // With empty text nothing is changed and true is returned.
            if (tbx_selected_color.Text != "")
            {
                if (strBtn == "btn_peak_color")
                {
                    // Column names come only from these fixed strings, so the query value never
                    // reaches the SQL text.
                    objColorSetting.Peak = System.Drawing.ColorTranslator.FromHtml(tbx_selected_color.Text);
                    strField = "PeakColor";
                }
                else if (strBtn == "btn_offpeak_color")
                {
                    objColorSetting.Off_Peak = System.Drawing.ColorTranslator.FromHtml(tbx_selected_color.Text);
                    strField = "OffPeakColor";                    
                }        
                else if (strBtn == "btn_economy_color")
                {
                    objColorSetting.Economy = System.Drawing.ColorTranslator.FromHtml(tbx_selected_color.Text);
                    strField = "EconomyColor";              
                }

                // The session copy is written before the database, so it holds the new colour even
                // if the database write then fails.
                SessionData<ColorSettings>.SetIntSessionData(this.Session, "APPLICATION_COLOR_SETTING", objColorSetting);

                String strConn =  SessionData<String>.GetSessionData(Session, "APPLICATION_CONNECTION_STRING", SessionData<String>.DEFAULT_APPLICATION_CONNECTION_STRING);    
                SQLiteConnection conn = new SQLiteConnection(strConn);
                SQLiteTransaction trans;
                string sqlStatement = "";

                try
                {                  
                    conn.SetPassword(WebConst.DB_PWD);
                    conn.Open();
                    trans = conn.BeginTransaction(System.Data.IsolationLevel.Serializable); ; 
                    
                    // There is no WHERE clause, so every row of settings gets the new value; the
                    // colour itself is bound as the @val parameter.
                    sqlStatement = "UPDATE settings SET " + strField + " = @val"; 

                    SQLiteCommand command = new SQLiteCommand(sqlStatement, conn, trans);
                    // The stored value is the text as typed, e.g. "#ff0000", not the parsed Color.
                    command.Parameters.Add("@val", System.Data.DbType.String).Value = tbx_selected_color.Text;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    // Any exception skips the commit, and the caller tells the user the colour
                    // was not saved.
                    trans.Commit();
                }
                catch (SQLiteException)
                {
                    // Returning here still runs the finally block, so the connection is closed on
                    // failure as well.
                    return false;
                }
                catch (System.Exception)
                {
                    return false;
                }
                finally
                {
                    // Up to three passes: normally the first Close succeeds, the one-second sleep
                    // follows, and the next pass breaks; when Open failed the state is already
                    // Closed and the loop breaks at once.
                    for (int i = 0; i < 3; i++)
                    {
                        if (conn.State != System.Data.ConnectionState.Closed)
                        {
                            conn.Close();
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            // Database is closed
                            break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts only text of at least 7 characters that starts with '#' and that FromHtml can
        /// parse; e.g. "#FFF" is refused by the length check although FromHtml accepts that short
        /// form, and "red" is refused for lacking '#'.
        /// </summary>
        protected bool IsColorValid(string strColor)
        {
            //Check length
            if (strColor.Length < 7)
            {
                return false;
            }

            //Check 1st character
            if (!strColor[0].Equals('#'))
            {
                return false;
            }

            
            //Check colorcode
            try
            { 
                // Called only for its exception; the parsed colour is discarded.
                System.Drawing.ColorTranslator.FromHtml(strColor);
            }
            catch(Exception)
            {
                return false; 
            }
           

            return true;
        }

        protected void btn_ok_Click(object sender, EventArgs e)
        {

            if (IsColorValid(tbx_selected_color.Text))
            {
                //Valid color entered.
                if (!SaveOPEColor())
                {
                    String strSaveErrMsg = objMultilingual.GetText("An error occurred, and the settings could not be saved.").Replace("'", @"\'");
                    Page.ClientScript.RegisterStartupScript(typeof(ColorPicker), "savecolor", "alert('" + strSaveErrMsg + "');", true);
                    return;
                }

                // Reached only after a successful save, so the parent form reposts with the
                // session already holding the new colour.
                String strScript = "parent.document.aspnetForm.submit();";
                strScript +=  "parent.hidePopWin(false);";
  
                Page.ClientScript.RegisterStartupScript(typeof(ColorPicker), "savecolor", strScript, true);
            }
            else
            {
                //Invalid color entered.-->NG
                String strErrMsg = objMultilingual.GetText("Invalid color entered.");
                // Escaping apostrophes keeps the translated message inside the alert's
                // single-quoted string.
                strErrMsg = strErrMsg.Replace("'", @"\'"); //fxCop fixing

                String strScript = "alert('" + strErrMsg + "');";

                Page.ClientScript.RegisterStartupScript(typeof(ColorPicker), "invalidcolor", strScript, true);
            }
       }
    }
}
