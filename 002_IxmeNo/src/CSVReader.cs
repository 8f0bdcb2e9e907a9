using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Globalization;
using System.Data;

namespace IxmeNo
{
    /// <summary>
    /// CSV reader class. Allows to read a CSV file line by line and tells whether the end of the file has been reached.
    /// </summary>
    public class CSVReader
    {
        private readonly string filepath;
        private readonly StreamReader filestream;

        /// <summary>
        /// public Constructor to create an instance of the CSV reader class
        /// </summary>
        /// <param name="filename">Filename of the CSV file to be read.</param>
        /// <returns>Instance of the CSV reader class</returns>
        public CSVReader(string filename)
        {
            // Get the Application Data folder
            HttpSessionState Session = HttpContext.Current.Session;
            string strApplicationDataFolder = "";

            if (Session != null)
            {
                strApplicationDataFolder = SessionData<string>.GetSessionData(Session, "APPLICATION_DATA_FOLDER", SessionData<string>.DEFAULT_APPLICATION_DATA_FOLDER);
            }
            // The folder value is prefixed without adding a path separator, so it must end with
            // one. Without a session, the filename is opened relative to the current directory.
            filepath = strApplicationDataFolder + filename;

            filestream = new StreamReader(filepath);
        }

        /// <summary>
        /// public parameterless Constructor to create an instance of the CSV reader class
        /// </summary>
        /// <returns>Instance of the CSV reader class</returns>
        public CSVReader()
        {
        }

        /// <summary>
        /// public Destructor of the CSV reader class
        /// </summary>
        ~CSVReader()
        {
        }

        /// <summary>
        /// Tells wether the End of the stream has been reached.
        /// </summary>
        /// <returns>End of stream as TRUE / FALSE</returns>
        public bool EndOfStream
        {
            get
            {
                // Only the filename constructor opens a stream, so after the parameterless one
                // this throws.
                return filestream.EndOfStream;
            }
        }

        /// <summary>
        /// Reads a line in the CSV file.
        /// </summary>
        /// <returns>A string array containing the line's data separated by the values of delimiter.</returns>
        public string[] ReadLine()
        {
            string delimiter = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // Call only while EndOfStream is false, because ReadLine returns null at the end.
            // Quoted fields are not handled here.
            return filestream.ReadLine().Split(delimiter.ToCharArray());
        }

        /// <summary>
        /// Reads a CSV file into a dataset
        /// </summary>
        /// 
        /// <remarks>
        /// The first line holds the column names; every following line becomes a row.
        /// </remarks>
        /// 
        /// <param name="filepath"> CSV file name with full path </param>
        /// 
        /// <returns>A dataset holding one table with the file's data</returns>
        public DataSet CSVToDataSet(string filepath)
        {
            DataSet dsData = null;

            DataTable dataTable = new DataTable();
            DataColumn dataColumn;
            DataRow dataRow;
            StreamReader myReader = null;
            string[] sHeaderData;

            List<string> formatedContent = new List<string>();
            String strData = "";
            // ListSeparator follows the current culture, so the same file splits differently for
            // users with different regional settings.
            String CSVSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // The field parser uses only the first character of the list separator, while the
            // header split treats every character of it as a delimiter. Header names are not
            // unquoted.
            Char Separator = CSVSeparator[0];


            int iLength;

            try
            {
                dsData = new DataSet();

                // Opens the given path as is; the session data folder is not applied here.
                myReader = new StreamReader(filepath, System.Text.Encoding.UTF8);

                sHeaderData = myReader.ReadLine().Split(CSVSeparator.ToCharArray());

                iLength = sHeaderData.Length;

                for (int i = 0; i < iLength; i++)
                {
                    dataColumn = new DataColumn();
                    dataColumn.ColumnName = (String)sHeaderData[i];

                    dataTable.Columns.Add(dataColumn);
                }

                while (!myReader.EndOfStream)
                {
                    strData = myReader.ReadLine();

                    formatedContent.Clear();

                    // The header count is both the cap and the pad: extra fields are dropped and
                    // missing ones become empty strings.
                    formatedContent = FormatImportCSV(strData, Separator, iLength, iLength);

                    dataRow = dataTable.NewRow();

                    for (int i = 0; i < iLength; i++)
                    {
                        if (i > formatedContent.Count)
                        {
                            break;
                        }

                        dataRow[i] = (String)formatedContent[i];
                    }

                    dataTable.Rows.Add(dataRow);
                }
                dsData.Tables.Add(dataTable);
                myReader.Close();
            }
            catch
            {
            }
            finally
            {
                if (myReader != null)
                    myReader.Close();
            }

            // Any failure, such as a missing file, an empty file or a duplicate header name, is
            // swallowed. The DataSet then has no table, so callers must check Tables.Count.
            return dsData;
        }

        #region "Private methods"
        /// <summary>
        /// Splits one line into at most iMaxElem fields and pads the result with empty strings up
        /// to iTotalElem. A field that starts with a quote runs to a quote followed by the
        /// separator, and a doubled quote inside it yields one quote. Example with ',': "a""b",c
        /// gives a"b, then c.
        /// </summary>
        private List<string> FormatImportCSV(string str, Char cSeparator, int iTotalElem, int iMaxElem)
        {
            List<string> ary = new List<string>();
            string strElem = "";
            int nextComma = -1;
            bool blnLimit = false;
            int strLen;

            for (int j = 0; j < iMaxElem; j++)
            {
                if (blnLimit || (str.Length == 0))
                {
                    break;
                }
                char c = str[0];
                if (c.Equals('"'))
                {
                    strLen = str.Length;
                    for (int i = 1; i < strLen; i++)
                    {
                        char c2 = str[i];
                        if (c2.Equals('"'))
                        {
                            if (i == (strLen - 1))
                            {
                                // A closing quote at the end of the line ends the whole line, so
                                // no further fields are read.
                                blnLimit = true;
                                break;
                            }
                            char c3 = str[i + 1];
                            if (c3.Equals('"'))
                            {
                                strElem = strElem + str[i];
                                i++;
                            }
                            else if (str[i + 1].Equals(cSeparator))
                            {
                                // Drops the quoted field, its closing quote and the separator
                                // after it.
                                str = str.Remove(0, i + 2);
                                break;
                            }
                        }
                        else
                        {
                            strElem = strElem + str[i];
                        }
                    }
                    ary.Add(strElem);
                    strElem = "";
                    continue;
                }

                nextComma = str.IndexOf(cSeparator);
                if (nextComma >= 0)
                {
                    for (int i = 0; i < nextComma; i++)
                    {
                        strElem = strElem + str[i];
                    }
                    str = str.Remove(0, nextComma + 1);
                }
                else
                {
                    // No separator is left, so the rest of the line is the last field.
                    strElem = str;
                    blnLimit = true;
                }
                ary.Add(strElem);
                strElem = "";
            }

            // Short or empty lines still yield iTotalElem entries, so the row loop can index every
            // column.
            while (ary.Count < iTotalElem)
            {
                ary.Add("");
            }
            return ary;
        }
        #endregion
    }
}
