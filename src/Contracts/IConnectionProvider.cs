/*
 * Exposes an SQLite async connection, the database and documents paths, and methods to initialize
 * and close it.
 */
using SQLite;

namespace SongTextBook.Contracts
{
    public interface IConnectionProvider
    {
        SQLiteAsyncConnection Connection { get; }

        string DbPath { get; }

        string DocumentsPath { get; }

        void CloseConnection();

        void InitConnection();
    }
}
