using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;
using CallAccountingSystem.SpecialServices;

namespace CallAccountingSystem
{
    /// <summary>
    /// Decides at construction whether the licence has expired, using the date stored in CAS.DAT.
    /// </summary>
    public class IsExpired
    {
        bool expired;
       

        String currentValue;
        /// <summary>
        /// Static, so each new instance overwrites the value all instances see.
        /// </summary>
        public static DateTime expireDate;


        Log objLog = new Log(ConstantValue.INIPath);        
        IniFile objIni = new IniFile(ConstantValue.INIEx);

        //Parameter less Constructor
        public IsExpired()
        {
            //Calculate the expiredate timings and get the date and assign it to expireDate
            expireDate = calculateExpireDate();
            
            //Calling the isDateExpired method to check whether it has expired or not
            bool dateVal = isDateExpired();

            //If the date got expired true, else false
            if (dateVal == true)
            {
                // The result is fixed when the object is built. Expire does not check the clock
                // again.
                expired = true;
                return;
            }
            expired = false;
        }

        //Method to check whether the date has expired
        public bool isDateExpired()
        {
            //Take the expire date into another variable
            DateTime dateNow = expireDate;

            //Comparing the dates using Compare method
            if (DateTime.Compare(DateTime.Now, dateNow) < 0)
                return false;

            // Counts as expired from the expiry moment on, including the exact moment.
            return true;
        }

        /*
         * Method to check whether the file has expired with the indicators of file
         * 
         * Return value - If the value has already been changed due to some of the reasons,
         * the method will return true.
         * 
         * If the indicator of the file has not been changed and the same, it will return false.
         */

        //Method to check if the file has been expired
       private bool isFileExpired()
       {
            //Read the current indicator value from CAS.EX file
            currentValue = objIni.IniReadValue("ACC-V1", "indicator");

            //Check whether the current value is a valid value
            if(currentValue == Encrypt("0") || currentValue == Encrypt("1") 
                || currentValue == Encrypt("2") || currentValue == Encrypt("3") 
                || currentValue == Encrypt("4"))
            {
                return false;// can use the software
            }

            return true; //expired
       }

       /*
        * Method to check whether the called application is for reset or expiredate setting
        * 
        * Since, this method is calling at many instances, need to change the value of the indicator 
        * only a single, i.e. when trying to reset for the first time. 
        * Will not need to change the indicator when the value of the indicator is already
        * changed from the option calling window.
        * 
        * To acheive this, every time the method is invoked, the value of the indicator in cas.ex file
        * is Encrypted and compared with the decrypted value of the indicator as specified in option calling window 
        * to check whether the indicator in cas.ex file has already been changed
        * 
        * Another consideration is that, when trying to call the option calling application for the first time i.e.
        * either permission error or to change expire date, there is a chance that indicator in the cas.ex file
        * might not alter for a few times due to some commands. Weird behaviour and chances are more.
        * But (NOT REALLY SURE) it just shows the date error messages 2 times. 
        * That means, the int indicator value will be either 1 or 2 before actually user can use the software.
        * 
        * So, just to make it more contigent, along with comparing whether it called from the option 
        * calling application for the first time to change decrypted value on showed value, 
        * also compared it with the indicator value of 1 and 2 to check whether it shows the indicator as the first
        * time or second time.
        * 
        * That is, every 3rd invokation insures that it is called from option calling applcation in the first place.
        */

      //Method to alter the indicator in cas.ex file
       private void checkReset()
       {
           //If file doesn't exist, create one with proper indicator.
           if (!File.Exists(ConstantValue.INIEx))
           {
               //Write the indicator with the encrypted value of 0
               objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("0"));

               //Set the cas.ex as hidden
               FileInfo finfo = new FileInfo(ConstantValue.INIEx);
               // Setting Attributes replaces every attribute with Hidden alone.
               finfo.Attributes = FileAttributes.Hidden;
           }

           //Read the current value from cas.ex file
           currentValue = objIni.IniReadValue("ACC-V1", "indicator");

           //Read the reset value from Settings database
           Settings objSetting = new Settings();
           objSetting.GetReset();
           int resetValue = objSetting.reset;
           
           //Check there is a valid reset value 99
           if (resetValue != 99)
           {
               //Encrypt the indicator from the settings database to compare 
               Encrypt(resetValue.ToString());

               // The file is only rewritten when its indicator hashes the same as the stored reset
               // value.
               if (currentValue == Encrypt(resetValue.ToString()))
               {
                   FileInfo finfo = new FileInfo(ConstantValue.INIEx);

                   //If the value is 10, 11, 12, 13 or 14, change the respective value to those indicators
                   if (currentValue == Encrypt("10"))
                   {
                       objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("1"));
                   } else if (currentValue == Encrypt("11"))
                   {
                       objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("2"));
                   }
                   else if (currentValue == Encrypt("12"))
                   {
                       objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("3"));
                   }

