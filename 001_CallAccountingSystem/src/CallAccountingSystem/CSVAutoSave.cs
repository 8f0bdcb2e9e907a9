/*
 * Exports every SMDR row not yet auto-saved to a new CSV file, then marks those rows as saved in
 * the SQLite database. preformAutoSave reads the pending rows, writes each as the escaped raw text
 * plus the PBX number, and only after the file is written reopens the connection to update and
 * prune the table inside one transaction. The done flag links the two phases: any failure while
 * writing or updating skips or undoes the marking, and the CSV is then deleted. Each outcome is
 * reported to the user in a message box. ToDateTime formats a stored file-time column by the
 * configured SMDR date format.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace CallAccountingSystem
{
	public class CSVAutoSave
	{
		/// <summary>
		/// Filled from the current culture's list separator at the start of each auto-save;
		/// csvChecking also uses it to decide when a field needs quoting.
		/// </summary>
		private string seperator;
		private string CSVString;
		/// <summary>
		/// Full path of the CSV being written; the cleanup step after a failure reads it to delete
		/// the file.
		/// </summary>
		private string path;
		private Log objLog = new Log(ConstantValue.INIPath);
        private Settings objSettings = new Settings();
        private Multilingual objMultilingual = new Multilingual();
		/// <summary>
		/// Starts true and is only ever set to false here; when false, rows are not marked as saved
		/// and the CSV file is removed.
		/// </summary>
		private bool done= true;
        #region Constructor
        public CSVAutoSave()
		{
		}
		#endregion
		#region Public Function
		public void preformAutoSave()
		{
            objLog.Debug("SMDR auto-save", "preformAutoSave", "57", "SMDR auto-save started.");
			CultureInfo ci = CultureInfo.CurrentCulture;
			// The separator follows the user's regional settings, so in cultures where the list
			// separator is a semicolon the file is semicolon-separated, not comma-separated.
			seperator = ci.TextInfo.ListSeparator;

			string strTempRawData, strTempPBXNumber, strTempCurTime;
            // The name is fourteen digits of local time, year first and down to the second, plus
            // ".CSV", so two runs in the same second share one file.
            strTempCurTime = DateTime.Now.ToString("yyyyMMddHHmmss") + ".CSV";
            objLog.Debug("SMDR auto-save", "preformAutoSave", "90", "Auto save CSV filename generated.");
			using(SQLiteConnection connection = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
			{
                objLog.Debug("SMDR auto-save", "preformAutoSave", "226", "Opening SMDR table in database.");
				int maxID = 0, minID =0 ;
				connection.SetPassword(ConstantValue.casPassWord);
				connection.Open();
				
				// Only rows with auto_saved = 0 are read, so rows marked by an earlier run are not
				// exported again.
				SQLiteDataAdapter mySQLiteDataAdapter = new SQLiteDataAdapter("select Raw_Data,PBX_number,ID from SMDR where auto_saved = 0", connection);
				DataSet myDS = new DataSet("DS");

				try
				{
					// On a read failure the error is logged and the user is told, and execution
					// continues with the code below.
					mySQLiteDataAdapter.Fill(myDS, "SMDR");
				}
				catch(SQLiteException fillEx)
				{
					objLog.Error(fillEx.Source, fillEx.StackTrace, fillEx.Message);
                    objLog.Debug("SMDR auto-save", "preformAutoSave", "269", "Fail to read database.");
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Stop);

					Compress doCompress = new Compress();
				}
				DataTable objDataTable = myDS.Tables["SMDR"];

				SQLiteCommandBuilder commandBuilder= new SQLiteCommandBuilder(mySQLiteDataAdapter);
				
				if(objDataTable.Rows.Count !=0)
				{
                    objLog.Debug("SMDR auto-save", "preformAutoSave", "278", "Writing SMDR to CSV file.");
					// The IDs of the first and last rows returned bound the range that is later
					// marked as saved.
					minID = Convert.ToInt32(objDataTable.Rows[0]["ID"].ToString());
					maxID = Convert.ToInt32(objDataTable.Rows[objDataTable.Rows.Count-1]["ID"].ToString());

                    // Loads the configured folder into objSettings.autoSavePath, which is read on
                    // the next line.
                    objSettings.GetAutoSavePath();
                    path = objSettings.autoSavePath + "\\" + strTempCurTime;
    
					try{
                        
                        // Opens in append mode, so if a file with this name already exists the
                        // rows are added to its end.
                        StreamWriter Writer = new StreamWriter(path, true);

						DataRow objTempDataRow = null;

                        for (int i = 0; i < objDataTable.Rows.Count; i++)
                        {
                            try
                            {
                                objTempDataRow = objDataTable.Rows[i];
                                strTempRawData = objTempDataRow["Raw_data"].ToString();
                                strTempRawData = csvChecking(strTempRawData);
                                strTempPBXNumber = objTempDataRow["PBX_Number"].ToString();
                                // Only the raw data goes through csvChecking; the PBX number is
                                // written without quoting.
                                CSVString = strTempRawData + seperator + strTempPBXNumber;
                                Writer.WriteLine(CSVString);
                            }
                            catch (Exception ex)
                            {
                                // A bad row is logged and skipped while the loop goes on, but
                                // clearing done means no row is marked as saved and the file is
                                // deleted afterwards.
                                done = false;
                                objLog.Debug("SMDR auto-save", "preformAutoSave", "278", "Auto save not complete, there are faulty data in databse.");
                                objLog.Error(ex.Source, ex.StackTrace, ex.Message);
                            }
                        }

						Writer.Close();					
					}
					catch(DirectoryNotFoundException dirEx)
					{
                        done = false;
                        objLog.Debug("SMDR auto-save", "preformAutoSave", "258", "Auto save not complete, cannot find the path.");
						objLog.Error(dirEx.Source, dirEx.StackTrace, dirEx.Message);
					}
					

					connection.Close();
                    objDataTable.Dispose();

                    if (done)
                    {
                        connection.SetPassword(ConstantValue.casPassWord);
                        // The password is set again before reopening, matching how the connection
                        // was first opened.
                        connection.Open();


                        try
                        {
                            SQLiteCommand cmd0 = connection.CreateCommand();
                            // Raises SQLite's page cache for this connection before the bulk
                            // update and delete.
                            cmd0.CommandText = "Pragma cache_size = 20000";
                            cmd0.ExecuteNonQuery();

                            using (SQLiteTransaction trans = connection.BeginTransaction())
                            {
                                SQLiteCommand cmd;
                                // Normally the first ID is the lower one and a single range covers
                                // every exported row.
                                if (maxID >= minID)
                                {
                                    // Marks every row whose ID falls in the range as saved, in the
                                    // same transaction as the delete that follows.
                                    cmd = new SQLiteCommand("update SMDR set auto_saved =1 where ID >=" + minID + " and ID<=" + maxID, connection);
                                    cmd.ExecuteNonQuery();

                                    // Rows in the range with a nonzero error or a call_type of -1
                                    // are removed once exported, while the others stay and carry
                                    // auto_saved = 1.
                                    cmd = new SQLiteCommand("delete from SMDR where (error != 0 or call_type = -1) and ID <=" + maxID + " and ID >= " + minID, connection);
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // Handles a first row whose ID is above the last row's, for
                                    // example fetched IDs 98, 99, 100, 1, 2 give minID 98 and
                                    // maxID 2, so rows from 98 upward and rows up to 2 are marked.
                                    cmd = new SQLiteCommand("update SMDR set auto_saved =1 where ID >=" + minID, connection);
                                    cmd.ExecuteNonQuery();

                                    cmd = new SQLiteCommand("update SMDR set auto_saved =1 where ID <=" + maxID, connection);
                                    cmd.ExecuteNonQuery();

                                    cmd = new SQLiteCommand("delete from SMDR where (error != 0 or call_type = -1) and ID <=" + maxID, connection);
                                    cmd.ExecuteNonQuery();

                                    cmd = new SQLiteCommand("delete from SMDR where (error != 0 or call_type = -1) and ID >= " + minID, connection);
                                    cmd.ExecuteNonQuery();
                                }
                                // Nothing is kept until this commit; if a statement throws first,
                                // disposing the transaction rolls it back and the catch below
                                // clears done.
                                trans.Commit();
                                commandBuilder.Dispose();
                                mySQLiteDataAdapter.Dispose();
                                trans.Dispose();
                                cmd.Dispose();
                            }
                        }
                        catch (SQLiteException sqlEx)
                        {
                            objLog.Debug("SMDR auto-save", "preformAutoSave", "348", "Fail to write database.");
                            objLog.Error(sqlEx.Source, sqlEx.StackTrace, sqlEx.Message);
                            done = false;
                        }
                        connection.Close();
                        if (done)
                        {
                            objLog.Debug("SMDR auto-save", "preformAutoSave", "283", "Auto save completed.");
                            // The success message shows the local time at which the marking
                            // finished.
                            MessageBox.Show(objMultilingual.GetText("SMDR data has been successfully auto-saved on ", "SMDR data has been successfully auto-saved on ") + DateTime.Now.ToString() + ".", objMultilingual.GetText("CSV Auto-Save", "CSV Auto-Save"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    if (!done)
                    {
                        // Removes the partial CSV, or the complete one of rows that could not be
                        // marked as saved, so no export is left that the next run writes again.
                        if (File.Exists(path))
                            File.Delete(path);
                        MessageBox.Show(objMultilingual.GetText("CSV auto-save failed. The database may be corrupted.", "CSV auto-save failed. The database may be corrupted."), objMultilingual.GetText("CSV Auto-Save", "CSV Auto-Save"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
				}
				else
				{
					// With no pending rows, no file is created and the database is left unchanged.
					connection.Close();
					MessageBox.Show(objMultilingual.GetText("CSV auto-save finished. There was no SMDR data to be saved.", "CSV auto-save finished. There was no SMDR data to be saved."), objMultilingual.GetText("CSV Auto-Save", "CSV Auto-Save"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    objLog.Debug("SMDR auto-save", "preformAutoSave", "366", "No SMDR to be auto save.");
				}
			}			
		}
		
		#endregion
		#region Project Private Function
		/// <summary>
		/// Quotes a field when it contains the separator or a double quote, doubling every quote
		/// inside, for example a"b becomes "a""b" and x,y with a comma separator becomes "x,y".
		/// </summary>
		private string csvChecking(string rawData)
		{
			int pos = 0;
			bool hadComma = false;
			if(rawData.IndexOf(seperator) != -1)
				hadComma = true;
			while(rawData.IndexOf('"', pos) != -1)
			{
				hadComma= true;
				// After inserting a second quote just past the found one, pos moves two places so
				// the search resumes beyond the pair and does not find the inserted quote again.
				pos = rawData.IndexOf('"', pos);
				rawData = rawData.Insert(pos+1, "\"");
				pos +=2;
			}
			if(hadComma)
				return "\"" + rawData + "\"";
			else 
				return rawData;
		}
		
		private string ToDateTime(DataRow objTempDataRow)
		{
			// The DateTime column holds a Windows file time, which is read as UTC and not
			// converted to local time.
			DateTime cTime = DateTime.FromFileTimeUtc(long.Parse(objTempDataRow["DateTime"].ToString()));
			string pFormat = "";
            objSettings.GetSMDRDateFormat();
            int SMDRDateFormat = Settings.SMDRDateFormat;
            // Values 0 to 3 choose the order of day, month and year with a twelve-hour clock and
            // an AM/PM marker; any other value leaves pFormat empty, which DateTime.ToString
            // treats as the culture's general format.
            switch (SMDRDateFormat)
			{
				case 0:
					pFormat = "MM/dd/yy hh:mmtt";
					break;
				case 1:
					pFormat = "dd/MM/yy hh:mmtt";
					break;
				case 2:
					pFormat = "yy/MM/dd hh:mmtt";
					break;
				case 3:
					pFormat = "yy/dd/MM hh:mmtt";
					break;
			}
			string dateTime = cTime.ToString(pFormat);
			return dateTime;   
		}
		#endregion
	}
}
