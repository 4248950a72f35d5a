/*
 * Exports data from an Oracle database, reached through the STORE_DB connection string, into a
 * newly built SQLite file named base.sqlite in the current directory. Each button runs one export
 * on the UI thread. The first keeps only goods with quantity above zero and appends a placeholder
 * row, and the second copies goods of any quantity. Both run the same three stages in order:
 * recreate the file and copy article/barcode pairs into barcodes, create mytab and wigruz and fill
 * mytab from a stock-and-price query, then build indexes. Each stage has its own try block, so a
 * failure is reported in a message box and the next stage still runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Data.OracleClient;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Configuration;

namespace ServSklad
{
    public partial class MainFrame : Form
    {
        /// <summary>
        /// Builds the two buttons and attaches their Click handlers, which start the two export
        /// methods.
        /// </summary>
        public MainFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the positive-stock export and returns true in every case. Errors only appear as
        /// message boxes, so the return value does not show whether any stage failed.
        /// </summary>
        private bool DBAssign()
        {
            // Stage one has to run first, because it deletes and recreates base.sqlite and the
            // later stages add their tables to that file.
            try
            {
                //Ora
                using (OracleConnection con = new OracleConnection(ConfigurationManager.ConnectionStrings["STORE_DB"].ConnectionString))
                {
                    // The connection is opened before the old file is deleted. If Oracle cannot be
                    // reached, or STORE_DB is missing so that its ConnectionString cannot be read,
                    // the existing base.sqlite is left as it is.
                    con.Open();
                    OracleDataAdapter dad = new OracleDataAdapter();
                    dad.SelectCommand = new OracleCommand();
                    dad.SelectCommand.Connection = con;
                    dad.SelectCommand.CommandText = "select sb.article, sb.barcode from smstoreunits sb";
                    // The reader stays open and streams rows while the SQLite file is built, so
                    // the Oracle connection is held for the whole barcode copy.
                    OracleDataReader d = dad.SelectCommand.ExecuteReader();

                    //SQLite (СОЗДАНИЕ)
                    if (File.Exists("base.sqlite"))
                    {
                        // Removing the file first means the new database starts without tables
                        // from an earlier run, so the CREATE TABLE below finds no barcodes table
                        // already there.
                        File.Delete("base.sqlite");
                    }

                    string dbFileName = "base.sqlite";
                    // Creates an empty file, which the connection below opens as a new database.
                    SQLiteConnection.CreateFile(dbFileName);

                    // The provider is looked up by its invariant name, so System.Data.SQLite must
                    // be registered in the application or machine configuration. If it is not,
                    // GetFactory throws and this stage's catch reports the error.
                    SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                    using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                    {
                        // The path is relative, so the file is written to the process's current
                        // directory, which can differ from the executable's folder.
                        cnn.ConnectionString = "Data Source = " + dbFileName;
                        cnn.Open();

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            // SQLite does not enforce char(n) lengths. These columns get text
                            // affinity, so article or barcode values longer than the declared size
                            // are stored in full.
                            cmd.CommandText = @"CREATE TABLE [barcodes] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [barcode] char(14)
                            );";
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        // All barcode inserts share one transaction, so SQLite writes them in a
                        // single commit instead of one commit per row.
                        using (SQLiteTransaction transaction = cnn.BeginTransaction())
                        {
                            using (SQLiteCommand command = cnn.CreateCommand())
                            {
                                command.Transaction = transaction;

                                while (d.Read())
                                {
                                    // A failing row shows a message box that blocks until it is
                                    // dismissed, and then the loop moves on to the next row. Rows
                                    // that were inserted successfully are still committed.
                                    try
                                    {
                                        // One command object is reused for every row. Clear
                                        // removes the previous row's parameters, so @article and
                                        // @barcode are not added a second time.
                                        command.CommandText = "INSERT INTO barcodes(article, barcode) VALUES (@article, @barcode)";
                                        command.Parameters.Clear();
                                        // ToString turns DBNull into an empty string, so a null
                                        // article or barcode is stored as '' instead of NULL.
                                        command.Parameters.Add(new SQLiteParameter("@article") { Value = d["article"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@barcode") { Value = d["barcode"].ToString() });
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception sql_ex) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex.Message.ToString()); }
                                }
                            }
                            // Commit runs only after the reader is exhausted. If Read throws,
                            // control leaves the using blocks, the uncommitted transaction is
                            // disposed, and no barcodes are kept.
                            transaction.Commit();
                        }

                        cnn.Close();
                        cnn.Dispose();
                    }

                    d.Close();
                    dad.SelectCommand.Dispose();
                    dad.Dispose();
                    con.Close();
                    con.Dispose();
                }
            }
            catch (Exception ora_ex) { MessageBox.Show("Ошибка: " + ora_ex.Message.ToString()); }

            // Stage two opens a new Oracle connection and writes to the same file name. If stage
            // one failed before the file was recreated, this stage works on whatever base.sqlite
            // is present at that point.
            try
            {
                //Ora (Чтение таблиц)
                using (OracleConnection con = new OracleConnection(ConfigurationManager.ConnectionStrings["STORE_DB"].ConnectionString))
                {
                    con.Open();
                    OracleDataAdapter dad = new OracleDataAdapter();
                    dad.SelectCommand = new OracleCommand();
                    dad.SelectCommand.Connection = con;
                    
                    // Joins item cards, goods and stock levels on article and store location, and
                    // takes a price from a filtered price list matched on the same pair. Locations
                    // '16' and '20' are excluded, and only rows with quantity above zero pass.
                    // Location '19' accepts any price type, so several price rows there produce
                    // several output rows for one article. salerate is multiplied by 15 and
                    // rounded to two places, so 0.1234 becomes 1.851 and is stored as 1.85.
                    dad.SelectCommand.CommandText = "select c.article, c.name, c.mesabbrev, g.quantity, g.storeloc, round((s.salerate*15),2) as salerate, pl.price from smcard c, smgoods g, supermag.smstocklevels s, (select p.article, p.storeloc, p.pricetype, p.price from smprices p where ((p.pricetype = '0' and p.storeloc = '2') or (p.pricetype = '3' and (p.storeloc = '8' or p.storeloc = '10')) or (p.pricetype = '4' and p.storeloc = '11') or (p.pricetype = '6' and p.storeloc = '18') or (p.pricetype = '7' and p.storeloc = '21') or p.storeloc = '19'))  pl where g.article = c.article and g.quantity > 0 and s.article = c.article and s.storeloc = g.storeloc and s.storeloc not in ('16','20') and s.storeloc = pl.storeloc and s.article = pl.article";
                    OracleDataReader d2 = dad.SelectCommand.ExecuteReader();

                    //SQLite (Создание и заполнение таблиц в sqlite)
                    string dbFileName = "base.sqlite";
                    
                    SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                    using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                    {
                        cnn.ConnectionString = "Data Source = " + dbFileName;
                        cnn.Open();

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            // mytab gets one row per query row. The insert below never writes img,
                            // so that column stays NULL.
                            cmd.CommandText = @"CREATE TABLE [mytab] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [name] char(255),
                            [mesabbrev] char(10),
                            [quantity] char(20),
                            [storeloc] char(20),
                            [salerate] char(5),
                            [price] char(5),
                            [img] char
                            );";

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            // Nothing in this class inserts into wigruz, so the table is created
                            // empty.
                            cmd.CommandText = @"CREATE TABLE [wigruz] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [img] char(20000000),
                            [primich] char(1000)
                            );";

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        // As with barcodes, all mytab inserts go into one transaction that is
                        // committed after the last row.
                        using (SQLiteTransaction transaction = cnn.BeginTransaction())
                        {
                            using (SQLiteCommand command = cnn.CreateCommand())
                            {
                                command.Transaction = transaction;

                                while (d2.Read())
                                {
                                    try
                                    {
                                        // Every value, including the numeric quantity, salerate
                                        // and price, is written as text from ToString under the
                                        // current culture, so a decimal separator may be a comma.
                                        // Null columns become empty strings.
                                        command.CommandText = "INSERT INTO mytab(article, name, mesabbrev, quantity, storeloc, salerate, price) VALUES(@article, @name, @mesabbrev, @quantity, @storeloc, @salerate, @price)";
                                        command.Parameters.Clear();
                                        command.Parameters.Add(new SQLiteParameter("@article") { Value = d2["article"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@name") { Value = d2["name"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@mesabbrev") { Value = d2["mesabbrev"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@quantity") { Value = d2["quantity"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@storeloc") { Value = d2["storeloc"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@salerate") { Value = d2["salerate"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@price") { Value = d2["price"].ToString() });
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception sql_ex2) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex2.Message.ToString()); }
                                }
                            }
                            transaction.Commit();
                        }

                        cnn.Close();
                        cnn.Dispose();

                    }

                    d2.Close();
                    dad.SelectCommand.Dispose();
                    dad.Dispose();
                    con.Close();
                    con.Dispose();
                }
            }
            catch (Exception ora_ex2) { MessageBox.Show("Ошибка [oracle or _prog]: " + ora_ex2.Message.ToString()); }

            // Stage three runs after both tables are filled, so each index is built once over the
            // loaded data instead of being updated on every insert. If any CREATE INDEX fails, for
            // example because stage two failed and mytab is missing, the rest of this stage is
            // skipped, including the placeholder row.
            try
            {
                //Индексы
                string dbFileName = "base.sqlite";

                SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                {
                    cnn.ConnectionString = "Data Source = " + dbFileName;
                    cnn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        // Index names are fixed, so running this stage a second time on the same
                        // file fails because the index already exists.
                        cmd.CommandText = @"CREATE INDEX _mytab ON mytab(
                                            _id,
                                            article,
                                            name,
                                            mesabbrev,
                                            quantity,
                                            storeloc,
                                            salerate,
                                            price, 
                                            img
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = @"CREATE INDEX _barcode ON barcodes (
                                            _id,
                                            article,
                                            barcode
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = @"CREATE INDEX _wigruz ON wigruz (
                                            _id,
                                            article,
                                            img,
                                            primich
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        // Appends one row with article '00000' and all other columns NULL. It runs
                        // after the indexes are built and outside any explicit transaction, and
                        // AUTOINCREMENT gives it an _id above every copied row.
                        cmd.CommandText = @"INSERT INTO mytab (article) values ('00000');";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    cnn.Close();
                    cnn.Dispose();

                }

            }
            catch (Exception sql_ex2) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex2.Message.ToString()); }

            // Shown after all three stages, even if some of them reported errors.
            MessageBox.Show("Завершено!");

            return true;
        }

        /// <summary>
        /// Runs the same three stages as DBAssign, with two differences: the stock query has no
        /// quantity &gt; 0 filter, so goods with zero or negative quantity are copied, and no
        /// '00000' row is appended. It returns true in every case.
        /// </summary>
        private bool DBAssign2()
        {
            try
            {
                //Ora
                using (OracleConnection con = new OracleConnection(ConfigurationManager.ConnectionStrings["STORE_DB"].ConnectionString))
                {
                    con.Open();
                    OracleDataAdapter dad = new OracleDataAdapter();
                    dad.SelectCommand = new OracleCommand();
                    dad.SelectCommand.Connection = con;
                    dad.SelectCommand.CommandText = "select sb.article, sb.barcode from smstoreunits sb";
                    OracleDataReader d = dad.SelectCommand.ExecuteReader();

                    //SQLite (СОЗДАНИЕ)
                    if (File.Exists("base.sqlite"))
                    {
                        // As in DBAssign, the old file is removed only after the Oracle reader has
                        // opened, so a failed Oracle connection leaves the previous base.sqlite in
                        // place.
                        File.Delete("base.sqlite");
                    }

                    string dbFileName = "base.sqlite";
                    SQLiteConnection.CreateFile(dbFileName);

                    SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                    using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                    {
                        cnn.ConnectionString = "Data Source = " + dbFileName;
                        cnn.Open();

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            cmd.CommandText = @"CREATE TABLE [barcodes] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [barcode] char(14)
                            );";
                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        using (SQLiteTransaction transaction = cnn.BeginTransaction())
                        {
                            using (SQLiteCommand command = cnn.CreateCommand())
                            {
                                command.Transaction = transaction;

                                // Each barcode row is inserted under the shared transaction. A
                                // failed row is reported and skipped, and the loop continues.
                                while (d.Read())
                                {
                                    try
                                    {
                                        command.CommandText = "INSERT INTO barcodes(article, barcode) VALUES (@article, @barcode)";
                                        command.Parameters.Clear();
                                        command.Parameters.Add(new SQLiteParameter("@article") { Value = d["article"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@barcode") { Value = d["barcode"].ToString() });
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception sql_ex) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex.Message.ToString()); }
                                }
                            }
                            transaction.Commit();
                        }

                        cnn.Close();
                        cnn.Dispose();
                    }

                    d.Close();
                    dad.SelectCommand.Dispose();
                    dad.Dispose();
                    con.Close();
                    con.Dispose();
                }
            }
            catch (Exception ora_ex) { MessageBox.Show("Ошибка: " + ora_ex.Message.ToString()); }

            try
            {
                //Ora (Чтение таблиц)
                using (OracleConnection con = new OracleConnection(ConfigurationManager.ConnectionStrings["STORE_DB"].ConnectionString))
                {
                    con.Open();
                    OracleDataAdapter dad = new OracleDataAdapter();
                    dad.SelectCommand = new OracleCommand();
                    dad.SelectCommand.Connection = con;

                    // Same query as in DBAssign except that the g.quantity > 0 condition is
                    // absent, so rows of any quantity are returned.
                    dad.SelectCommand.CommandText = "select c.article, c.name, c.mesabbrev, g.quantity, g.storeloc, round((s.salerate*15),2) as salerate, pl.price from smcard c, smgoods g, supermag.smstocklevels s, (select p.article, p.storeloc, p.pricetype, p.price from smprices p where ((p.pricetype = '0' and p.storeloc = '2') or (p.pricetype = '3' and (p.storeloc = '8' or p.storeloc = '10')) or (p.pricetype = '4' and p.storeloc = '11') or (p.pricetype = '6' and p.storeloc = '18') or (p.pricetype = '7' and p.storeloc = '21') or p.storeloc = '19'))  pl where g.article = c.article and s.article = c.article and s.storeloc = g.storeloc and s.storeloc not in ('16','20') and s.storeloc = pl.storeloc and s.article = pl.article";
                    OracleDataReader d2 = dad.SelectCommand.ExecuteReader();

                    //SQLite (Создание и заполнение таблиц в sqlite)
                    string dbFileName = "base.sqlite";

                    SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                    using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                    {
                        cnn.ConnectionString = "Data Source = " + dbFileName;
                        cnn.Open();

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            cmd.CommandText = @"CREATE TABLE [mytab] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [name] char(255),
                            [mesabbrev] char(10),
                            [quantity] char(20),
                            [storeloc] char(20),
                            [salerate] char(5),
                            [price] char(5),
                            [img] char
                            );";

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                        {
                            cmd.CommandText = @"CREATE TABLE [wigruz] (
                            [_id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            [article] char(8),
                            [img] char(20000000),
                            [primich] char(1000)
                            );";

                            cmd.CommandType = CommandType.Text;
                            cmd.ExecuteNonQuery();
                        }

                        using (SQLiteTransaction transaction = cnn.BeginTransaction())
                        {
                            using (SQLiteCommand command = cnn.CreateCommand())
                            {
                                command.Transaction = transaction;

                                while (d2.Read())
                                {
                                    try
                                    {
                                        // Values come from ToString as in DBAssign, so nulls
                                        // become empty strings and numbers become
                                        // culture-formatted text.
                                        command.CommandText = "INSERT INTO mytab(article, name, mesabbrev, quantity, storeloc, salerate, price) VALUES(@article, @name, @mesabbrev, @quantity, @storeloc, @salerate, @price)";
                                        command.Parameters.Clear();
                                        command.Parameters.Add(new SQLiteParameter("@article") { Value = d2["article"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@name") { Value = d2["name"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@mesabbrev") { Value = d2["mesabbrev"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@quantity") { Value = d2["quantity"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@storeloc") { Value = d2["storeloc"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@salerate") { Value = d2["salerate"].ToString() });
                                        command.Parameters.Add(new SQLiteParameter("@price") { Value = d2["price"].ToString() });
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception sql_ex2) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex2.Message.ToString()); }
                                }
                            }
                            // Commits every mytab row that was inserted without error.
                            transaction.Commit();
                        }

                        cnn.Close();
                        cnn.Dispose();

                    }

                    d2.Close();
                    dad.SelectCommand.Dispose();
                    dad.Dispose();
                    con.Close();
                    con.Dispose();
                }
            }
            catch (Exception ora_ex2) { MessageBox.Show("Ошибка [oracle or _prog]: " + ora_ex2.Message.ToString()); }

            // Index stage. If mytab or barcodes is missing because an earlier stage failed, the
            // first failing CREATE INDEX stops this stage.
            try
            {
                //Индексы
                string dbFileName = "base.sqlite";

                SQLiteFactory DBFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
                using (SQLiteConnection cnn = (SQLiteConnection)DBFactory.CreateConnection())
                {
                    cnn.ConnectionString = "Data Source = " + dbFileName;
                    cnn.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = @"CREATE INDEX _mytab ON mytab(
                                            _id,
                                            article,
                                            name,
                                            mesabbrev,
                                            quantity,
                                            storeloc,
                                            salerate,
                                            price, 
                                            img
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = @"CREATE INDEX _barcode ON barcodes (
                                            _id,
                                            article,
                                            barcode
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(cnn))
                    {
                        cmd.CommandText = @"CREATE INDEX _wigruz ON wigruz (
                                            _id,
                                            article,
                                            img,
                                            primich
                                        );";

                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }

                    cnn.Close();
                    cnn.Dispose();

                }

            }
            catch (Exception sql_ex2) { MessageBox.Show("Ошибка [sqlite]: " + sql_ex2.Message.ToString()); }

            // Shown whether or not any stage reported an error.
            MessageBox.Show("Завершено!");

            return true;
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the window does not respond until the export and
        /// all of its message boxes have finished.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DBAssign();
        }

        /// <summary>
        /// Starts the full export, which has no quantity filter. The returned value is discarded.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            DBAssign2();
        }
    }
}
