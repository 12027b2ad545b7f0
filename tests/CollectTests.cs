/*
 * Runs collection passes against the CSA module's ledger file and checks what reaches bank_log and
 * bankbook. It covers new transactions being stored once, with repeat passes adding nothing. It
 * also checks that a password error stops one account, that a missing or malformed module stops
 * the pass, and how depositor text with <, > and & is stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static EvroRix.Tests.Harness;

namespace EvroRix.Tests
{
    public class CollectTests
    {
        /// <summary>
        /// Gives one entry per bank_log row in code order: date, depositor text, deposit and
        /// withdrawal, joined by |.
        /// </summary>
        private const string Rows = "SELECT GROUP_CONCAT(dealdate, ' ', gubun, ' ', save, ' ', pay ORDER BY code SEPARATOR '|') FROM bank_log";

        [Fact]
        public void NewTransactionsAreStoredOnce()
        {
            Reset();
            Account("003", "123-456-789");
            Sql("INSERT INTO offices (code, comp_name) VALUES (2, '지점')");
            // A look-back of 1 day starts the request yesterday, so both ledger lines fall in
            // range.
            Sql("INSERT INTO options VALUES ('실시간CMS_일자조정', '1')");
            Ledger("account|123-456-789|1234", "123456789|" + Day(-1) + "|1|가나|100|0|", "123456789|" + Day(0) + "|1|다라|0|50|");

            string sOut = Pass();
            Assert.Contains("[123-456-789] : 2건 수집", sOut);
            Assert.Contains("[지점]에 등록된 연동계좌가 없습니다.", sOut);
            string sToday = DateTime.Today.ToString("yyyy-MM-dd");
            string sRows = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + " 가나 100 0|" + sToday + " 다라 0 50";
            Assert.Equal(sRows, Scalar(Rows));
            Assert.Equal(sToday, Scalar("SELECT DATE_FORMAT(edate, '%Y-%m-%d') FROM bankbook"));

            // A second pass over the same ledger must leave the rows unchanged, so transactions
            // already stored are not inserted again.
            Pass();
            Assert.Equal(sRows, Scalar(Rows));
            string sBack = File.ReadAllText(Path.Combine(Csa, "result_back.txt"));
            // The request copy kept in result_back.txt must show the password masked.
            Assert.Contains("<aPwd>******</aPwd>", sBack);
            Assert.DoesNotContain("<aPwd>1234", sBack);
        }

        [Fact]
        public void ModuleFailuresStopTheAccountOrThePass()
        {
            Reset();
            Account("003", "123-456-789");
            Sql("INSERT INTO bankbook (nidx, ocode, name, bankcode, acntnumber, accountholder, pwd, buse)"
                + " VALUES (2, 1, '저축계좌', '003', '222', '홍길동', 'cdPFImcoF5dQ8qFMXbWUaQ==', 1)");
            Ledger("account|123-456-789|9999", "account|222|1234", "222|" + Day(0) + "|1|가나|100|0|");
            Assert.Contains("[222] : 1건 수집", Pass());
            // Account 1's ledger password 9999 does not match, so the pass marks it with autoyn 1
            // and the module's message while account 222 still collects. The next pass then skips
            // account 1.
            Assert.Equal("1 계좌 비밀번호가 맞지 않습니다.", Scalar("SELECT CONCAT(autoyn, ' ', automsg) FROM bankbook WHERE nidx = 1"));
            Assert.DoesNotContain("[123-456-789]", Pass());

            Sql("UPDATE bankbook SET autoyn = 0");
            File.Move(Path.Combine(Csa, "csa.exe"), Path.Combine(Csa, "csa.bak"));
            try
            {
                Assert.Contains("은행계좌 접수오류 csa.exe 파일 없음", Pass());

                // a module whose reply holds no table
                File.WriteAllText(Path.Combine(Csa, "csa.exe"), "#!/bin/sh\nprintf '1\\r\\n' > \"$(dirname \"$0\")/result.txt\"\n");
                // The replacement module is a shell script, so it needs the execute bit to run as
                // csa.exe.
                Process.Start("chmod", "+x " + Path.Combine(Csa, "csa.exe")).WaitForExit();
                Assert.Contains("계좌 조회결과가 형식에 맞지 않습니다.", Pass());
            }
            finally
            {
                // The finally block restores the real module even when an assertion fails, because
                // later tests need it.
                File.Delete(Path.Combine(Csa, "csa.exe"));
                File.Move(Path.Combine(Csa, "csa.bak"), Path.Combine(Csa, "csa.exe"));
            }
        }

        [Fact]
        public void DepositorTextWithMarkupCharactersIsStored()
        {
            Reset();
            Account("003", "123-456-789");
            Ledger("account|123-456-789|1234", "123456789|" + Day(0) + "|1|<주>가<나|1|0|", "123456789|" + Day(0) + "|2|다>|2|0|",
                   "123456789|" + Day(0) + "|3|A&B|3|0|");
            Pass();
            // Expected storage: <주> becomes (주), a lone < or > stays, and & is dropped.
            Assert.Equal("(주)가<나|다>|AB", Scalar("SELECT GROUP_CONCAT(gubun ORDER BY code SEPARATOR '|') FROM bank_log"));
        }
    }
}
