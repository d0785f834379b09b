// Stand-in for Android.Database and Android.Database.Sqlite of Mono.Android, handing on to Microsoft.Data.Sqlite:
// database files under the app's data folder, PRAGMA user_version driving OnCreate/OnUpgrade as SQLiteOpenHelper does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Microsoft.Data.Sqlite;

namespace Android.Database
{
    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string message) : base(message) { }
    }

    public interface ICursor : IDisposable
    {
        int GetColumnIndex(string columnName);
        bool MoveToFirst();
        bool MoveToNext();
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        byte[] GetBlob(int columnIndex);
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteException : SQLException
    {
        public SQLiteException(string message) : base(message) { }
    }

    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly string _name;
        private readonly int _version;
        private SQLiteDatabase _db;

        protected SQLiteOpenHelper(Context context, string name, object factory, int version)
        {
            _context = context;
            _name = name;
            _version = version;
        }

        /// <summary>
        /// Gives the same connection as WritableDatabase, with no read-only fallback as Android
        /// tries when the database cannot be opened for writing.
        /// </summary>
        public SQLiteDatabase ReadableDatabase => WritableDatabase;

        public SQLiteDatabase WritableDatabase
        {
            get
            {
                lock (this)
                {
                    if (_db != null)
                        return _db;
                    var db = new SQLiteDatabase(_context.GetDatabasePath(_name).Path);
                    int old = Convert.ToInt32(db.Scalar("PRAGMA user_version"));
                    // Android wraps OnCreate or OnUpgrade and the version write in a transaction,
                    // and for a stored version above _version it calls onDowngrade, which throws
                    // by default. This stub does neither: a higher stored version is just
                    // overwritten with _version.
                    if (old == 0)
                        OnCreate(db);
                    else if (old < _version)
                        OnUpgrade(db, old, _version);
                    if (old != _version)
                        db.ExecSQL("PRAGMA user_version = " + _version);
                    return _db = db;
                }
            }
        }

        public abstract void OnCreate(SQLiteDatabase db);

        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        public virtual void Close()
        {
            lock (this)
            {
                _db?.Close();
                _db = null;
            }
        }
    }

    public class SQLiteDatabase : Java.Lang.Object
    {
        private readonly SqliteConnection _connection;

        internal SQLiteDatabase(string path)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            Path = path;
            _connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            _connection.Open();
        }

        public string Path { get; }

        public void ExecSQL(string sql) => ExecSQL(sql, null);

        public void ExecSQL(string sql, object[] bindArgs) => Run(sql, bindArgs, c => c.ExecuteNonQuery());

        public ICursor RawQuery(string sql, string[] selectionArgs) => Run(sql, selectionArgs, c =>
        {
            using (var reader = c.ExecuteReader())
            {
                var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (int i = 0; i < row.Length; i++)
                        row[i] = row[i] is DBNull ? null : row[i];
                    rows.Add(row);
                }
                return new Cursor(columns, rows);
            }
        });

        /// <summary>
        /// nullColumnHack is ignored; Android uses it to insert a row when values is empty.
        /// </summary>
        public long Insert(string table, string nullColumnHack, ContentValues values)
        {
            var keys = values.Values.Keys.ToList();
            var sql = $"INSERT INTO {table} ({string.Join(",", keys)}) VALUES ({string.Join(",", keys.Select(k => "?"))})";
            try
            {
                return Run(sql, keys.Select(k => values.Values[k]).ToArray(), c =>
                {
                    c.ExecuteNonQuery();
                    c.CommandText = "SELECT last_insert_rowid()";
                    c.Parameters.Clear();
                    return (long)c.ExecuteScalar();
                });
            }
            catch (SQLException)
            {
                return -1;
            }
        }

        public int Delete(string table, string whereClause, string[] whereArgs) =>
            Run("DELETE FROM " + table + (whereClause == null ? "" : " WHERE " + whereClause), whereArgs, c => c.ExecuteNonQuery());

        public void Close()
        {
            lock (this)
                _connection.Dispose();
        }

        internal object Scalar(string sql) => Run(sql, null, c => c.ExecuteScalar());

        private T Run<T>(string sql, object[] args, Func<SqliteCommand, T> action)
        {
            lock (this)
            {
                using (var command = _connection.CreateCommand())
                {
                    int n = 0;
                    command.CommandText = string.Concat(sql.Select(ch => ch == '?' ? "$p" + ++n : ch.ToString()));
                    for (int i = 0; i < n; i++)
                        command.Parameters.AddWithValue("$p" + (i + 1), args[i] ?? DBNull.Value);
                    try
                    {
                        return action(command);
                    }
                    catch (SqliteException e)
                    {
                        throw new SQLiteException(e.Message);
                    }
                }
            }
        }

        private class Cursor : ICursor
        {
            private readonly List<string> _columns;
            private readonly List<object[]> _rows;
            private int _position = -1;

            public Cursor(List<string> columns, List<object[]> rows)
            {
                _columns = columns;
                _rows = rows;
            }

            public int GetColumnIndex(string columnName) => _columns.IndexOf(columnName);
            public bool MoveToFirst() => (_position = 0) < _rows.Count;
            public bool MoveToNext() => ++_position < _rows.Count;
            public string GetString(int columnIndex) => _rows[_position][columnIndex] as string ?? _rows[_position][columnIndex]?.ToString();
            public int GetInt(int columnIndex) => Convert.ToInt32(_rows[_position][columnIndex]);
            public byte[] GetBlob(int columnIndex) => _rows[_position][columnIndex] as byte[];
            public void Dispose() { }
        }
    }
}
