using System;
using System.Web;
using System.Web.UI;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;

namespace IxmeNo
{
	/// <summary>
	/// GeneralPage
	/// Extends from Page, and contains all common properties and methods
	/// used by pages of this web application
	/// </summary>
	public abstract class GeneralPage : System.Web.UI.Page
	{
		#region Private Fields (and protected fields to be accessed by pages)
		/// <summary>
		/// Logger object, used to log error and debug information to file
		/// </summary>
		protected Log logger = new Log(WebConst.SETTINGS_INI);

		/// <summary>
		/// Multilingual object, used to translate DOM elements' display text
		/// </summary>
		protected Multilingual objMultilingual = new Multilingual();
		#endregion
		
		#region Getters and Setters
		/// <summary>
		/// GetPath()
		/// Get the current page's path
		/// </summary>
		/// <returns></returns>
		public virtual string GetPath()
		{
			// Base implementation returns an empty string, so ShowError with redirect set
			// transfers to a bare "?error=..." unless the page overrides this.
			return string.Empty;
		}

		/// <summary>
		/// PageSelected
		/// Stores current page's object type in session,
		/// and gets other page's type from session
		/// </summary>
		public Type PageSelected
		{
			get
			{
				#region PageSelected = GET
				// A fresh session holds no page type, so Main is stored first and the getter never
				// returns null.
				object sessionValue = Session["Application_Page"];
				if (sessionValue == null)
				{
					Session["Application_Page"] = typeof(Main);
				}
				Type TypeName = (Type)Session["Application_Page"];
				return TypeName;
				#endregion
			}
			set
			{
				#region PageSelected = SET
				Session["Application_Page"] = value;
				#endregion
			}
		}
		#endregion

		#region Page load - InitializeCulture
		/// <summary>
		/// InitializeCulture()
		/// Override function that is run during the PreInit stage of the page cycle
		/// </summary>
		protected override void InitializeCulture()
		{
			ReloadLanguageXML();

			//Fix script error when language selection is English
			//Scenario: log in using 日本語, go to Data Upload page, manually set language selection to English and click OK
			//Result: javascript error
			int language = SessionData<int>.GetSessionData(Page.Session, "APPLICATION_LANGUAGE", 1);
			// Language 10 keeps the thread's existing culture, because switching it here caused a
			// script error when English was chosen after logging in under Japanese.
			if (language != 10)
			{
				string strLangFullname = objMultilingual.GetCultureInfo();

				if (strLangFullname != null && strLangFullname != "")
				{
					CultureInfo ci = new CultureInfo(strLangFullname);
					Thread.CurrentThread.CurrentUICulture = ci;
					Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ci.Name);
				}
			}
		}
		#endregion

		/// <summary>
		/// GetFunctionName()
		/// Name of the calling method, for debug log entries
		/// </summary>
		protected static string GetFunctionName()
		{
			return new System.Diagnostics.StackFrame(1).GetMethod().Name;
		}

		#region MessageBox & EX - ShowError
		/// <summary>
		/// MessageBox()
		/// Display a JavaScript popup alert message
		/// This function is called by ShowError()
		/// </summary>
		/// <param name="message"></param>
		protected void MessageBox(string message)
		{
			message = objMultilingual.GetText(message);

			//Escape the message so that it can be placed inside a JavaScript string
			message = HttpUtility.JavaScriptStringEncode(message);

			this.Page.ClientScript.RegisterStartupScript
					(typeof(GeneralPage), "message", "alert('" + message + "');", true);
		}

		/// <summary>
		/// protected void ShowError(string message)
		/// This function performs popup alert message tasks
		/// </summary>
		/// <param name="message"></param>
		protected void ShowError(string message, bool redirect)
		{
			if (redirect)
			{
				//Redirect to cause URL rewrite
				//So that the current URL does not contain the error query string
				//Otherwise, when page is browsed, it will show error
				//Thus "GetPath" is added (CO, TimeTable, ChargeTable) which returns the current page suffix
				Server.Transfer(string.Format("{0}?error={1}", GetPath(), message), false);
			}
			else
			{
				MessageBox(message);
			}
		}

		/// <summary>
		/// ShowErrorIfPresent()
		/// This function will also display a popup alert message,
		/// However the error string is retrieved from the "error" query string
		/// </summary>
		protected void ShowErrorIfPresent()
		{
			//Get "error" query string
			string strTest = Request.QueryString["error"];

			//if "error" is not empty
			if (!string.IsNullOrEmpty(strTest))
			{
				// The query string value goes through MessageBox, so it is translated and then
				// JavaScript-encoded like any other message.
				MessageBox(strTest);
			}
		}
		#endregion

		#region ReloadLanguageXml - ShowDatabaseError
		/// <summary>
		/// ReloadLanguageXML()
		/// Update the language selection based on the value in session
		/// </summary>
		protected void ReloadLanguageXML()
		{
			try
			{
				int iLang = SessionData<int>.GetSessionData(
							Page.Session,
							"APPLICATION_LANGUAGE",
							1);

				objMultilingual.ReloadXML(iLang);
			}
			catch 
			{
				// Runs during InitializeCulture, so the alert is registered before the page's own
				// controls load.
				ShowError("Fail to load language file. Defaults to English.", false);
			}
		}

		/// <summary>
		/// ShowDatabaseError()
		/// Display an error JavaScript alert if there is an error when accessing database
		/// </summary>
		protected void ShowDatabaseError()
		{
			// Abandon takes effect only at the end of the request, so RemoveAll also clears the
			// values now, before the redirect.
			Session.Abandon();
			Session.RemoveAll();

			string strRedirectTemplate = "{0}?error=True&message={1}";
			string strRedirect = string.Format(strRedirectTemplate, "~/Default.aspx", "Please check database.");

			// Response.Redirect ends the request here, so code after the caller's catch block does
			// not run.
			Response.Redirect(strRedirect);
		}
		#endregion
	}
}
