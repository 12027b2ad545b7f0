/*
 * Saves receipt rows. TableBase reads a table's live column list. InsertRow_Biz builds a
 * parameterized INSERT from the DataRow's matching non-null columns, and for a sale it updates the
 * customer's receivable in the same transaction. Both use the connection of the DbMySql they are
 * given, which must already be open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace EvroRix
{
    public class TableBase
    {
        public enum BizMode
        {
            SALE
        }

        protected readonly DbMySql m_db;
        protected readonly string m_sTable;

        public TableBase(DbMySql _db, string _sTable)
        {
            m_db = _db;
            m_sTable = _sTable;
        }

        public DataRow GetNewRow(DataTable _dt)
        {
            return _dt.NewRow();
        }

        // the row's columns that the table itself has, without its key and the unset ones
        protected List<string> GetOwnColumns(DataRow _dr, string _sKey)
        {
            List<string> columns = new List<string>();
            // LIMIT 0 returns the column layout with no rows, so the names come in the table's own
            // order.
            using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM " + m_sTable + " LIMIT 0", m_db.Connection))
            using (MySqlDataReader rd = cmd.ExecuteReader())
            {
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string sName = rd.GetName(i);
                    // A column is skipped if it is the key, if the DataRow lacks it, or if its
                    // value is DBNull, leaving it to the database's default.
                    if (sName != _sKey && _dr.Table.Columns.Contains(sName) && _dr[sName] != DBNull.Value)
                    {
                        columns.Add(sName);
                    }
                }
            }
            return columns;
        }
    }

    // receipts (receive); a sale's receipt lowers the customer's receivable
    public class RecvPayTable : TableBase
    {
        public RecvPayTable(DbMySql _db) : base(_db, "receive")
        {
        }

        // saves the row, writes its new nidx into it and, with _bBalance on a SALE, sets the customer's
        // receivable to the row's cur_recvbl, in one transaction
        public bool InsertRow_Biz(DataRow _dr, bool _bBalance, BizMode _mode, bool _bShowError)
        {
            // The columns are read before BeginTransaction because MySqlConnector rejects a
            // command without its Transaction set while a transaction is active on the connection.
            List<string> columns = GetOwnColumns(_dr, "nidx");
            MySqlTransaction tr = m_db.Connection.BeginTransaction();
            try
            {
                // Example: columns ccode and amount give INSERT INTO receive (`ccode`, `amount`)
                // VALUES (@ccode, @amount), and each parameter takes the row's value.
                MySqlCommand cmd = new MySqlCommand("INSERT INTO " + m_sTable + " (`" + string.Join("`, `", columns)
                                                    + "`) VALUES (@" + string.Join(", @", columns) + ")", m_db.Connection, tr);
                foreach (string sName in columns)
                {
                    cmd.Parameters.AddWithValue("@" + sName, _dr[sName]);
                }
                cmd.ExecuteNonQuery();
                // LastInsertedId is the auto-increment id this INSERT produced; it is stored back
                // into the caller's row.
                _dr["nidx"] = cmd.LastInsertedId;

                if (_bBalance && _mode == BizMode.SALE)
                {
                    cmd = new MySqlCommand("UPDATE customers SET cur_recvbl = @bal WHERE code = @ccode", m_db.Connection, tr);
                    // The row must carry cur_recvbl and ccode. If either is missing, the indexer
                    // throws and the catch rolls back the insert as well.
                    cmd.Parameters.AddWithValue("@bal", _dr["cur_recvbl"]);
                    cmd.Parameters.AddWithValue("@ccode", _dr["ccode"]);
                    cmd.ExecuteNonQuery();
                }

                tr.Commit();
                return true;
            }
            catch (Exception err)
            {
                tr.Rollback();
                if (_bShowError)
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + err.Message);
                }
                return false;
            }
        }
    }
}
