using System.Data.SQLite;
using BellaRia.Database;

namespace BellaRia
{
    /// <summary>
    /// The transponder table of the airport database: the aircraft type known for an ICAO 24-bit
    /// address.
    /// </summary>
    public class TransponderDbHandler : SQLiteDbHandler
    {
        public TransponderDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
        {
        }

        /// <summary>
        /// Creates the transponder table and its index when missing.
        /// </summary>
        public void Initialize()
        {
            ExecuteNonQuery("create table if not exists transponder (icao24 INT, type varchar(10))");
            ExecuteNonQuery("create index if not exists tpidx on transponder(icao24)");
        }

        /// <summary>
        /// The type stored for the address, or null when none is.
        /// </summary>
        public string GetTypeForIcao24(int icao24)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT type FROM transponder WHERE icao24=@icao24", m_dbConnection))
            {
                cmd.Parameters.AddWithValue("@icao24", icao24);
                object res = cmd.ExecuteScalar();
                if (res == null || res is System.DBNull)
                {
                    return null;
                }
                return res.ToString();
            }
        }
    }
}
