/*
 * Opens the app's SQLite database lazily and hands out one shared async connection. The first read
 * of Connection opens the file and creates the tables. CloseConnection drops the connection, so
 * the next read opens it again.
 */
using System;
using System.IO;
using SongTextBook.Contracts;
using SongTextBook.Model;
using SQLite;

namespace SongTextBook.Services.Data
{
    /// <summary>
    /// The SQLite database in the app's personal folder. The connection opens on first use.
    /// </summary>
    public class ConnectionProvider : IConnectionProvider
    {
        private SQLiteAsyncConnection _connection;

        public SQLiteAsyncConnection Connection
        {
            get
            {
                // Lazy open; the first caller blocks while the tables are created.
                if (_connection == null)
                    InitConnection();
                return _connection;
            }
        }

        public string DocumentsPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

        public string DbPath => Path.Combine(DocumentsPath, "SongTextBook" + FileExtensions.DbExtension);

        public void InitConnection()
        {
            var connection = new SQLiteAsyncConnection(DbPath);
            // Blocks until the tables for all four entity types exist. The connection is stored
            // only afterwards, so no reader ever gets it before its tables are ready.
            connection.CreateTablesAsync<Song, Book, SongsSet, UserSettings>().Wait();
            _connection = connection;
        }

        public void CloseConnection()
        {
            // Waits for the close, then clears the field so the next Connection read reopens the
            // database.
            _connection?.CloseAsync().Wait();
            _connection = null;
        }
    }
}
