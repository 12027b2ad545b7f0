/*
 * Helpers shared by the tests. Reset opens GVar.Db with CmsAuto.exe's own connection string and
 * empties the tables and module files. Account and Ledger seed offices, accounts and ledger lines.
 * Call, Pass and Run execute the collector, either in-process through reflection or as a separate
 * Mono process, and capture its console output for assertions.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using EvroRix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvroRix.Tests
{
    // Runs the program against the database in its settings, which every test empties first.
    public static class Harness
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// This is the module's folder: tests write ledger.txt here and read Junmun.txt and
        /// result_back.txt back.
        /// </summary>
        public static readonly string Csa = Path.Combine(Dir, "CSA");

        public static void Reset()
        {
            string sExe = Path.Combine(Dir, "CmsAuto.exe");
            // The connection string comes from CmsAuto.exe.config, so tests hit the program's own
            // database. Each call puts a new DbMySql in GVar.Db.
            Assert.True(Program.OpenMainDb(ConfigurationManager.OpenExeConfiguration(sExe).ConnectionStrings.ConnectionStrings["MainDb"].ConnectionString));
            foreach (string sTable in new[] { "options", "offices", "bank", "bankbook", "bank_log", "customers", "receive" })
            {
                Sql("DELETE FROM " + sTable);
            }
            Sql("INSERT INTO bank VALUES ('003', '기업은행'), ('081', '하나은행')");
            Program.G_USERID = "user01";
            File.Delete(Path.Combine(Csa, "result_back.txt"));
            // An empty ledger lists no accounts, so a pass gets the module's -1200 answer until a
            // test calls Ledger.
            File.WriteAllText(Path.Combine(Csa, "ledger.txt"), "");
        }

        public static void Sql(string _sQry)
        {
            // A failed statement gives -1 and fails the test, while 0 affected rows passes.
            Assert.NotEqual(-1, GVar.Db.ExecuteNonQuery(_sQry));
        }

        public static string Scalar(string _sQry)
        {
            return GVar.Db.ExecuteScalar(_sQry, true);
        }

        // an office, and in it an account whose password is stored encrypted ("1234")
        public static void Account(string _sBank, string _sNumber)
        {
            Sql("INSERT INTO offices (code, comp_name) VALUES (1, '본사')");
            Sql("INSERT INTO bankbook (nidx, ocode, name, bankcode, acntnumber, accountholder, pwd, buse)"
                + " VALUES (1, 1, '운영계좌', '" + _sBank + "', '" + _sNumber + "', '홍길동', 'cdPFImcoF5dQ8qFMXbWUaQ==', 1)");
        }

        public static void Ledger(params string[] _lines)
        {
            File.WriteAllLines(Path.Combine(Csa, "ledger.txt"), _lines);
        }

        public static string Day(int _iDays)
        {
            // The yyyyMMdd format matches the ledger's date field and the request's sStartDate;
            // Day(-1) is yesterday.
            return DateTime.Today.AddDays(_iDays).ToString("yyyyMMdd");
        }

        // calls a private step of the collector and returns what it printed
        public static string Call(string _sMethod)
        {
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                // An unknown method name makes GetMethod return null and Invoke throw. Exceptions
                // thrown inside the step arrive wrapped in TargetInvocationException.
                typeof(CmsAutoMain).GetMethod(_sMethod, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                // Restoring Console.Out in finally keeps later output out of this writer after a
                // failure.
                Console.SetOut(old);
            }
            return sw.ToString();
        }

        // one pass of the loop: the look-back days, then the collection
        public static string Pass()
        {
            return Call("SetBfDayNum") + Call("AutoCmsStart_New");
        }

        // starts the built program as a user does and returns its output once it printed _sUntil
        public static string Run(string _sUntil, string _sFakeTime = null)
        {
            // With _sFakeTime the command becomes faketime -f "<time>" mono CmsAuto.exe, so the
            // program sees the faked clock.
            ProcessStartInfo info = new ProcessStartInfo(_sFakeTime == null ? "mono" : "faketime",
                (_sFakeTime == null ? "" : "-f \"" + _sFakeTime + "\" mono ") + "CmsAuto.exe");
            info.WorkingDirectory = Dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            // MONO_IOMAP=all lets Mono resolve paths case-insensitively and with backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            StringBuilder sb = new StringBuilder();
            using (Process p = Process.Start(info))
            {
                Stopwatch sw = Stopwatch.StartNew();
                char[] buf = new char[256];
                // Reading stops when the expected text appears, the stream ends or 60 seconds
                // pass. A single read can also wait 60 seconds, so a silent program can hold the
                // test for about two minutes.
                while (sw.Elapsed.TotalSeconds < 60 && !sb.ToString().Contains(_sUntil))
                {
                    var t = p.StandardOutput.ReadAsync(buf, 0, buf.Length);
                    if (!t.Wait(TimeSpan.FromSeconds(60)) || t.Result == 0)
                    {
                        break;
                    }
                    sb.Append(buf, 0, t.Result);
                }
                if (!p.HasExited)
                {
                    // pkill -P first ends the child processes, such as mono under faketime or the
                    // module. The parent then gets two seconds before Kill.
                    Process.Start("pkill", "-P " + p.Id).WaitForExit();
                    if (!p.WaitForExit(2000))
                    {
                        p.Kill();
                    }
                }
            }
            return sb.ToString();
        }
    }
}
