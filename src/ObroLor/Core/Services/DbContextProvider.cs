/*
 * Stores database entries keyed by DBName and builds a new SQL Server DbContext for a named entry
 * on each call. The caller owns and disposes each returned context.
 */
using Microsoft.EntityFrameworkCore;
using ObroLor.Core.Config.Model;

namespace ObroLor.Core.Services
{

    public class DbContextProvider
    {
        #region Fields

        /// <summary>
        /// Keys are case-sensitive, and an entry without DBName is stored under the empty key.
        /// </summary>
        Dictionary<string, DataBase> DBDictionary = new Dictionary<string, DataBase>();

        #endregion

        #region Methods

        public void SetDBList(IList<DataBase> DBList)
        {
            // A null or empty list does nothing. Each call adds to the entries already held.
            if (DBList?.Count > 0)
            {
                foreach (var database in DBList)
                {
                    // For a duplicate name the first entry is kept and an Error is logged.
                    if (!DBDictionary.ContainsKey(database.DBName ?? ""))
                        DBDictionary.Add(database.DBName ?? "", database);
                    else
                        LogXnet.WriteLine("Exist key DB Dictionary " + database.DBName, LogXLabel.Error);
                }
            }
        }

        public TContext? GetDBContext<TContext>(string dbName) where TContext : DbContext
        {
            // An unknown name returns null.
            if (DBDictionary.TryGetValue(dbName, out var dbConfig))
            {
                var optionsBuilder = new DbContextOptionsBuilder<TContext>();
                optionsBuilder.UseSqlServer(dbConfig.ConvertToConnectionString());
                // TContext needs a public constructor that takes the options object; otherwise
                // Activator throws.
                return (TContext?)Activator.CreateInstance(typeof(TContext), optionsBuilder.Options);
            }
            else
                return null;
        }

        #endregion
    }
}
