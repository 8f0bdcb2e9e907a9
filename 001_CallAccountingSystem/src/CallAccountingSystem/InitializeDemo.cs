/*
 * Rebuilds the demo database from its backup file and then overwrites the demo's Users rows with
 * those of the live database. initializeDemoDB picks which steps to run. deleteFile, cloneFile and
 * copyUserTable must run in that order: the clone fails while a demo file is present, and the user
 * copy returns early when none is. File errors in deleting and cloning are logged rather than
 * thrown, so initialization carries on past them.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace CallAccountingSystem
{
    class InitializeDemo
    {
        /// <summary>
        /// Chooses the steps from two existence checks. With both files, the demo is rebuilt from
        /// the backup. With only the backup, it is cloned. With only the demo, just its users are
        /// refreshed. With neither, nothing is done.
        /// </summary>
        public static void initializeDemoDB()
        {
            Log log = new Log(ConstantValue.INIPath);
            log.Debug("InitializeDemo", "initializeDemoDB", "37", "Initialize demo database");
            bool exist_demodb = false;
            bool exist_backup = false;
            if (File.Exists(ConstantValue.databasePath_demo)){
                exist_demodb = true;
            }
            if (File.Exists(ConstantValue.databasePath_backup))
            {
                exist_backup = true;
            }
            log.Debug("InitializeDemo", "initializeDemoDB", "37", "demo_cas.db exists : " + exist_demodb.ToString());
            log.Debug("InitializeDemo", "initializeDemoDB", "38", "demo_cas.db.bak exists : " + exist_backup.ToString());
            
            if (exist_demodb && exist_backup == true) // delete clone copy and clone again
            {
                // Deleting first is required because File.Copy in cloneFile does not overwrite, so
                // an existing demo file would make the clone fail.
                deleteFile();
                cloneFile();
                copyUserTable();
            }
            else if (!exist_demodb && exist_backup == true)
            {
                cloneFile();
                copyUserTable();         
            }
            else if(exist_demodb && !exist_backup)
            {
                // With no backup there is nothing to restore from, so the existing demo keeps all
                // its data apart from the Users rows.
                copyUserTable();
            }

            log.Debug("InitializeDemo", "initializeDemoDB", "75", "Finish Initialize demo database");
        }

        /// <summary>
        /// Copies every row of Users from the live database into the demo database, replacing the
        /// demo's rows. Both files are opened with the same password. Nothing is copied when a
        /// failed clone left no demo database.
        /// </summary>
        public static void copyUserTable()
        {
            if (!File.Exists(ConstantValue.databasePath_demo))
                return;
            Log log = new Log(ConstantValue.INIPath);
            Multilingual multi = new Multilingual();

            // Read user table from cas db.
            log.Debug("InitializeDemo", "copyUserTable", "107", "Read user table from cas.db");
            DataTable srcUserTable;
            using (SQLiteConnection srccon = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
            {
                srccon.SetPassword(ConstantValue.casPassWord);
                srccon.Open();
                // The rows are loaded into a DataSet table named settings, although they come from
                // the Users table.
                SQLiteDataAdapter ada = new SQLiteDataAdapter("SELECT*FROM Users", srccon);
                DataSet ds = new DataSet("DS");
                try
                {
                    ada.Fill(ds, "settings");
                }
                catch (SQLiteException ex)
                {
                    log.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress cps = new Compress();
                }

                srcUserTable = ds.Tables["settings"];
                srccon.Close();
                ada.Dispose();
                ds.Dispose();
            }

            //Insert to demo db
            log.Debug("InitializeDemo", "copyUserTable", "107", "Write user table in demo database");
            using (SQLiteConnection dstcon = new SQLiteConnection("Data Source=" + ConstantValue.databasePath_demo))
            {
                dstcon.SetPassword(ConstantValue.casPassWord);
                dstcon.Open();
                SQLiteDataAdapter ada = new SQLiteDataAdapter("SELECT*FROM Users", dstcon);
                DataSet ds = new DataSet("DS");
                try
                {
                    ada.Fill(ds, "settings");
                }
                catch (SQLiteException ex)
                {
                    log.Error(ex.Source, ex.StackTrace, ex.Message);
                    MessageBox.Show("Fail to read database. The database may be corrupted. Call Accounting System will be terminated.", "Database Connection Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Compress cps = new Compress();
                }
                DataTable dstUserTable = ds.Tables["settings"];                
                // Generates the delete and insert commands that ada.Update uses, derived from the
                // adapter's SELECT; a command builder needs a primary key in the table to build
                // the delete command.
                SQLiteCommandBuilder builder = new SQLiteCommandBuilder(ada);

                // Every existing demo row is marked for deletion, so the copied rows replace them.
                foreach (DataRow row in dstUserTable.Rows)
                    row.Delete();

                //Copy data
                for (int i = 0; i < srcUserTable.Rows.Count; ++i)
                {
                    DataRow rowToAdd = dstUserTable.NewRow();
                    for (int a = 0; a < srcUserTable.Columns.Count; ++a)
                    {
                        // Column id is skipped so the new row keeps its default for it instead of
                        // the live value. Every other column is copied by index, so both tables
                        // need the same column layout.
                        if(srcUserTable.Columns[a].ColumnName != "id"){
                            rowToAdd[a] = srcUserTable.Rows[i][a];
                        }
                    }
                    dstUserTable.Rows.Add(rowToAdd);
                }               

                try
                {
                    // The three updates run inside one transaction, which commits only after all
                    // of them succeed.
                    using (var transaction = dstcon.BeginTransaction())
                    {
                        // apply all delete first, maintain the primary key.
                        ada.Update(dstUserTable.Select(null, null, DataViewRowState.Deleted));
                        ada.Update(dstUserTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                        // For example, with 3 old demo rows and 5 live rows, the 3 deletes above
                        // run before these 5 inserts.
                        ada.Update(dstUserTable.Select(null, null, DataViewRowState.Added));
                        transaction.Commit();                 

                        builder.Dispose();
                        ada.Dispose();
                        ds.Dispose();
                    }
                }
                catch (SQLiteException ex)
                {
                    log.Debug("InitializeDemo", "copyUserTable", "166", "Fail to copy user table");
                    log.Error(ex.Source, ex.StackTrace, ex.Message);
                }

                // This runs even when the update failed, because that error is caught and logged
                // above.
                dstcon.Close();
                srcUserTable.Dispose();
                dstUserTable.Dispose();
            }
        }

        /// <summary>
        /// Restores the demo database by copying the backup file to the demo path.
        /// </summary>
        public static void cloneFile()
        {
            Log log = new Log(ConstantValue.INIPath);
            try
            {
                // Throws if the demo file still exists. The error is only logged, and the user
                // copy then runs against whatever file is there, if any.
                File.Copy(ConstantValue.databasePath_backup, ConstantValue.databasePath_demo);
            }
            catch (Exception x)
            {
                log.Error(x.Source, x.StackTrace, x.Message);
            }
            log.Debug("InitializeDemo", "cloneFile", "217", "Finish Copy File.");
        }

        /// <summary>
        /// Removes the demo database file. A failure is only logged, and the later copy in
        /// cloneFile would then fail on the file that remains.
        /// </summary>
        public static void deleteFile()
        {
            try
            {
                File.Delete(ConstantValue.databasePath_demo);
            }
            catch (Exception x)
            {
                Log log = new Log(ConstantValue.INIPath);
                log.Error(x.Source, x.StackTrace, x.Message);
            }
        }
    }
}
