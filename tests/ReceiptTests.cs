/*
 * Checks how collected deposits become receipts. A deposit whose CMS code matches a customer's
 * cms_acntnumber gives one receive row linked to its bank_log row and lowers that customer's
 * receivable. For bank 081, a numeric depositor text can act as the CMS code.
 */
using System;
using Xunit;
using static EvroRix.Tests.Harness;

namespace EvroRix.Tests
{
    public class ReceiptTests
    {
        [Fact]
        public void DepositWithACustomersCmsCodeBecomesOneReceipt()
        {
            Reset();
            Account("003", "123-456-789");
            Sql("INSERT INTO customers (code, comp_name, cms_acntnumber, cur_recvbl, pt_index, pt_cash) VALUES (7, '가나상사', '5555-01', 100000, 1, 10)");
            // Only the first line qualifies: the second is a withdrawal, and the third's CMS code
            // 9999 matches no customer.
            Ledger("account|123-456-789|1234", "123456789|" + Day(0) + "|1|가나상사|30000|0|5555-01",
                   "123456789|" + Day(0) + "|2|출금|0|500|5555-01", "123456789|" + Day(0) + "|3|모름|40|0|9999");

            Assert.Contains(" 1건의 입금자료 처리", Pass());
            string sLog = Scalar("SELECT code FROM bank_log WHERE bkorder = '1'");
            Assert.Equal("2 80 30000 30000 " + DateTime.Today.ToString("yyyy-MM-dd") + " 7 1 운영계좌 " + sLog + " 0",
                         Scalar("SELECT CONCAT_WS(' ', dealtype, input_type, amount, total, dealdate, ccode, bankbook_code, submemo, b_logcode, `savepoint`) FROM receive"));
            Assert.Equal(Scalar("SELECT nidx FROM receive") + " 1|0 0|0 0",
                         Scalar("SELECT GROUP_CONCAT(linkcode, ' ', linktype ORDER BY code SEPARATOR '|') FROM bank_log"));
            // The receivable of 100000 minus the 30000 deposit leaves 70000.
            Assert.Equal("70000", Scalar("SELECT cur_recvbl FROM customers"));

            // A second pass finds nothing new, so there is still exactly one receipt.
            Assert.Contains(" 0건의 입금자료 처리", Pass());
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM receive"));
        }

        [Fact]
        public void Bank081TakesANumericDepositorTextAsCmsCode()
        {
            Reset();
            Program.G_USERID = "custuser01";
            Account("081", "777-888");
            Sql("INSERT INTO customers (code, comp_name, cms_acntnumber) VALUES (7, '가나상사', '12345')");
            Ledger("account|777-888|1234", "777888|" + Day(0) + "|1|홍길동|200|0|");
            Assert.Contains("CMS계좌 연동계좌 없습니다.", Pass());

            // The earlier unmatched line is kept, and the new line's text 12345 equals customer
            // 7's cms_acntnumber.
            Ledger("account|777-888|1234", "777888|" + Day(0) + "|1|홍길동|200|0|", "777888|" + Day(0) + "|2|12345|100|0|");
            Pass();
            Assert.Equal("7 100", Scalar("SELECT GROUP_CONCAT(ccode, ' ', total) FROM receive"));
        }
    }
}
