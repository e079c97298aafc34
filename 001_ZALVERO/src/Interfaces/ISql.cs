/*
 * Exposes synchronous and asynchronous SQLite connections, a copy operation that reports success
 * as a bool, and error text.
 */
using SQLite;
using Xamarin.Forms.Internals;

namespace ZALVERO.Interfaces
{
    [Preserve(AllMembers = true)]
    public interface ISql
    {
        SQLiteConnection GetConnection();
        SQLiteAsyncConnection GetConnectionAsync();
        bool CopySqliteToLacal();
        string GetError();
    }
}
