using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace IxmeNo
{
    /// <summary>
    /// CSV writer class, the counterpart of CSVReader. Writes a file into the session's data
    /// folder, with the current culture's list separator between the fields, so that an exported
    /// file is read back by CSVReader under the same culture.
    /// </summary>
    public class CsvWriter
    {
        private readonly StreamWriter filestream;
        private readonly StringBuilder content = new StringBuilder();
        private readonly string delimiter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// Creates the file APPLICATION_DATA_FOLDER + filename, as the callers transmit it.
        /// </summary>
        public CsvWriter(string filename)
        {
            HttpSessionState Session = HttpContext.Current.Session;
            string strApplicationDataFolder = "";

            if (Session != null)
            {
                strApplicationDataFolder = SessionData<string>.GetSessionData(Session, "APPLICATION_DATA_FOLDER", SessionData<string>.DEFAULT_APPLICATION_DATA_FOLDER);
            }

            filestream = new StreamWriter(strApplicationDataFolder + filename, false, Encoding.UTF8);
        }

        /// <summary>
        /// Writes one line as given; it already holds its separators.
        /// </summary>
        public void WriteHeader(string line)
        {
            Write(line);
        }

        /// <summary>
        /// Writes the fields as one line. A null field is empty, trailing null fields are left
        /// out, and a field holding the separator, a quote or a line break is quoted with its
        /// quotes doubled.
        /// </summary>
        public void WriteLine(string[] fields)
        {
            int count = fields.Length;
            while (count > 0 && fields[count - 1] == null)
            {
                count--;
            }

            StringBuilder line = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    line.Append(delimiter);
                }
                string field = fields[i] ?? "";
                if (field.Contains(delimiter) || field.Contains("\"") || field.Contains("\r") || field.Contains("\n"))
                {
                    field = "\"" + field.Replace("\"", "\"\"") + "\"";
                }
                line.Append(field);
            }
            Write(line.ToString());
        }

        /// <summary>
        /// Closes the file and returns the text written.
        /// </summary>
        public string Close()
        {
            filestream.Close();
            return content.ToString();
        }

        private void Write(string line)
        {
            filestream.WriteLine(line);
            content.AppendLine(line);
        }
    }
}
