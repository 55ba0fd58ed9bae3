using System.Data.SQLite;
using BellaRia.Database;

namespace BellaRia
{
    /// <summary>
    /// Checks the version row of an opened airport database.
    /// </summary>
    public class VersionDbHandler : SQLiteDbHandler
    {
        public VersionDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
        {
        }

        /// <summary>
        /// True when the dbversion table holds Definitions.dbversion. A database without that
        /// table (new or foreign) or with another version is not OK.
        /// </summary>
        public bool IsVersionOK()
        {
            bool ok = false;
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=@name", m_dbConnection))
            {
                cmd.Parameters.AddWithValue("@name", "dbversion");
                if (cmd.ExecuteScalar() == null)
                {
                    return false;
                }
            }
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT versionNumber FROM dbversion", m_dbConnection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    ok = getIntField(reader, "versionNumber") == Definitions.dbversion;
                }
            }
            return ok;
        }
    }
}
