// Stand-in for the store's Oracle server and its client (System.Data.OracleClient), which can't
// be had here. It holds only the members that MainFrame calls and hands the real work to SQLite:
// the connection string's Data Source names the file "<Data Source>.sqlite" in the working
// directory, and that file is attached again under the User ID, as Oracle names a user's schema.
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : IDisposable
    {
        private readonly string dataSource;
        private readonly string userId;

        internal SQLiteConnection Connection { get; private set; }

        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            dataSource = builder["Data Source"] + ".sqlite";
            userId = (string)builder["User ID"];
        }

        /// <summary>
        /// A missing database file stands for a server that can't be reached; the password is
        /// not checked.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(dataSource))
            {
                throw new InvalidOperationException("Нет связи с базой данных " + dataSource);
            }

            Connection = new SQLiteConnection("Data Source=" + dataSource);
            Connection.Open();
            using (SQLiteCommand cmd = new SQLiteCommand("ATTACH DATABASE @file AS @schema", Connection))
            {
                cmd.Parameters.AddWithValue("@file", dataSource);
                cmd.Parameters.AddWithValue("@schema", userId);
                cmd.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        public OracleConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OracleDataReader ExecuteReader()
        {
            SQLiteCommand cmd = new SQLiteCommand(CommandText, Connection.Connection);
            return new OracleDataReader(cmd.ExecuteReader());
        }

        public void Dispose()
        {
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleCommand SelectCommand { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class OracleDataReader
    {
        private readonly SQLiteDataReader reader;

        internal OracleDataReader(SQLiteDataReader reader)
        {
            this.reader = reader;
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
