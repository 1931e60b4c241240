using System;
using System.IO;
using log4net;
using RenlaDex.app;
using RenlaDex.common;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Starts the three SQLite databases afresh in the test output folder, where SqliteHelper keeps
    /// them. The catch blocks log through App.log, which App's field initializer sets; App (the WPF
    /// application) is never started, so no window opens.
    /// </summary>
    public class DbFixture
    {
        public static readonly string[] Files = { "NorlaNo.db", "ZalmevioGhb.db", "ZalmevioCommon.db" };

        public DbFixture()
        {
            if (App.log == null)
            {
                App.log = LogManager.GetLogger(typeof(DbFixture));
            }
            foreach (string file in Files)
            {
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            }
            SqliteHelper.Instance.Init();
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<DbFixture>
    {
    }
}
