// Stand-in for System.Data.OleDb, which Mono leaves unimplemented: only the members that
// TalraTix/Data/OleDb.cs calls, handing the work on to SQLite through Mono.Data.Sqlite.
// The connection string is SQLite's ("Data Source=versions.db"). SQL Server's sysobjects is a view
// of SQLite's table names, and the T-SQL-only parts of CREATE TABLE are mapped to SQLite's.
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString);
        }
        public ConnectionState State
        {
            get { return Inner.State; }
        }
        public void Open()
        {
            Inner.Open();
            // The real OleDbConnection.Open runs no SQL, but this one creates the view on every
            // open, because a temp view lasts only as long as its connection.
            using (SqliteCommand cmd = new SqliteCommand("CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT name FROM sqlite_master", Inner))
                cmd.ExecuteNonQuery();
        }
        public void Close()
        {
            Inner.Close();
        }
        public void Dispose()
        {
            Inner.Dispose();
        }
        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(this, Inner.BeginTransaction());
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction Inner;
        private OleDbConnection _connection;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }
        // Null once the transaction is committed or rolled back.
        public OleDbConnection Connection
        {
            get { return _connection; }
        }
        public void Commit()
        {
            Inner.Commit();
            _connection = null;
        }
        public void Rollback()
        {
            Inner.Rollback();
            _connection = null;
        }
    }

    public class OleDbCommand : IDisposable
    {
        internal SqliteCommand Inner;
        private OleDbConnection _connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
            : this(cmdText, connection, null)
        {
        }
        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
        {
            // The real OleDbCommand keeps its text as given, while this one rewrites it through
            // ToSqlite before SQLite sees it.
            Inner = new SqliteCommand(ToSqlite(cmdText));
            Connection = connection;
            if (transaction != null) Inner.Transaction = transaction.Inner;
        }
        public OleDbConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                Inner.Connection = value == null ? null : value.Inner;
            }
        }
        public int CommandTimeout
        {
            get { return Inner.CommandTimeout; }
            set { Inner.CommandTimeout = value; }
        }
        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }
        public void Dispose()
        {
            Inner.Dispose();
        }

        // CREATE TABLE as SQL Server takes it: no collations, no filegroup, and a table constraint
        // that may follow the last column without a comma.
        private static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\s+COLLATE\s+\w+", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\s+ON\s+\[PRIMARY\]", "", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"([^,\s])\s+CONSTRAINT\b", "$1, CONSTRAINT", RegexOptions.IgnoreCase);
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        internal SqliteDataAdapter Inner = new SqliteDataAdapter();
        private OleDbCommand _selectCommand;

        public OleDbCommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                _selectCommand = value;
                Inner.SelectCommand = value == null ? null : value.Inner;
            }
        }
        public int Fill(DataTable dataTable)
        {
            return Inner.Fill(dataTable);
        }
        public int Update(DataTable dataTable)
        {
            return Inner.Update(dataTable);
        }
        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class OleDbCommandBuilder : IDisposable
    {
        private SqliteCommandBuilder _inner;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            _inner = new SqliteCommandBuilder(adapter.Inner);
        }
        public void Dispose()
        {
            _inner.Dispose();
        }
    }
}
