/*
 * Drives the program end to end and checks the SQLite export file base.sqlite that it leaves in
 * the working directory. Each test gets an empty temporary working directory, builds the store
 * file there from the STORE_DB.sql script, and runs the program's Main with the argument "run" on
 * its own STA thread. Timers on that thread click the named buttons and close every message box.
 * The test then queries the export's rows and indexes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace ServSklad.Tests
{
    public class MainFrameTests
    {
        private static readonly string Script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "STORE_DB.sql");

        public MainFrameTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own empty
            // directory. The stub resolves Data Source against the working directory, so store and
            // export files never meet across tests.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
        }

        private static void MakeStore()
        {
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=STORE_DB.sqlite"))
            {
                cnn.Open();
                // The whole script goes in as one command text; SQLite runs its statements in
                // turn.
                new SQLiteCommand(File.ReadAllText(Script), cnn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Starts the program with an argument, as its command line does, clicks the named buttons in turn and
        /// closes every message box; returns how many windows were shown, the main one included.
        /// </summary>
        private static int Run(params string[] buttons)
        {
            int windows = 0;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    Timer closer = new Timer { Interval = 100 };
                    closer.Tick += (s, e) =>
                    {
                        // Every visible form other than MainFrame counts as one window and is
                        // closed on the tick that finds it.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is MainFrame) && f.Visible).ToList())
                        {
                            windows++;
                            box.Close();
                        }
                    };
                    Timer clicker = new Timer { Interval = 100 };
                    clicker.Tick += (s, e) =>
                    {
                        // Stopping first makes this tick run once. The closer starts before the
                        // clicks because a click that shows a modal box blocks PerformClick; the
                        // closer's ticks still fire inside that box's loop and close it.
                        clicker.Stop();
                        windows++;
                        closer.Start();
                        // Single also checks that only the main window is open at this moment.
                        Form main = Application.OpenForms.Cast<Form>().Single();
                        foreach (string button in buttons)
                        {
                            ((Button)main.Controls[button]).PerformClick();
                        }
                        main.Close();
                    };
                    clicker.Start();
                    // Main is non-public, so it is found by reflection; Invoke returns only when
                    // Main does, after main.Close.
                    typeof(MainFrame).Assembly.GetType("ServSklad.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "run" } });
                }
                catch (Exception ex)
                {
                    // Reflection wraps Main's exceptions in TargetInvocationException; the error
                    // is kept so it can be asserted on the test thread.
                    error = ex;
                }
            });
            // A background thread cannot keep the test process alive if the program hangs past the
            // timeout.
            ui.IsBackground = true;
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromMinutes(2)), "the program did not close");
            Assert.Null(error);
            return windows;
        }

        private static List<string> Query(string sql)
        {
            List<string> rows = new List<string>();
            // FailIfMissing makes a missing export an error instead of a new empty file.
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=base.sqlite;FailIfMissing=True"))
            {
                cnn.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(sql, cnn).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are joined by "|" and DBNull prints as empty, so a row of one
                        // value and five nulls reads "00000|||||".
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                    }
                }
            }
            return rows;
        }

        private const string Indexes = "select name from sqlite_master where type = 'index' order by name";

        private const string Stock = "select article, name, quantity, storeloc, salerate, price from mytab order by _id";

        [Fact]
        public void FirstButtonExportsInStockItemsAndMarkerRow()
        {
            MakeStore();

            Assert.Equal(2, Run("button1"));

            List<string> rows = Query(Stock);
            // The marker row has the highest _id.
            Assert.Equal("00000|||||", rows.Last());
            // Export order is not checked. Only articles with quantity above zero are expected
            // here, while barcodes still include 1002.
            Assert.Equal(new[] { "1001|Молоко|10|2|6|55.5", "1006|Кофе|3|10|18.51|250" }, rows.Take(rows.Count - 1).OrderBy(r => r));
            Assert.Equal(new[] { "1001|4600000000011", "1001|4600000000028", "1002|4600000000035", "1006|4600000000042" }, Query("select article, barcode from barcodes order by barcode"));
            Assert.Equal(new[] { "0" }, Query("select count(*) from wigruz"));
            Assert.Equal(new[] { "_barcode", "_mytab", "_wigruz" }, Query(Indexes));
        }

        [Fact]
        public void SecondButtonExportsEveryStockRowWithoutMarker()
        {
            MakeStore();

            Assert.Equal(2, Run("button2"));

            Assert.Equal(new[] { "1001|Молоко|10|2|6|55.5", "1002|Хлеб|0|8|15|30", "1003|Сахар|-2|19|3|80", "1006|Кофе|3|10|18.51|250" }, Query(Stock).OrderBy(r => r));
            Assert.Equal(new[] { "_barcode", "_mytab", "_wigruz" }, Query(Indexes));
        }

        [Fact]
        public void ExportReadsTheStoreThatTheSettingsName()
        {
            ConnectionStringSettings store = ConfigurationManager.ConnectionStrings["STORE_DB"];
            string setting = store.ConnectionString;
            MakeStore();
            File.Move("STORE_DB.sqlite", "SHOP.sqlite");
            try
            {
                // The store exists only as SHOP.sqlite, so the export succeeds only if the program
                // reads the Data Source from this setting.
                store.ConnectionString = setting.Replace("Data Source=STORE_DB;", "Data Source=SHOP;");

                Assert.Equal(2, Run("button2"));
            }
            finally
            {
                // The settings object is shared by every test in the process.
                store.ConnectionString = setting;
            }

            Assert.Equal(4, Query(Stock).Count);
        }

        [Fact]
        public void UnreachableStoreLeavesPreviousExport()
        {
            // No store file exists, so opening the connection fails for each button.
            byte[] previous = { 1, 2, 3, 4 };
            File.WriteAllBytes("base.sqlite", previous);

            // More than three windows means the main one plus a message box from each failed
            // export.
            Assert.True(Run("button1", "button2") > 3);

            Assert.Equal(previous, File.ReadAllBytes("base.sqlite"));
        }

        [Fact]
        public void StartWithoutArgumentOpensNoWindow()
        {
            // Its own process, as a user starts it: Application.Exit would end the message loops
            // of the other tests in this one.
            string exe = typeof(MainFrame).Assembly.Location;
            // Under Mono the assembly is started through the mono runtime.
            bool mono = Type.GetType("Mono.Runtime") != null;
            using (Process program = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "") { UseShellExecute = false }))
            {
                Assert.True(program.WaitForExit(60000), "the program waits in a window");
            }
        }
    }
}