                   else if (currentValue == Encrypt("13"))
                   {
                       objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("4"));
                   }

                   else if (currentValue == Encrypt("14"))
                   {
                       objIni.IniWriteValue("ACC-V1", "indicator", Encrypt("5"));
                   }
                   // Re-hides the file after the write, in case rewriting it changed the
                   // attributes.
                   finfo.Attributes = FileAttributes.Hidden;
               }

               using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConstantValue.databasePath))
               {
                   conn.SetPassword(ConstantValue.casPassWord);
                   conn.Open();

                   // The command builder made below gives da the UPDATE command it needs. Without
                   // it, da.Update throws on modified rows.
                   SQLiteDataAdapter da = new SQLiteDataAdapter("SELECT*FROM settings",
                                                       conn);
                   DataSet theDataset = new DataSet("DS");

                   try
                   {
                       da.Fill(theDataset, "settings");
                   }
                   catch (SQLiteException sql)
                   {
                       objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                   }

                   DataTable dataTable = theDataset.Tables["settings"];


                   SQLiteCommandBuilder cmdBuilder = new SQLiteCommandBuilder(da);
                   try
                   {
                       // Marks the first settings row as modified. With no rows, this throws an
                       // exception that is caught and logged, and nothing is written.
                       dataTable.Rows[0]["Reset"] = 99;

                   }
                   catch (NullReferenceException local_nanEx)
                   {
                       objLog.Error(local_nanEx.Source, local_nanEx.StackTrace, local_nanEx.Message);
                   }
                   catch (ArgumentException local_ArgEx)
                   {
                       objLog.Error(local_ArgEx.Source, local_ArgEx.StackTrace, local_ArgEx.Message);
                   }

                   //update datbase table row
                   try
                   {
                       // The three Update calls apply deletions, then modifications, then
                       // additions, all inside one transaction, so a failure writes nothing.
                       using (SQLiteTransaction trans = conn.BeginTransaction())
                       {

                           da.Update(dataTable.Select(null, null, DataViewRowState.Deleted));
                           da.Update(dataTable.Select(null, null, DataViewRowState.ModifiedCurrent));
                           da.Update(dataTable.Select(null, null, DataViewRowState.Added));

                           //Complete the transaction
                           trans.Commit();

                           da.Dispose();
                           cmdBuilder.Dispose();

                       }
                   }
                   catch (SQLiteException sql)
                   {
                       objLog.Error(sql.Source, sql.StackTrace, sql.Message);
                   }
                   catch (NullReferenceException local_nanEx)
                   {
                       objLog.Error(local_nanEx.Source, local_nanEx.StackTrace, local_nanEx.Message);
                   }

                   conn.Close();
               }
           }
          
       }

       //Method to encrypt the value to sha1
       private string Encrypt(string value)
       {
           // Produces SHA-1 as uppercase hex without zero padding. A byte 0x0A becomes "A", not
           // "0A", so the length varies. Comparisons only work against values produced by this
           // same method.
           SHA1 encryp = new SHA1CryptoServiceProvider();

           //encrypt입력된 값
           byte[] result = encryp.ComputeHash(Encoding.ASCII.GetBytes(value));
                      
           //Save the encrypted value in a string
           String returnValue = "";
           foreach (byte data in result)
           {
               returnValue += data.ToString("X");
           }
            
           //Return the string value
           return returnValue;
       }

        /*
         * Method to calculate the expiration date.
         * 
         * Return value is a datetime.
         * 
         * Logic is achieved by different methods as explained below.
         */

        //Method to calculate the expiration date.

        public static DateTime calculateExpireDate()
        {
            //Return value
            DateTime result = new DateTime(2009, 7, 1);


            DateTime defaultValue = new DateTime(2009, 7, 1);
            DateTime maxValue = new DateTime(3000, 1, 1);
            DateTime minValue = new DateTime(1601, 1, 1);

            //First need to read the expire date from CAS.DAT
            int EFC = 0;            // Expire file content

            //If the CAS.DAT file exists, try reading the binary file content 
            if (File.Exists(ConstantValue.startupPath + "\\CAS.DAT"))
            {
                FileStream fs = File.OpenRead(ConstantValue.startupPath + "\\CAS.DAT");
                BinaryReader objReader = new BinaryReader(fs);
                try
                {
                    // A file shorter than 4 bytes throws, and the value is treated as 0.
                    EFC = objReader.ReadInt32();
                }
                catch (Exception e)
                {
                    EFC = 0;
                }
                finally
                {
                    //Close the file stream and the binary reader for the release.
                    fs.Close();
                    objReader.Close();
                }
            }

            //If the CAS.DAT file doesn't exist, create one.
            else
            {
                // On first run, the file is created from ConstantValue.expireDate. EFC stays 0 for
                // this call, so the date is taken from 123456789 itself.
                FileStream fs = File.Create(ConstantValue.startupPath + "\\CAS.DAT");
                BinaryWriter objWriter = new BinaryWriter(fs);
                objWriter.Write(ConstantValue.expireDate);

                //Close the file stream and the binary writer for the release.
                fs.Close();
                objWriter.Close();
            }

            //Need to take the binary file content
            int EFCInt32 = 123456789 - EFC;

            //If CAS.DAT file exists and contains a valid expire date, return the expire date
            if (EFCInt32.ToString().Length == 8)
            {
                try
                {
                    // An impossible month or day, such as 20101332, makes the constructor throw
                    // ArgumentOutOfRangeException, and the default date is used instead.
                    result = new DateTime(Convert.ToInt32(EFCInt32.ToString().Substring(0, 4)), 
                    Convert.ToInt32(EFCInt32.ToString().Substring(4, 2)), 
                    Convert.ToInt32(EFCInt32.ToString().Substring(6, 2)));

                    // Dates outside 1601 to 3000 also go back to the default.
                    if (result < minValue || result > maxValue)
                        result = defaultValue;
                }
                catch (ArgumentOutOfRangeException)
                {
                    result = defaultValue;
                }
            }
            return result;
        }

       
       
        public bool Expire
        {
            get { return this.expired; }
        }
    }
}
