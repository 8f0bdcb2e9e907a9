/*
 * Shows the error page's two messages in the display language stored in the settings table.
 * Page_Load asks GetLanguageID for the language id, reloads the text table for it and translates
 * both labels; if the database cannot be read, language 1 is used.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Security.Cryptography;

namespace IxmeNo.error
{
    public partial class DefaultError : Page
    {
        protected Log logger = new Log(WebConst.SETTINGS_INI);

        protected void Page_Load(object sender, EventArgs e)
        {
            Multilingual objML = new Multilingual();
            int language_id = GetLanguageID();
            objML.ReloadXML(language_id);
            lbl_errormessage1.Text = objML.GetText(lbl_errormessage1.Text);
            lbl_errormessage2.Text = objML.GetText(lbl_errormessage2.Text);
        }

        protected int GetLanguageID()
        {
            // 1 is returned whenever no row is read or anything fails.
            int ret = 1;

            SQLiteConnection objConn = new SQLiteConnection(WebConst.DB_CONN);
            SQLiteCommand objComm = new SQLiteCommand("SELECT Display_Languages FROM settings", objConn);

            try
            {
                objConn.SetPassword(WebConst.DB_PWD);
                objConn.Open();

                SQLiteDataReader objDR = objComm.ExecuteReader();

                if (objDR.HasRows && objDR.Read())
                {
                    // TryParse writes 0 into ret on failure, so the conditional restores 1: a
                    // stored 2 gives 2, while abc gives 1.
                    ret = (int.TryParse(objDR.GetValue(0).ToString(), out ret)) ? ret : 1;
                }
                objDR.Close();

                objComm.Dispose();
                objConn.Close();

            }
            catch (Exception ex)
            {
                logger.Error(ex.Source, ex.StackTrace, ex.Message);

            }
            finally
            {
                //Close DB connection
                try
                {
                    // Disposal and closing are repeated here so they also happen when an exception
                    // skipped the lines above; errors here are ignored.
                    objComm.Dispose();
                    if (objConn.State != System.Data.ConnectionState.Closed)
                        objConn.Close();
                }
                catch { }
            }

            return ret;
        }



    }
}
