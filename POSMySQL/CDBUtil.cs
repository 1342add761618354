/*
 * Runs SQL text against the MySQL database named "POSMySQL" in the application configuration.
 * Callers get a connection from EstablishConnection, then pass it to List for queries or to
 * sqlExecute for statements.
 */
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        // The connection is handed back closed; each call below opens it and closes it again.
        public MySqlConnection EstablishConnection()
        {
            return new MySqlConnection(ConfigurationManager.ConnectionStrings["POSMySQL"].ConnectionString);
        }

        public DataTable List(string sql, MySqlConnection conn)
        {
            DataTable dt = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn))
            {
                // Fill opens a closed connection itself and closes it afterwards, so List needs no
                // Open call.
                adapter.Fill(dt);
            }
            return dt;
        }

        public void sqlExecute(string sql, MySqlConnection conn)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    // Closing in finally leaves the connection closed even when the statement
                    // throws.
                    conn.Close();
                }
            }
        }
    }
}
