using System;
using System.IO;
using System.Configuration;
using System.Web;
using System.Web.SessionState;

/// <summary>
/// The log type (UPLOAD, OPTIONS, etc)
/// Used to log debug information
/// </summary>
public enum DEBUGLOG
{ 
	FILTER,
	TOTAL,
	OPTIONS,
	UPLOAD,
	CO,
	TIMETABLE,
	HOLIDAYTABLE,
	CHARGETABLE,
	GENERAL
};

namespace IxmeNo
{
	/// <summary>
	/// Log class
	/// used to log error and debug information based on settings in RALLELIO.ini
	/// </summary>
	public class Log
	{
		#region Locking objects for multithread and the file names as well as capacity, count and valid configurations
		/// <summary>
		/// object to use when doing Debug log
		/// </summary>
		private Object debugLock = new Object();

		/// <summary>
		/// object to use when doing Debug Error Log
		/// </summary>
		private Object errorLock = new Object();

		/// <summary>
		/// Name of the error log, e.g errorlog.txt
		/// </summary>
		protected string strLogError = "errorlog";

		/// <summary>
		/// Name of the debug log, e.g CACallAccount(Client).txt
		/// </summary>
		protected string strLogDebug = "CACallAccount(Client)";

		/// <summary>
		/// Log format extension
		/// </summary>
		protected string strLogExt = ".txt";

