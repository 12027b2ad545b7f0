/*
 * Wraps one MySqlConnection that Open creates and keeps, and runs each query text on it.
 * GetDataTable fills a DataTable, ExecuteScalar and GetMaxData return one value as text, and
 * ExecuteNonQuery or ExecuteNonQuerySilent return the number of affected rows. Open must succeed
 * before any query, because every command is built on Connection. A MySqlException becomes a
 * sentinel result (null, "" or -1) plus an optional timestamped console line from ShowError; other
 * exceptions pass to the caller.
 */
using System;
using System.Data;
using MySqlConnector;

namespace EvroRix
{
    // the main database: one connection to MariaDB, kept open while the program runs
    public class DbMySql
    {
        private readonly string m_sConnectionString;

        public MySqlConnection Connection { get; private set; }

        public DbMySql(string _sConnectionString)
        {
            m_sConnectionString = _sConnectionString;
        }

        public bool Open()
        {
            try
            {
                // Connection is assigned before Open runs, so after a failed Open it still holds
                // the unopened connection, and Close can be called on it.
                Connection = new MySqlConnection(m_sConnectionString);
                Connection.Open();
                return true;
            }
            catch (Exception err)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + err.Message);
                return false;
            }
        }

        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }

        // with _bCatchError, null on an error (written to the console when _bShowError is set); else the error is thrown
        public DataTable GetDataTable(string _sQry, bool _bShowError, bool _bCatchError)
        {
            try
            {
                DataTable dt = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(_sQry, Connection))
                {
                    da.Fill(dt);
                }
                return dt;
            }
            catch (MySqlException err) when (_bCatchError)
            {
                // This is reached only when _bCatchError is true. When it is false, the when
                // filter lets the MySqlException propagate to the caller.
                ShowError(err, _bShowError);
                return null;
            }
        }

        // the first value as text, "" when there is none or on an error
        public string ExecuteScalar(string _sQry, bool _bShowError)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(_sQry, Connection))
                {
                    // Convert.ToString turns both "no row" (null) and a SQL NULL (DBNull) into "",
                    // so callers cannot tell them apart from an empty text value.
                    return Convert.ToString(cmd.ExecuteScalar());
                }
            }
            catch (MySqlException err)
            {
                ShowError(err, _bShowError);
                return string.Empty;
            }
        }

        public int ExecuteNonQuery(string _sQry)
        {
            return Execute(_sQry, true);
        }

        public int ExecuteNonQuerySilent(string _sQry)
        {
            return Execute(_sQry, false);
        }

        public string GetMaxData(string _sTable, string _sColumn, string _sWhere, bool _bShowError)
        {
            // Example: ("bankbook", "nidx", "buse = 1", true) runs SELECT MAX(nidx) FROM bankbook
            // WHERE buse = 1. When no rows match, MAX is NULL, which comes back as "".
            return ExecuteScalar("SELECT MAX(" + _sColumn + ") FROM " + _sTable + " WHERE " + _sWhere, _bShowError);
        }

        // rows affected, -1 on an error
        private int Execute(string _sQry, bool _bShowError)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(_sQry, Connection))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (MySqlException err)
            {
                ShowError(err, _bShowError);
                // Callers such as the test Sql helper treat -1 as the error mark; 0 is a
                // successful statement that touched no rows.
                return -1;
            }
        }

        private static void ShowError(Exception _err, bool _bShowError)
        {
            if (_bShowError)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 쿼리오류 " + _err.Message);
            }
        }
    }
}
