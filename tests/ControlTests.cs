/*
 * Starts the built program, or runs single steps, to check its control flow. Missing options are
 * created with 0, and the forced-end option stops the loop before any rest. The look-back option
 * sets the request's start date, and a faked 23:45 clock gives the maintenance message.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using static EvroRix.Tests.Harness;

namespace EvroRix.Tests
{
    public class ControlTests
    {
        [Fact]
        public void StartConnectsAddsMissingOptionsAndRests()
        {
            Reset();
            Assert.Contains(" 휴식중", Run("휴식중"));
            Assert.Equal("0", Scalar("SELECT optvalue FROM options WHERE optname = '실시간CMS강제종료'"));
            Assert.Equal("0", Scalar("SELECT optvalue FROM options WHERE optname = '실시간CMS_일자조정'"));
        }

        [Fact]
        public void HeadOfficeForcesTheLoopToEnd()
        {
            Reset();
            Sql("INSERT INTO options VALUES ('실시간CMS강제종료', '1')");
            string sOut = Run("강제 종료됩니다.");
            Assert.Contains("본사관리자 권한으로 강제 종료됩니다.", sOut);
            Assert.DoesNotContain("휴식중", sOut);
        }

        [Fact]
        public void LookBackDaysSetTheRequestedPeriod()
        {
            Reset();
            Account("003", "123-456-789");
            Ledger("account|123-456-789|1234", "123456789|" + Day(-3) + "|1|가|100|0|", "123456789|" + Day(-2) + "|1|나|200|0|");
            // With 2 days the start date is Day(-2), so the Day(-3) row is left out and only one
            // row is stored.
            Sql("INSERT INTO options VALUES ('실시간CMS_일자조정', '2')");
            Pass();
            Assert.Contains("<sStartDate>" + Day(-2) + "</sStartDate>", File.ReadAllText(Path.Combine(Csa, "Junmun.txt")));
            Assert.Equal("나", Scalar("SELECT GROUP_CONCAT(gubun) FROM bank_log"));

            // A non-numeric value makes SetBfDayNum fall back to 0, which is read here from the
            // private static field.
            Sql("UPDATE options SET optvalue = 'abc' WHERE optname = '실시간CMS_일자조정'");
            Call("SetBfDayNum");
            Assert.Equal(0, typeof(CmsAutoMain).GetField("m_iBfDayNum", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void NoCollectionInTheMaintenanceWindow()
        {
            Reset();
            // faketime pins the clock to 23:45 today, inside the window in which the program does
            // not collect.
            string sOut = Run("점검시간입니다", "@" + DateTime.Today.ToString("yyyy-MM-dd") + " 23:45:00");
            Assert.Contains("알디스모듈 점검시간입니다", sOut);
            Assert.DoesNotContain("휴식중", sOut);
        }
    }
}