		protected int iErrorLogCapacity;
		protected int iErrorMaxFileCount;
		protected int iDebugLogCapacity;
		protected int iDebugLogFilecount;
		protected int iDebugLogValid;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strSettingFile"></param>
		public Log(string strSettingFile)
		{
			// When the settings file is missing, every limit stays 0: debug logging is off and
			// error logs roll on each write.
			if (File.Exists(strSettingFile))
			{
				IniFile iniFile = new IniFile(strSettingFile);
				string strErrorLogCapacity = iniFile.IniReadValue("errorlog", "Capacity");
				string strErrorLogFileCount = iniFile.IniReadValue("errorlog", "Filecount");
				string strDebugLogValid = iniFile.IniReadValue("debuglog", "Valid");
				string strDebugLogCapacity = iniFile.IniReadValue("debuglog", "Capacity");
				string strDebugLogFilecount = iniFile.IniReadValue("debuglog", "Filecount");

				int.TryParse(strErrorLogCapacity, out iErrorLogCapacity);
				int.TryParse(strErrorLogFileCount, out iErrorMaxFileCount);
				int.TryParse(strDebugLogValid, out iDebugLogValid);
				int.TryParse(strDebugLogCapacity, out iDebugLogCapacity);
				int.TryParse(strDebugLogFilecount, out iDebugLogFilecount);
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// InitDirectory(string directoryPath) 
		/// Checks if directory exists, if not, will attempt to create directory
		/// </summary>
		/// <param name="directoryPath"></param>
		/// <returns></returns>
		private bool InitDirectory(string directoryPath)
		{
			#region InitDirectory
			if (!Directory.Exists(directoryPath))
			{
				try
				{
					Directory.CreateDirectory(directoryPath);
				}
				catch
				{
					return false;
				}
			}

			return true;
			#endregion
		}

		/// <summary>
		/// CheckLog(string strFilePathNoExt, int iMaxFileCount, int iCapacity)
		/// Check if log files exceeded capacity, if yes:
		/// Roll files
		/// Create new file
		/// Delete older files if max number of files allowed exceeded
		/// </summary>
		/// <param name="strFilePathNoExt"></param>
		/// <param name="iMaxFileCount"></param>
		/// <param name="iCapacity"></param>
		private void CheckLog(string strFilePathNoExt, int iMaxFileCount, int iCapacity)
		{
			#region CheckLog
			// Rolled files are numbered 1 up to iMaxFileCount - 1. Example: with Filecount 5, the
			// set is log.txt plus log1 to log4.
			int iLastFileIndex = iMaxFileCount - 1;
			if (!File.Exists(strFilePathNoExt + strLogExt))
			{
				return;
			}

			FileInfo fInfo = new FileInfo(strFilePathNoExt + strLogExt);
			// Capacity is in megabytes; with Capacity 2 a file rolls at 2,097,152 bytes. If the
			// setting is missing or 0, the file rolls on every write.
			if (fInfo.Length >= iCapacity * 1024 * 1024)
			{
				//We need to re-name our log file.
				RollFiles(strFilePathNoExt, iLastFileIndex);
				string newFileName = strFilePathNoExt + "1" + strLogExt;
				try
				{
					fInfo.MoveTo(newFileName);
				}
				catch
				{
				} // file was locked, will be created on next error

				//Delete old files.
				DeleteUnusedFiles(strFilePathNoExt, iMaxFileCount);
			}
			#endregion
		}
		/// <summary>
		/// RollFiles(string strFilename, int iLastFileNumber)
		/// Roll log files
		/// </summary>
		/// <param name="strFilename"></param>
		/// <param name="iLastFileNumber"></param>
		/// <returns></returns>
		private bool RollFiles(string strFilename, int iLastFileNumber)
		{
			#region RollFiles
			string strTemp;
			strTemp = strFilename + iLastFileNumber.ToString() + strLogExt;
			FileInfo fInfo = new FileInfo(strTemp);

			if (fInfo.Exists)
			{
				try
				{
					// The highest-numbered file is deleted first so each lower file can move up
					// one number without hitting an existing name.
					fInfo.Delete();
					fInfo.Refresh();
				}
				catch { }
			}

			if (!fInfo.Exists)
			{
				//foreach lower file , rename them to the next file up
				for (int iCount = iLastFileNumber - 1; iCount > 0; iCount--)
				{
					strTemp = strFilename + iCount.ToString() + strLogExt;
					FileInfo fTempInfo = new FileInfo(strTemp);

					if (fTempInfo.Exists)
					{
						string strDestination = strFilename + (iCount + 1).ToString() + strLogExt;

						try
						{
							fTempInfo.MoveTo(strDestination);
						}
						catch
						{
						}
					}

				}

				return true;
			}

			return false;
			#endregion
		}

		/// <summary>
		/// DeleteUnusedFiles(string strFileName, int iMaxFileCount)
		/// Files larger than iMaxFileCount will be deleted
		/// </summary>
		/// <param name="strFileName"></param>
		/// <param name="iMaxFileCount"></param>
		private void DeleteUnusedFiles(string strFileName, int iMaxFileCount)
		{
			#region DeleteUnusedFiles
			// Numbers from iMaxFileCount through 98 are removed; files numbered 99 and above are
			// never deleted.
			for (int i = iMaxFileCount; i < 99; i++)
			{
				FileInfo fInfo = new FileInfo(strFileName + i.ToString() + strLogExt);

				if (fInfo.Exists)
				{
					try
					{
						fInfo.Delete();
					}
					catch
					{
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// GetPageNameFromDebugLogEnum(DEBUGLOG debugLog)
		/// Get page name from DEBUGLOG enum input
		/// </summary>
		/// <param name="debugLog"></param>
		/// <returns></returns>
		private string GetPageNameFromDebugLogEnum(DEBUGLOG debugLog)
		{
			#region GetPageNameFromDebugLogEnum
			string strPageName = "Login";
			switch (debugLog)
			{
				case DEBUGLOG.FILTER:
					{
						strPageName = "Main";
						break;
					}
				case DEBUGLOG.TOTAL:
					{
						strPageName = "Total";
						break;
					}
				case DEBUGLOG.OPTIONS:
					{
						strPageName = "Options";
						break;
					}
				case DEBUGLOG.UPLOAD:
					{
						strPageName = "Upload";
						break;
					}
				case DEBUGLOG.CO:
					{
						strPageName = "CO";
						break;
					}
				case DEBUGLOG.TIMETABLE:
					{
						strPageName = "Time Table";
						break;
					}
				case DEBUGLOG.HOLIDAYTABLE:
					{
						strPageName = "Holiday Table";
						break;
					}
				case DEBUGLOG.CHARGETABLE:
					{
						strPageName = "Charge Table";
						break;
					}
				case DEBUGLOG.GENERAL:
					{
						strPageName = "Login";
						break;
					}
			}
			return strPageName;
			#endregion
		}
		#endregion

		#region Public Functions - Error and Debug
		/// <summary>
		/// Error(string strName, string strLine, string strError)
		/// Append error to error log
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strLine"></param>
		/// <param name="strError"></param>
		public void Error(string strName, string strLine, string strError)
		{
			#region Error

			lock (errorLock)
			{
				// If the folder cannot be created, the error is dropped without any notice.
				if (InitDirectory(WebConst.ERROR_LOG))
				{
					string strFileNameNoExt = WebConst.ERROR_LOG + strLogError;

					CheckLog(strFileNameNoExt, iErrorMaxFileCount, iErrorLogCapacity);

					string strVersion = ConfigurationManager.AppSettings["version"];
					StreamWriter streamWriter = null;
					try
					{
						// The writer opens in append mode, so each error adds to the file; the
						// lock keeps entries from interleaving within this Log instance.
						streamWriter = new StreamWriter(WebConst.ERROR_LOG + strLogError + strLogExt, true);
						string strDate = DateTime.Now.ToString();
						string strOutputFileLine = "";

						//Header
						strOutputFileLine = strDate + ": [CA Call Account Web Client][" + strVersion + "]";
						streamWriter.WriteLine(strOutputFileLine);
						//Quote name
						strOutputFileLine = "Error  : " + strName;
						streamWriter.WriteLine(strOutputFileLine);
						//Error message
						strOutputFileLine = "Message: " + strError;
						streamWriter.WriteLine(strOutputFileLine);
						//Line
						strOutputFileLine = strLine;
						streamWriter.WriteLine(strOutputFileLine);
						//Separator
						strOutputFileLine = "\r\n";
						streamWriter.WriteLine(strOutputFileLine);

						streamWriter.Flush();
					}
					catch
					{
					}
					finally
					{
						try
						{
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
						}
						catch
						{
						}
					}
				}
			}
			#endregion
		}
		/// <summary>
		/// Debug(DEBUGLOG process, string strMethod, string strError)
		/// Append debug information to debug log file
		/// </summary>
		/// <param name="process"></param>
		/// <param name="strMethod"></param>
		/// <param name="strError"></param>
		public void Debug(DEBUGLOG process, string strMethod, string strError)
		{
			#region Debug
			string strUser = "";
			// The user name is read outside the lock; when there is no HTTP context or session the
			// entry is written with an empty user.
			try
			{
				HttpSessionState Session = HttpContext.Current.Session;

				if (Session != null)
				{
					strUser = SessionData<String>.GetSessionData(Session, "USER_USERNAME", SessionData<String>.DEFAULT_USER_USERNAME);
				}
			}
			catch
			{ }

			lock (debugLock)
			{
				// Debug logging is off unless the settings file sets Valid to 1; a missing file
				// leaves it at 0.
				if (iDebugLogValid == 1)
				{
					StreamWriter streamWriter = null;
					try
					{
						InitDirectory(WebConst.DEBUG_LOG);

						string strPage = GetPageNameFromDebugLogEnum(process);
						string strFileNameNoExt = WebConst.DEBUG_LOG + strLogDebug;
						string strLogFile = strFileNameNoExt + strLogExt;

						CheckLog(strFileNameNoExt, iDebugLogFilecount, iDebugLogCapacity);

						streamWriter = new StreamWriter(strLogFile, true);

						string strDate = DateTime.Now.ToString();
						string strOutputFileLine = "";

						strOutputFileLine = string.Format("{0}: [User: {1}][Page: {2}][{3}] - {4}", strDate, strUser, strPage, strMethod, strError);

						streamWriter.WriteLine(strOutputFileLine);
						streamWriter.Flush();

					}
					catch
					{

					}
					finally
					{
						try
						{
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
						}
						catch
						{
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// DebugHeader()
		/// Append debug head information (version) to debug log file
		/// </summary>
		public void DebugHeader()
		{
			#region DebugHeader
			lock (debugLock)
			{
				if (iDebugLogValid == 1)
				{
					StreamWriter streamWriter = null;
					if (InitDirectory(WebConst.DEBUG_LOG))
					{
						try
						{
							string strFileNameNoExt = WebConst.DEBUG_LOG + strLogDebug;
							string strLogFile = strFileNameNoExt + strLogExt;
							
							CheckLog(strFileNameNoExt, iDebugLogFilecount, iDebugLogCapacity);

							streamWriter = new StreamWriter(strLogFile, true);

							string strOutputFileLine = "";
							//Header
							strOutputFileLine = "CA Call Account Web Client [" + ConfigurationManager.AppSettings["version"] + "]";

							streamWriter.WriteLine(strOutputFileLine);
							streamWriter.Flush();

						}
						catch
						{
						}
						finally
						{
							try
							{
								if (streamWriter != null)
								{
									streamWriter.Close();
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			#endregion
		}
		#endregion
	}
}
