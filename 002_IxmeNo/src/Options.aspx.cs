/*
 * Translates the options page's visible texts on the first request. It looks up the master page's
 * "content" placeholder and passes the text of each label, button, link button and hyperlink
 * inside it, at any depth, through objMultilingual.GetText. Before load it sets PageSelected to
 * this page type, and when request validation rejects posted input it sends the browser back to
 * its own path.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace IxmeNo
{
    public partial class Options: GeneralPage
    {
        /// <summary>
        /// Returned by GetPath and used as the redirect target in OnError.
        /// </summary>
        public const string Path = "~/Options.aspx";

        protected override void OnPreLoad(EventArgs e)
        {
            PageSelected = typeof(Options);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            logger.Debug(DEBUGLOG.OPTIONS, "Ln 25", "Page_Load: Start");

            // Postbacks skip translation, so texts are not passed through GetText a second time.
            if (!Page.IsPostBack)
            {
                ContentPlaceHolder content = null;
                if (Page.Master.FindControl("content") != null)
                {
                    content = (ContentPlaceHolder)Page.Master.FindControl("content");
                }
                else
                {
                    logger.Debug(DEBUGLOG.OPTIONS, "Ln 37", "Master page null");
                    // Without the placeholder nothing is translated and the end log line is not
                    // written.
                    return;
                }

                // Set multilingual
                SetLanguage(content.Controls);
            }

            logger.Debug(DEBUGLOG.OPTIONS, "Ln 43", "Page_Load: End");
        }

        #region Set multilingual
        protected void SetLanguage(ControlCollection ctrl)
        {
            foreach (Control c in ctrl)
            {
                // Compares the exact runtime type name, so a subclass of these controls keeps its
                // text, though its children are still visited below.
                if (c.GetType().ToString() == "System.Web.UI.WebControls.Label")
                {
                    Label lbl = (Label)c;
                    lbl.Text = objMultilingual.GetText(lbl.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.Button")
                {
                    Button btn = (Button)c;
                    btn.Text = objMultilingual.GetText(btn.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.LinkButton")
                {
                    LinkButton lb = (LinkButton)c;
                    lb.Text = objMultilingual.GetText(lb.Text);
                }
                else if (c.GetType().ToString() == "System.Web.UI.WebControls.HyperLink")
                {
                    HyperLink hl = (HyperLink)c;
                    hl.Text = objMultilingual.GetText(hl.Text);
                }
                if (c.HasControls())
                {
                    SetLanguage(c.Controls);
                }
            }
        }
        #endregion

        public override String GetPath()
        {
            return Path;
        }

        protected override void OnError(EventArgs e)
        {
            // Only request-validation failures become a redirect here; other errors are not
            // handled by this override.
            if (Server.GetLastError().GetBaseException() is HttpRequestValidationException)
            {
                Response.Redirect(Path);
            }
        }
    }
}
