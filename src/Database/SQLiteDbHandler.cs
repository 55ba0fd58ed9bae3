using System;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SQLite;

namespace BellaRia.Database
{
    /// <summary>
    /// Database handler for the SQLite3 database
    /// </summary>
    public class SQLiteDbHandler
    {
        //database connection
        protected SQLiteConnection m_dbConnection;

        // protection against too frequent updates
        protected DateTime lastUpdate;

        /// <summary>
        /// Set by BeginTransaction and cleared by CommitTransaction, so a COMMIT is sent only while
        /// a BEGIN is outstanding.
        /// </summary>
        protected bool       transactionActive;

        public SQLiteDbHandler(SQLiteConnection dbConnection)
        {
            this.m_dbConnection = dbConnection;
        }

        /// <summary>
        /// executes non-query SQL statements
        /// </summary>
        /// <param name="sql">statement to execute</param>
        protected void ExecuteNonQuery(string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, m_dbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public void BeginTransaction()
        {
            ExecuteNonQuery("BEGIN TRANSACTION");

            // Set only after the BEGIN statement succeeded; if it throws, the flag stays false and
            // a later commit sends nothing.
            transactionActive = true;
        }

        public void CommitTransaction()
        {
            // Calling commit without a begin is a no-op instead of an SQLite error; the flag is
            // cleared either way.
            if (transactionActive)
            {
                ExecuteNonQuery("COMMIT");
            }
            transactionActive = false;
        }

        /// <summary>
        /// escape special characters and cut off everything after a NULL char
        /// </summary>
        /// <param name="source">String to escape</param>
        /// <returns>the escaped string</returns>
        protected string escStr(string source)
        {
            if (source == null) return "";

            int nullPos;

            // cut off after a NULL char (ordinal char search: the string overload is culture-sensitive)
            if ((nullPos = source.IndexOf('\0')) == 0)
                return "";
            // Everything from the first NUL onward is dropped, so "ab\0cd" becomes "ab"; a leading
            // NUL yields an empty string.
            if (nullPos > 0)
                source = source.Substring(0, nullPos);

            // A single quote is doubled so the value can sit inside a quoted SQL literal: "O'Hare"
            // becomes "O''Hare".
            return source.Replace("'", "''");   // duplicate in order to escape
        }

        protected String getStringField(SQLiteDataReader reader, String fieldName)
        {
            object res = reader[fieldName];
            // The quote doubling of escStr lives only in the SQL literal, so the stored text is
            // returned as it is.
            return (res == null) ? "" : res.ToString();
        }

        protected int getIntField(SQLiteDataReader reader, String fieldName)
        {
            object res = reader[fieldName];
            // Parses the text form of the field, so a non-numeric value throws FormatException; a
            // null reference or SQL NULL (DBNull) gives 0.
            return (res == null || res is DBNull) ? 0 : int.Parse(res.ToString());
        }

        protected double getDoubleField(SQLiteDataReader reader, String fieldName)
        {
            object res = reader[fieldName];
            return (res == null || res is DBNull) ? 0 : double.Parse(res.ToString());
        }

        protected DateTime getDateTimeField(SQLiteDataReader reader, String fieldName)
        {
            object res = reader[fieldName];
            // A null reference or SQL NULL (DBNull) maps to DateTime.MinValue; any other value must
            // be parseable in the current culture.
            return (res == null || res is DBNull) ? DateTime.MinValue : DateTime.Parse(res.ToString());
        }
    }
}
