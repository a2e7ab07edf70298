// Stand-in for System.Data.OleDb (Windows only) and the Oracle ERP behind it: each command is
// handed on to the SQLite file named by the connection string's Data Source, through SQLitePCLRaw.
using System.Collections.Generic;
using System.Data.Common;
using SQLitePCL;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        string dataSource;
        internal sqlite3 db;

        public OleDbConnection(string connectionString)
        {
            dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public void Open()
        {
            Batteries_V2.Init();
            if (raw.sqlite3_open_v2(dataSource, out db, raw.SQLITE_OPEN_READWRITE, null) != raw.SQLITE_OK)
                throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
        }

        public void Dispose()
        {
            db?.Dispose();
        }
    }

    public class OleDbParameterCollection : List<object>
    {
        // OLE DB binds "?" by position, so the name is not kept.
        public void AddWithValue(string name, object value)
        {
            Add(value);
        }
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            sqlite3 db = Connection.db;
            int rc = raw.sqlite3_prepare_v2(db, CommandText, out sqlite3_stmt stmt);
            using (stmt)
            {
                for (int i = 0; rc == raw.SQLITE_OK && i < Parameters.Count; i++)
                    rc = raw.sqlite3_bind_text(stmt, i + 1, Parameters[i] is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss") : Parameters[i].ToString());
                if (rc != raw.SQLITE_OK || raw.sqlite3_step(stmt) != raw.SQLITE_DONE)
                    throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
            }
            return raw.sqlite3_changes(db);
        }

        public void Dispose() { }
    }
}
