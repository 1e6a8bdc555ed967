/*
 * EF Core extension methods. GetEntity finds a context property by entity type name, and the
 * create/close pairs wrap a unit of work in a transaction. Order of use: create a transaction,
 * change entities, then close it, which saves, commits and disposes it. On failure the close
 * methods roll back, log, and return false instead of throwing; the async pair works the same way.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObroLor.Core.DB
{
    public static class DBTransaction
    {
        public static IEnumerable<TEntity>? GetEntity<TEntity>(this DbContext dbContext) where TEntity : class
        {
            IEnumerable<TEntity>? rtn = null;
            var contextType = dbContext.GetType();
            try
            {
                // Matching is a case-insensitive substring test on the property type's full name,
                // which includes its generic arguments; for example, TEntity Order matches
                // DbSet<Order>. The first match ends the search, and a value that is not
                // IEnumerable<TEntity> gives null.
                foreach (var property in contextType.GetProperties())
                {
                    string name = property.PropertyType.FullName ?? "";
                    if (name.ToLower().Contains(typeof(TEntity).Name.ToLower()))
                    {
                        rtn = property.GetValue(dbContext) as IEnumerable<TEntity>;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A reflection error is logged and null is returned.
                LogXnet.WriteLine(ex);
            }
            return rtn;
        }

        /// <summary>
        /// Create Transaction
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns></returns>
        public static IDbContextTransaction CreateTransaction(this DbContext dbContext)
        {
            // Uses the provider's default isolation level.
            return dbContext.Database.BeginTransaction();
        }

        /// <summary>
        /// Close Transaction
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static bool CloseTransaction(this DbContext dbContext, IDbContextTransaction transaction)
        {
            bool rtn = false;
            try
            {
                
                // Saving inside the open transaction means the commit covers these rows; a save
                // error goes to the rollback below.
                dbContext.SaveChanges();

                transaction.Commit();
                // True only when both save and commit succeed.
                rtn = true;

                LogXnet.WriteLine($"Transaction Commit", LogXLabel.Debug);
            }
            catch (Exception ex)
            {
                // If Rollback itself throws, that exception escapes after the transaction is
                // disposed.
                transaction.Rollback();
                LogXnet.WriteLine("Transaction Rollback", LogXLabel.Exception);
                LogXnet.WriteLine(ex);
            }
            finally
            {
                // Runs on every path, so the caller must not use the transaction after this call.
                transaction.Dispose();
            }

            return rtn;
        }

        /// <summary>
        /// Create Async Transaction
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="isolationLevel">
        /// 	Unspecified = -1 
        ///     Chaos = 16
        ///     ReadUncommitted = 256
        ///     ReadCommitted = 4096
        ///     RepeatableRead = 65536 
        ///     Serializable = 1048576 
        ///     Snapshot = 16777216 
        /// </param>
        /// <returns></returns>
        public static async Task<IDbContextTransaction> CreateTransactionAsync(this DbContext dbContext, System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.ReadCommitted)
        {
            // Defaults to ReadCommitted unless a level is passed.
            return await dbContext.Database.BeginTransactionAsync(isolationLevel);
        }

        /// <summary>
        /// Close Async Transaction
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static async Task<bool> CloseTransactionAsync(this DbContext dbContext, IDbContextTransaction transaction)
        {
            bool result = false;
            try
            {
                // Same order as the sync version: save, then commit.
                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                result = true;
                LogXnet.WriteLine($"Transaction Commit", LogXLabel.Debug);
            }
            catch (Exception ex)
            {
                // If RollbackAsync throws, that exception escapes once DisposeAsync has run.
                await transaction.RollbackAsync();
                LogXnet.WriteLine("Transaction Rollback", LogXLabel.Exception);
                LogXnet.WriteLine(ex);
            }
            finally
            {
                await transaction.DisposeAsync();
            }

            // False means the changes were rolled back and logged.
            return result;
        }


    }
}
