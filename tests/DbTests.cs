/*
 * Checks that DbContextProvider builds SQL Server contexts by database name, and tests the
 * transaction helpers on DbContext against an in-memory SQLite database. TestDb has one Widget
 * table whose unique index on Name lets the second transaction fail on purpose.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ObroLor.Core.Config.Model;
using ObroLor.Core.DB;
using ObroLor.Core.Services;
using System.Data;
using Xunit;

namespace Backend.Tests
{
    public class Widget
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class TestDb : DbContext
    {
        public TestDb(DbContextOptions<TestDb> options) : base(options) { }

        public DbSet<Widget> Widgets => Set<Widget>();

        protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<Widget>().HasIndex(w => w.Name).IsUnique();
    }

    public class DbTests
    {
        [Fact]
        public void ProviderBuildsSqlServerContextsByName()
        {
            var main = new DataBase { IP = "127.0.0.1", Port = 1433, DBName = "Main", UserID = "sa", Password = "first" };
            var provider = new DbContextProvider();
            // Main appears twice; the assert below matches the first entry's connection string, so
            // the first entry with that name is used.
            provider.SetDBList(new List<DataBase> { main, new DataBase { DBName = "Other" }, new DataBase { DBName = "Main", Password = "second" } });

            using TestDb? context = provider.GetDBContext<TestDb>("Main");
            Assert.Equal("Microsoft.EntityFrameworkCore.SqlServer", context!.Database.ProviderName);
            // The builder puts the expected string in normalized form, and StartsWith allows keys
            // that come after it.
            Assert.StartsWith(new SqlConnectionStringBuilder(main.ConvertToConnectionString()).ConnectionString, context.Database.GetConnectionString());
            Assert.Null(provider.GetDBContext<TestDb>("Unknown"));
        }

        [Fact]
        public async Task TransactionsCommitAndRollBack()
        {
            using var connection = new SqliteConnection("DataSource=:memory:");
            // An in-memory SQLite database lives only while its connection is open, so the test
            // opens the connection itself and hands it to EF Core to keep the tables.
            connection.Open();
            using var db = new TestDb(new DbContextOptionsBuilder<TestDb>().UseSqlite(connection).Options);
            db.Database.EnsureCreated();
            Assert.IsAssignableFrom<DbSet<Widget>>(db.GetEntity<Widget>());

            var transaction = db.CreateTransaction();
            db.Widgets.Add(new Widget { Name = "a" });
            Assert.True(db.CloseTransaction(transaction));

            transaction = db.CreateTransaction();
            db.Widgets.Add(new Widget { Name = "b" });
            db.Widgets.Add(new Widget { Name = "a" });
            // The second "a" breaks the unique index, so CloseTransaction returns false, and "b"
            // is not kept either, as the query below shows.
            Assert.False(db.CloseTransaction(transaction));
            // Clears the entities that failed to save so they are not sent again with the next
            // transaction.
            db.ChangeTracker.Clear();
            Assert.Equal(new[] { "a" }, db.Widgets.Select(w => w.Name).ToArray());

            transaction = await db.CreateTransactionAsync(IsolationLevel.Serializable);
            db.Widgets.Add(new Widget { Name = "c" });
            Assert.True(await db.CloseTransactionAsync(transaction));
            Assert.Equal(2, db.Widgets.Count());
        }
    }
}
