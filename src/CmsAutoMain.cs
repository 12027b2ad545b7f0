/*
 * Runs an endless polling loop that, about once a minute, fetches recent transactions for each
 * visible office's bank accounts through an external csa.exe program, stores unseen ones in
 * bank_log, and posts deposits whose code matches a customer's cms_acntnumber as receive records.
 * CmsAutoStart drives each pass: CmsCalculate_Detail walks the offices, CmsCollect loads one
 * office's accounts into m_dtBankbook, and SetBankLog exchanges request and result files with
 * csa.exe for each account and parses the XML reply. The new rows then go to
 * Refresh_Sheet_BankLog, which matches them to stored rows, and on to BankbookCmsRecvSave_Main and
 * BankbookCmsRecvSave_Det, which find customers and post receipts. Static fields carry state
 * between these steps: m_iBfDayNum is reloaded every pass and sets the start of the lookup window
 * for both the request XML and the bank_log query. Rows in the options table can stop the loop,
 * shift the window or turn on points, and two night-time windows skip collection.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Windows.Forms;

namespace EvroRix
{
    /// <summary>
    /// All state lives in unlocked static fields, so the cycle methods expect to run one after
    /// another on a single thread.
    /// </summary>
    public class CmsAutoMain
    {
        /// <summary>
        /// Offices with hidden = 0, refilled by SetOffTable at the start of each collection pass;
        /// when that query throws, the previous pass's table stays in place.
        /// </summary>
        private static DataTable m_dtOffice = null;
        /// <summary>
        /// Accounts of the office being processed. CmsCollect replaces it for each office, and
        /// SetBankLog and SelectBankLog both read it, so they must run after CmsCollect for the
        /// same office.
        /// </summary>
        private static DataTable m_dtBankbook;

        /// <summary>
        /// Set to true by SetOptionPointManage when the option matches; nothing here sets it back
        /// to false, so once on it stays on for the rest of the process.
        /// </summary>
        private static bool m_bPointManage = false; //포인트 관리 여부

        /// <summary>
        /// Day offset added to today to get the start of the lookup window: zero or negative for
        /// non-negative option values. SetBfDayNum resets and reloads it on every loop pass.
        /// </summary>
        private static int m_iBfDayNum = 0;

        /// <summary>
        /// Runs until CompulsionClose reports the stop flag. Each pass refreshes the day offset,
        /// waits one second, then either idles through the night window or runs one collection pass
        /// followed by a 59-second countdown, so passes repeat about every minute plus processing
        /// time. The main DB is closed only after the loop ends.
        /// </summary>
        public static void CmsAutoStart()
        {
            int i = 0;
            // Only the TimeOfDay of these four values is compared, so the date part of the parsed
            // strings plays no role; the two windows are 23:30:00–23:59:59 and 00:00:00–00:30:00.
            DateTime sTestTime = DateTime.ParseExact("20150101233000", "yyyyMMddHHmmss",
                                      CultureInfo.InvariantCulture);

            DateTime eTestTime = DateTime.ParseExact("20150101235959", "yyyyMMddHHmmss",
                                    CultureInfo.InvariantCulture);

            DateTime sTestTime1 = DateTime.ParseExact("20150101000000", "yyyyMMddHHmmss",
                                      CultureInfo.InvariantCulture);

            DateTime eTestTime1 = DateTime.ParseExact("20150101003000", "yyyyMMddHHmmss",
                                    CultureInfo.InvariantCulture);
            bool chkTime = false;
            while (true)
            {
                // Checked first, so a stop request takes effect before any other work in the pass.
                if(CompulsionClose())
                {
                    break;
                }
                // Refreshed before collection, so CreateSendXML and SelectBankLog use the same
                // offset within this pass.
                SetBfDayNum();
                
                Thread.Sleep(1000);
                DateTime testTime = System.DateTime.Now;

                chkTime = false;

                // Both bounds are inclusive. Example: at 00:15:00 this test sets chkTime; at
                // 12:00:00 neither test does, and the pass collects.
                if (testTime.TimeOfDay >= sTestTime1.TimeOfDay
                     && testTime.TimeOfDay <= eTestTime1.TimeOfDay)
                {
                    chkTime = true;
                }

                if (testTime.TimeOfDay >= sTestTime.TimeOfDay
                     && testTime.TimeOfDay <= eTestTime.TimeOfDay)
                {
                    chkTime = true;
                }

                // Inside a window the pass skips collection, waits about 59 seconds, runs the
                // DBSession query and starts the loop over.
                if (chkTime)
                {
                    Console.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 알디스모듈 점검시간입니다");
                    for (i = 0; i < 59; i++)
                    {
                        Console.Write(".");
                        Thread.Sleep(1000);
                    }
                    DBSession();
                    Console.Write("\n");
                    continue;
                }

                AutoCmsStart_New();

                Console.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 휴식중");

                for (i = 0; i < 59; i++)
                {
                    Console.Write(".");
                    Thread.Sleep(1000);
                }

                Console.Write("\n");
            }
            
            Program.CloseMainDb();

        }

        /// <summary>
        /// Sends a trivial SELECT through GVar.Db and discards the result; CmsAutoStart calls it in
        /// place of a collection run during the night windows.
        /// </summary>
        public static void DBSession()
        {
            string sQry = string.Empty;

            sQry = "SELECT '1' FROM DUAL";
            GVar.Db.ExecuteNonQuerySilent(sQry);
        }

        /// <summary>
        /// Returns true only when the option row holds exactly "1". It logs and then shows a modal
        /// message box, which blocks this thread until it is dismissed, before CmsAutoStart leaves
        /// its loop. A null table or any other value returns false.
        /// </summary>
        private static bool CompulsionClose()
        {
            string sQry = string.Empty;
            DataTable dt = null;
            sQry = "SELECT optvalue FROM options AS a WHERE a.optname = '실시간CMS강제종료'";

            dt = GVar.Db.GetDataTable(sQry, true, true);

            if(dt == null)
            {
                return false;
            }

            // A missing option row is created with value '0' so later passes find it; this pass
            // does not stop.
            if (dt.Rows.Count == 0)
            {
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('실시간CMS강제종료', '0')");
                dt = null;
                return false;
            }

            if(dt.Rows[0]["optvalue"].ToString() == "1")
            {
                GVar.logGlobal.WriteLineConsole("본사관리자 권한으로 강제 종료됩니다.");
                System.Windows.Forms.MessageBox.Show("본사관리자 권한으로 강제 종료됩니다.");
                dt = null;
                return true;
            }

            dt = null;
            return false;
        }

        /// <summary>
        /// Resets m_iBfDayNum to 0, then loads the day-adjust option and stores its negation.
        /// Example: '3' gives -3, so the window starts three days before today; '-2' gives 2. '+3'
        /// is rejected by IsValidateNumber, and '3.5' passes that check but fails int.TryParse;
        /// both leave 0. A missing row is inserted as '0'.
        /// </summary>
        private static void SetBfDayNum()
        {
            string sQry = string.Empty;
            DataTable dt = null;
            m_iBfDayNum = 0;
            sQry = "SELECT optvalue FROM options AS a WHERE a.optname = '실시간CMS_일자조정'";
            dt = GVar.Db.GetDataTable(sQry, true, true);

            if (dt == null)
            {
                return;
            }

            if (dt.Rows.Count == 0)
            {
                GVar.Db.ExecuteNonQuerySilent("INSERT INTO options (optname, optvalue) VALUES('실시간CMS_일자조정', '0')");
            }
            else
            {
                if (dt.Rows[0]["optvalue"].ToString() != "")
                {
                    if (IsValidateNumber(dt.Rows[0]["optvalue"].ToString()))
                    {
                        // int.TryParse writes 0 on failure, so the negation below still yields 0.
                        int.TryParse(dt.Rows[0]["optvalue"].ToString(), out m_iBfDayNum);
                        m_iBfDayNum *= -1;
                    }
                }
            }

            dt = null;
        }


        /// <summary>
        /// Accepts text that double.TryParse reads with NumberStyles.Any and the invariant culture,
        /// unless the text is just the parsed number with a leading plus sign. Example: '+3' parses
        /// to 3, and removing '3' leaves '+', so the method returns false; '5' returns true.
        /// </summary>
        private static bool IsValidateNumber(string _sText)
        {
            bool bResult;
            double result;
            bResult = double.TryParse(_sText
                                , NumberStyles.Any
                                , NumberFormatInfo.InvariantInfo
                                , out result
                                );

            if (bResult)
            {
                if (_sText.Replace(result.ToString(), "") == "+")
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        /// <summary>
        /// The point option is read before the office pass, so BankbookCmsRecvSave_Det sees the
        /// current setting.
        /// </summary>
        private static void AutoCmsStart_New()
        {
            SetOptionPointManage();

            CmsCalculate_Detail();
        }

        /// <summary>
        /// Turns point accrual on only when the scalar equals the fixed code value; an empty result
        /// or any other value leaves m_bPointManage as it was.
        /// </summary>
        private static void SetOptionPointManage()
        {
            string sQry = string.Empty;
            string sResult = string.Empty;

            sQry = "SELECT a.optvalue FROM options AS a WHERE a.optname = 'addon_포인트관리'";

            sResult = GVar.Db.ExecuteScalar(sQry, true);

            if (sResult == "")
            {
                return;
            }

            if (sResult == "931745")
            {
                m_bPointManage = true;
            }
        }

        /// <summary>
        /// Walks the offices in m_dtOffice in query order. It returns true in every case, including
        /// when there are no offices.
        /// </summary>
        private static bool CmsCalculate_Detail()
        {
            int i = 0;

            SetOffTable();

            if (m_dtOffice == null)
            {
                return true;
            }

            if (m_dtOffice.Rows.Count == 0)
            {
                return true;
            }

            for (i = 0; i < m_dtOffice.Rows.Count; i++)
            {
                DataRow drOffCur = m_dtOffice.Rows[i];

                // CmsCollect returns false when the office has no matching account or its query
                // fails; both cases print the no-account message and move on to the next office.
                if (!CmsCollect(drOffCur))
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 사업장 : [" + drOffCur["comp_name"] + "]에 등록된 연동계좌가 없습니다.");
                    continue;
                }

                // int.Parse throws if ocode is not an integer string.
                SetBankLog(int.Parse(drOffCur["ocode"].ToString()));
            }

            return true;
        }

        /// <summary>
        /// For each account of the current office, writes the request XML to Junmun.txt, runs
        /// csa.exe and waits for it, then reads result.txt and parses its TABLE XML into rows. It
        /// inserts unseen rows into bank_log, moves bankbook.edate forward and passes the rows to
        /// Refresh_Sheet_BankLog. A module error line skips only that account; a file or format
        /// problem returns and leaves the office's remaining accounts for the next pass.
        /// </summary>
        private static void SetBankLog(int _iOcode)
        {
            DataTable dtCollect = null;
            DataTable dtCmsCollect = null;

            string sQryExc = string.Empty;
      
            string sXml = string.Empty;

            string sXmlBack = string.Empty;

            string sPath = string.Empty;

            string sPathJum = string.Empty;

            string sPathResult = string.Empty;

            string sPathCsa = string.Empty;

            string sPathResultBack = string.Empty;

            string sText = string.Empty;

            string sResult = string.Empty;

            string sStartDate = string.Empty;

            string sEndDate = string.Empty;

            string sEdate = string.Empty;

            // The request, the result and csa.exe all sit in the CSA folder under the application
            // base directory; this method and csa.exe exchange data only through these fixed
            // paths.
            sPath = AppDomain.CurrentDomain.BaseDirectory + @"\CSA\";

            // SelectBankLog with code -1 builds a query filtered on code = -1. It is used here for
            // its column layout, including cmscode, to hold the parsed rows.
            dtCollect = GVar.Db.GetDataTable(SelectBankLog("-1", "", "", "", "", true, true, true), true, true);
            for (int y = 0; y < m_dtBankbook.Rows.Count; y++)
            {
                DataRow drBankbook = m_dtBankbook.Rows[y];

                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 계좌번호 : [" + drBankbook["acntnumber"] + "] 계좌조회중...");

                // Read before collecting, so the edate update below can compare the stored last
                // date with the last date in this reply.
                sEdate = GVar.Db.GetMaxData("bankbook", "edate", "nidx = " + drBankbook["nidx"], false);
                sEndDate = string.Empty;
               
                sXml = CreateSendXML(drBankbook);
                // The second XML masks non-empty secrets with asterisks and is written only to the
                // backup log.
                sXmlBack = CreateSendXML(drBankbook, true);

                sPathJum = sPath + @"\Junmun.txt";

                sPathResult = sPath + @"\result.txt";

                // Stale request and result files are removed first, so the later existence check
                // on result.txt reflects only this run of csa.exe. If a delete does not take
                // effect, the method returns.
                if (System.IO.File.Exists(sPathJum))
                {
                    System.IO.File.Delete(sPathJum);

                    if (System.IO.File.Exists(sPathJum))
                    {
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류");
                        return;
                    }
                }

                // Written with Encoding.Default, the same encoding used to read result.txt and the
                // backup log.
                System.IO.File.WriteAllText(sPathJum, sXml, System.Text.Encoding.Default);

                if (System.IO.File.Exists(sPathResult))
                {
                    System.IO.File.Delete(sPathResult);

                    if (System.IO.File.Exists(sPathResult))
                    {
                        Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류");
                        return;
                    }
                }
                

                if (!System.IO.File.Exists(sPathJum))
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류");
                    return;
                }



                // A missing csa.exe ends the loop for the whole office, not just for this account.
                sPathCsa = sPath + @"\csa.exe";

                if (!System.IO.File.Exists(sPathCsa))
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류 csa.exe 파일 없음");
                    return;
                }

                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
              
                info.FileName = sPathCsa;
               
                System.Diagnostics.Process p = null;
               
                try
                {
                    // Blocks until csa.exe exits. A start or wait failure is only logged, and the
                    // method still goes on to look for result.txt.
                    p = System.Diagnostics.Process.Start(info);
                    p.WaitForExit();
                    p.Close();
                }
                catch(Exception _ex)
                {
                    if (p != null)
                    {
                        p.Close();
                    }
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류" + _ex.Message);
                }
               
                // Without result.txt the method returns, so the office's remaining accounts are
                // not queried in this pass.
                if (!System.IO.File.Exists(sPathResult))
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 은행계좌 접수오류");
                    return;
                }

                string[] sErrorLines = new string[6];
                bool bModuleError = false;
                string textLine = String.Empty;
                sResult = String.Empty;

                using (StreamReader sr = new StreamReader(sPathResult
                          , System.Text.Encoding.Default))
                {
                    // Each line overwrites sResult, so after a read with no error sResult holds
                    // the last line, which is the one parsed as XML below.
                    while ((textLine = sr.ReadLine()) != null)
                    {
                        sResult = textLine;

                        // A non-empty line starting with '0' marks a module error. The file is
                        // then re-read from the top and up to six lines are kept for the report.
                        if (sResult != "" && sResult.Substring(0, 1) == "0")
                        {
                            using (StreamReader sr1 = new StreamReader(sPathResult
                                                    , System.Text.Encoding.Default))
                            {
                                long inx = 0;
                                while ((textLine = sr1.ReadLine()) != null)
                                {
                                    sResult = textLine;

                                    sErrorLines[inx] = sResult;

                                    inx++;

                                    // inx runs from 0 to 5, so the six slots of sErrorLines are
                                    // never exceeded.
                                    if (inx > 5)
                                    {
                                        break;
                                    }
                                }
                            }

                            // For code -1400 only the third line is printed; any other code prints
                            // all six kept lines.
                            if(sErrorLines[1] == "-1400")
                            {
                                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + sErrorLines[2]);
                            }
                            else
                            {
                                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                                + string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}\r\n", sErrorLines[0], sErrorLines[1], sErrorLines[2], sErrorLines[3], sErrorLines[4], sErrorLines[5]));
                            }

                            //자동조회실패일 경우 자동 플래그 업데이트
                            if (sErrorLines[1] == "-1200")
                            {
                                // Setting autoyn to 1 makes CmsCollect leave this account out of
                                // later passes, because it selects only autoyn = 0.
                                SetBankBookAutoYn(drBankbook, sErrorLines[2].ToString());
                            }
                            bModuleError = true;
                            break;
                        }
                    }
                }

                if (bModuleError)
                {
                    continue;
                }

                // The text before the first <TABLE> stays in arrayResult[0] for the backup log;
                // arrayResult[1] is the text between the first <TABLE> and any second one.
                string[] arrayResult = Regex.Split(sResult, "<TABLE>");

                if (arrayResult.Length < 2)
                {
                    Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 계좌 조회결과가 형식에 맞지 않습니다.");
                    return;
                }

                sResult = "<TABLE>" + arrayResult[1];

                // Removes '&' and escapes angle brackets inside Gubun values before LoadXml, which
                // throws on bare ampersands and stray brackets.
                sResult = ReplaceSpecialChar(sResult);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sResult);
                XmlNodeList nodeTable = doc.GetElementsByTagName("TABLE");

                // These lists span the whole document and are read in parallel by index below, so
                // each record is expected to carry one Gubun, Save, Pay, Order and Date element.
                var nodeGubun = doc.GetElementsByTagName("Gubun");
                var nodeSave = doc.GetElementsByTagName("Save");
                var nodePay = doc.GetElementsByTagName("Pay");
                var nodeBkOrder = doc.GetElementsByTagName("Order");
                var nodeDate = doc.GetElementsByTagName("Date");
                XmlNodeList nodeAddition = null;

                // The source of the CMS code depends on bank and user: Addition2 for bank code
                // 003, Gubun for 081 under the two listed user IDs, and none otherwise, which
                // leaves cmscode unset.
                if (drBankbook["bankcode"].ToString() == "003")
                {
                    nodeAddition = doc.GetElementsByTagName("Addition2");
                }
                else if (Program.G_USERID == "custuser01" || Program.G_USERID == "custuser02")
                {
                    if (drBankbook["bankcode"].ToString() == "081")
                    {
                        nodeAddition = doc.GetElementsByTagName("Gubun");
                    }
                }

                // The first reply is copied whole. Later replies are appended with a timestamp,
                // the masked request and the split reply; the 'hh' format is a 12-hour clock.
                sPathResultBack = sPath + @"\result_back.txt";

                if (!System.IO.File.Exists(sPathResultBack))
                {
                    System.IO.File.Copy(sPathResult, sPathResultBack);
                }
                else
                {
                    sText = "\r\n\r\n날짜: " + DateTime.Now.ToString("yy-MM-dd_hh:mm:ss") + "\r\n" + sXmlBack + "\r\n"
                          + arrayResult[0] + sResult;

                    System.IO.File.AppendAllText(sPathResultBack, sText
                                                , System.Text.Encoding.Default
                                                );
                }

                // The backup is written before these checks, so empty replies are still logged. An
                // empty TABLE skips the account without touching bank_log or edate.
                if (nodeTable[0].InnerText == "")
                {
                    continue;
                }

                // Only the first Date is tested: a blank or '0' there skips the whole reply.
                if (nodeBkOrder.Count > 0
                    && (nodeDate[0].InnerText.Trim() == "" || nodeDate[0].InnerText.Trim() == "0"))
                {
                    continue;
                }

                string sAddition = string.Empty;
                for (int iNode = 0; iNode < nodeBkOrder.Count; iNode++)
                {
                    DataRow dr = dtCollect.NewRow();

                    dr["gubun"] = nodeGubun[iNode].InnerText;
                    dr["save"] = ConvertToDouble(nodeSave[iNode].InnerText.Replace(",", ""));
                    dr["pay"] = ConvertToDouble(nodePay[iNode].InnerText.Replace(",", ""));
                    dr["bkorder"] = nodeBkOrder[iNode].InnerText;
                    // Date text is read as yyyyMMdd and rewritten as yyyy-MM-dd; a value shorter
                    // than eight characters makes Substring throw.
                    dr["dealdate"] = nodeDate[iNode].InnerText.Substring(0, 4)
                                     + "-" + nodeDate[iNode].InnerText.Substring(4, 2)
                                     + "-" + nodeDate[iNode].InnerText.Substring(6, 2);
                    dr["number"] = drBankbook["acntnumber"];

                    // For 081 accounts under the listed users, the code is kept only when it
                    // passes the numeric check with hyphens removed; otherwise an empty string is
                    // stored. In every other case the node text is used as it is.
                    if (nodeAddition != null && nodeAddition.Count != 0)
                    {
                        if (Program.G_USERID == "custuser01" || Program.G_USERID == "custuser02")
                        {
                            if (drBankbook["bankcode"].ToString() == "081")
                            {
                                sAddition = nodeAddition[iNode].InnerText;
                                if (sAddition != "")
                                {
                                    if (MjLib.DataVerify.IsNumeric(sAddition.Replace("-", "")) == true)
                                    {
                                        dr["cmscode"] = nodeAddition[iNode].InnerText;
                                    }
                                    else
                                    {
                                        dr["cmscode"] = "";
                                    }
                                }
                                else
                                {
                                    dr["cmscode"] = "";
                                }
                            }
                            else
                            {
                                dr["cmscode"] = nodeAddition[iNode].InnerText;
                            }
                        }
                        else
                        {
                            dr["cmscode"] = nodeAddition[iNode].InnerText;
                        }
                    }
                
                    dtCollect.Rows.Add(dr);
                }

                // The dates of the first and last parsed rows bound the lookup of stored bank_log
                // rows for this account, and sEndDate also drives the edate update.
                if (dtCollect.Rows.Count > 0)
                {
                    sStartDate = dtCollect.Rows[0]["dealdate"].ToString();
                    sEndDate = dtCollect.Rows[dtCollect.Rows.Count - 1]["dealdate"].ToString();

                    DataTable dtStored = GVar.Db.GetDataTable(
                                                    SelectBankLog(""
                                                    , drBankbook["bkname"].ToString()
                                                    , drBankbook["acntnumber"].ToString()
                                                    , sStartDate
                                                    , sEndDate
                                                    , false
                                                    , false
                                                    , false
                                                    )
                                                    , true
                                                    , true
                                                    );

                    // A parsed row is inserted only when no stored row in that range has the same
                    // dealdate and bkorder text.
                    bool bNew = true;
                    foreach (DataRow drRowSub in dtCollect.Rows)
                    {
                        bNew = true;
                        foreach (DataRow drRowPrv in dtStored.Rows)
                        {
                            if (drRowSub["dealdate"].ToString() == drRowPrv["dealdate"].ToString() && drRowSub["bkorder"].ToString() == drRowPrv["bkorder"].ToString())
                            {
                                bNew = false;
                                break;
                            }
                        }
                        
                        if (bNew)
                        {
                            InsertBankLog(drRowSub, drBankbook["bkname"].ToString(), drBankbook["acntnumber"].ToString(), drBankbook["nidx"].ToString());
                        }
                    }
                }

                // edate only moves forward: it is written when it is empty or earlier than the
                // last parsed date, and left alone otherwise.
                if (sEndDate != "")
                {
                    if (sEdate != "")
                    {
                        if (Convert.ToDateTime(sEdate).CompareTo(Convert.ToDateTime(sEndDate)) >= 0)
                        {
                            //기존 최종일자가 최종조회보다 같거나 크면
                        }
                        else
                        {
                            sQryExc = "UPDATE bankbook SET edate = '" + CnvSQLData(sEndDate) + "' WHERE nidx = " + drBankbook["nidx"];

                            GVar.Db.ExecuteNonQuery(sQryExc);
                        }
                    }
                    else
                    {
                        sQryExc = "UPDATE bankbook SET edate = '" + CnvSQLData(sEndDate) + "' WHERE nidx = " + drBankbook["nidx"];

                        GVar.Db.ExecuteNonQuery(sQryExc);
                    }

                }

                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 계좌번호 : [" + drBankbook["acntnumber"] + "] : " + dtCollect.Rows.Count.ToString() + "건 수집");

                // The copy outlives the Clear below. Clearing dtCollect lets each account's rows
                // be counted, bounded and matched on their own.
                dtCmsCollect = dtCollect.Copy();

                dtCollect.Clear();

                Refresh_Sheet_BankLog(_iOcode, dtCmsCollect);

                System.Threading.Thread.Sleep(500);
            }
        }
        
        /// <summary>
        /// Marks the account with autoyn = 1 and stores the module's message, with quotes and
        /// backslashes escaped by CnvSQLData; a null message is stored as empty.
        /// </summary>
        private static void SetBankBookAutoYn(DataRow _nRow, string _sMsg)
        {
            string sQry = string.Empty;

            sQry = "UPDATE bankbook AS a SET";
            sQry += " a.autoyn = 1";
            sQry += " , a.automsg = '" + CnvSQLData(_sMsg ?? "") + "'";
            sQry += " WHERE";
            sQry += " a.nidx = " + _nRow["nidx"].ToString();

            GVar.Db.ExecuteNonQuerySilent(sQry);
        }

        /// <summary>
        /// Reloads all bank_log rows of the office's accounts within the default date window,
        /// labels linked rows in chk, and copies cmscode from the just-parsed rows onto matching
        /// stored rows before handing the table to BankbookCmsRecvSave_Main. The query returns
        /// cmscode as an empty string, so only rows present in _dtCMS get a code, and older rows in
        /// the window stay without one.
        /// </summary>
        private static void Refresh_Sheet_BankLog(int _iOcode, DataTable _dtCMS = null)
        {
            string sQry = string.Empty;
            DataTable dtBankLog = null;

            sQry = SelectBankLog("", "", "", "", "", true, true, true);

            try
            {
                dtBankLog = GVar.Db.GetDataTable(sQry, true, true);
            }
            catch (Exception err)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 저장된 내역 조회 오류 " + err.Message);
                return;
            }

            if (dtBankLog.Rows.Count == 0)
            {
                return;
            }

            sQry = string.Empty;

            foreach (DataRow drRow in dtBankLog.Rows)
            {
                // ConvertToInt turns a non-numeric linkcode into 0, so such rows get no label.
                if (ConvertToInt(drRow["linkcode"].ToString()) != 0)
                {
                    if (drRow["linktype"].ToString().Equals("0"))
                    {
                        drRow["chk"] = "출금전표" + drRow["linkcode"] + ")";

                        sQry = "SELECT b.comp_name FROM payment AS a INNER JOIN customers AS b ON (a.ccode = b.code)";
                        sQry += " WHERE a.nidx = " + drRow["linkcode"];
                        drRow["chk"] = drRow["chk"] + " - " + GVar.Db.ExecuteScalar(sQry, false);
                    }
                    else if (drRow["linktype"].ToString().Equals("1"))
                    {
                        drRow["chk"] = "입금전표" + drRow["linkcode"] + ")";

                        sQry = "SELECT b.comp_name FROM receive AS a INNER JOIN customers AS b ON (a.ccode = b.code)";
                        sQry += " WHERE a.nidx = " + drRow["linkcode"];
                        drRow["chk"] = drRow["chk"] + " - " + GVar.Db.ExecuteScalar(sQry, false);
                    }
                    else if (drRow["linktype"].ToString().Equals("2"))
                    {
                        drRow["chk"] = "경비전표" + drRow["linkcode"] + ")";
                    }
                    else if (drRow["linktype"].ToString().Equals("3"))
                    {
                        drRow["chk"] = "회계전표" + drRow["linkcode"] + ")";

                        sQry = "SELECT c.comp_name FROM accountbook_d as a ";
                        sQry += " INNER JOIN account_cust AS b ON a.ac_ccode = b.code";
                        sQry += " INNER JOIN customers AS c ON b.ccode = c.code";
                        sQry += " WHERE a.midx = " + drRow["linkcode"];
                        sQry += " LIMIT 0, 1";
                        drRow["chk"] = drRow["chk"] + " - " + GVar.Db.ExecuteScalar(sQry, false);
                    }
                    else if (drRow["linktype"].ToString().Equals("9"))
                    {
                        drRow["chk"] = "처리 제외";
                    }
                }

                // A stored row takes the cmscode of a parsed row with the same dealdate, bkorder
                // and number. The same bank and user rules as in SetBankLog decide which rows take
                // part, and _dtCMS must be non-null for these branches.
                if (drRow["bankcode"].ToString() == "003")
                {
                    foreach (DataRow drRowCms in _dtCMS.Rows)
                    {
                        if (
                            drRow["dealdate"].ToString().Equals(drRowCms["dealdate"].ToString())
                            && drRow["bkorder"].ToString().Equals(drRowCms["bkorder"].ToString())
                            && drRow["number"].ToString().Equals(drRowCms["number"].ToString())
                          )
                        {
                            drRow["cmscode"] = drRowCms["cmscode"];
                        }
                    }
                }
                else if(Program.G_USERID == "custuser01" || Program.G_USERID == "custuser02")
                {
                    if(drRow["bankcode"].ToString() == "081")
                    {
                        foreach (DataRow drRowCms in _dtCMS.Rows)
                        {
                            if (
                                drRow["dealdate"].ToString().Equals(drRowCms["dealdate"].ToString())
                                && drRow["bkorder"].ToString().Equals(drRowCms["bkorder"].ToString())
                                && drRow["number"].ToString().Equals(drRowCms["number"].ToString())
                              )
                            {
                                drRow["cmscode"] = drRowCms["cmscode"];
                            }
                        }
                    }                    
                }

            }

            BankbookCmsRecvSave_Main(dtBankLog, _iOcode);
        }

        /// <summary>
        /// Adds customer and point columns, then finds customers whose hyphen-free cms_acntnumber
        /// equals a row's hyphen-free cmscode and copies their data onto the row. It then posts a
        /// receipt for each still-unlinked deposit row that found a customer and logs how many were
        /// posted.
        /// </summary>
        private static void BankbookCmsRecvSave_Main(DataTable _dtBankLog, int _iOcode)
        {
            if (_dtBankLog == null)
            {
                return;
            }

            if (_dtBankLog.Rows.Count == 0)
            {
                return;
            }

            DataColumn dc = null;
            // ccode defaults to -1, so the filter below can tell apart rows that found no
            // customer.
            dc = new DataColumn("ccode", typeof(int));
            dc.DefaultValue = -1;
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("comp_name", typeof(string));
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("before_bal", typeof(double));
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("dc", typeof(double));
            dc.DefaultValue = 0;
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("cur_bal", typeof(double));
            dc.DefaultValue = 0;
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("pt_index", typeof(int));
            dc.DefaultValue = 0;
            _dtBankLog.Columns.Add(dc);
            dc = new DataColumn("pt_cash", typeof(double));
            dc.DefaultValue = 0;
            _dtBankLog.Columns.Add(dc);
                       
            string sCms = string.Empty;
            string sQry = string.Empty;

            // Every row adds a quoted, escaped value to the IN list, empty codes included.
            for (int i = 0; i < _dtBankLog.Rows.Count; i++)
            {
                if(sCms != "")
                {
                    sCms += ",";
                }

                sCms += "'" + CnvSQLData(_dtBankLog.Rows[i]["cmscode"].ToString().Replace("-", "")) + "'";

            }


            if (sCms == string.Empty)
            {
                return;
            }

            sQry = "SELECT code AS ccode, REPLACE(cms_acntnumber, '-', '') AS cms_acntnumber";
            sQry += ", comp_name, cur_recvbl as before_bal, pt_index, pt_cash";
            sQry += " FROM customers WHERE REPLACE(cms_acntnumber, '-', '') in (" + sCms+ ")";
            sQry += " GROUP BY code, REPLACE(cms_acntnumber, '-', '')";
            sQry += ", comp_name, cur_recvbl, pt_index, pt_cash";

            DataTable dtCustomer = GVar.Db.GetDataTable(sQry, true, true);

            bool bmatching = false;
            if (dtCustomer != null && dtCustomer.Rows.Count > 0)
            {
                foreach (DataRow drRow in _dtBankLog.Rows)
                {
                    foreach (DataRow drRowCustomer in dtCustomer.Rows)
                    {
                        // The first matching customer wins. A customer with an empty stripped
                        // cms_acntnumber matches rows without a code and sets bmatching, but the
                        // cmscode test below drops those rows.
                        if (drRowCustomer["cms_acntnumber"].ToString().Equals(drRow["cmscode"].ToString().Replace("-", "")))
                        {
                            drRow["ccode"] = drRowCustomer["ccode"];
                            drRow["comp_name"] = drRowCustomer["comp_name"];
                            drRow["before_bal"] = drRowCustomer["before_bal"];
                            drRow["pt_index"] = drRowCustomer["pt_index"];
                            drRow["pt_cash"] = drRowCustomer["pt_cash"];
                            bmatching = true;
                            break;
                        }
                    }
                }
            }

            if (!bmatching)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " CMS계좌 연동계좌 없습니다.");
                return;
            }

            int iCnt = 0;
            for (int i = 0; i < _dtBankLog.Rows.Count; i++)
            {
                DataRow drRow = _dtBankLog.Rows[i];

                // A row is posted only when it is not yet linked (linkcode '0'), has a code, found
                // a customer and has a non-zero save amount; double.Parse throws on a non-numeric
                // save.
                if (
                    drRow["linkcode"].ToString() == "0"
                    && drRow["cmscode"].ToString().Replace("-", "") != ""
                    && drRow["ccode"].ToString() != "-1"
                    && double.Parse(drRow["save"].ToString()) != 0
                    )
                {
                    if (BankbookCmsRecvSave_Det(drRow, _iOcode))
                    {
                        iCnt = iCnt + 1;
                    }    
                }
            }

            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + iCnt.ToString() + "건의 입금자료 처리");
        }

        /// <summary>
        /// Builds one receive row from the deposit and inserts it through
        /// RecvPayTable.InsertRow_Biz. On success it links the bank_log row to it with linktype 1,
        /// and BankbookCmsRecvSave_Main's linkcode '0' test then keeps later passes from posting
        /// the same deposit again. Returns false when the insert fails or the update changes no
        /// row; in the latter case the receipt is already inserted.
        /// </summary>
        private static bool BankbookCmsRecvSave_Det(DataRow _dMainRow, int _iOcode)
        {
            string sQry;
            string sReturn = string.Empty;

          
            DataRow drCur = null;

            RecvPayTable tableMoney = new RecvPayTable(GVar.Db);
            // A copy of the zero-row receive schema from GetEmptyDataTable gives GetNewRow the
            // columns filled below.
            DataTable dtCur = GetEmptyDataTable().Copy();
            

            drCur = tableMoney.GetNewRow(dtCur);

            drCur["ocode"] = _iOcode;
            drCur["dealtype"] = 2;
            drCur["amount"] = _dMainRow["save"];
            drCur["dc"] = 0;
            drCur["total"] = _dMainRow["save"];
            drCur["fee"] = 0;
            drCur["savepoint"] = 0;
            drCur["usepoint"] = 0;
            drCur["ccode"] = _dMainRow["ccode"];
            drCur["dealdate"] = _dMainRow["dealdate"];
            drCur["bankbook_code"] = _dMainRow["bankbook_code"];
            drCur["charge_code"] = 0;
            drCur["dealidx"] = DBNull.Value;
            drCur["data_creator"] = 0;
            drCur["data_updater"] = 0;
            drCur["input_type"] = 80; // 연동계좌

            drCur["subcode"] = _dMainRow["bankbook_code"];
            drCur["submemo"] = _dMainRow["submemo"];
            drCur["gcode"] = 0;
            drCur["b_logcode"] = _dMainRow["code"];
            drCur["ret_pair_nidx"] = 0; //반품 페어값
            drCur["approvaltype"] = 0; //지출 근거
            drCur["changemoney"] = 0;
            drCur["userstype"] = ""; //업종

            // Balance after this deposit: the customer's current cur_recvbl minus the deposit
            // total. Example: 50000 owed and a 20000 deposit give 30000.
            drCur["cur_recvbl"] = GetRecvPayPrice(drCur["ccode"].ToString()) - (double)drCur["total"];

            if(m_bPointManage && ConvertToInt(_dMainRow["pt_index"].ToString()) == 1)
            {
                // Points are the deposit times pt_cash percent, rounded by Math.Round's default
                // round-half-to-even. Example: 20000 at 1.5 gives 300; 250 at 1 gives 2.5, which
                // rounds to 2.
                drCur["savepoint"] = System.Math.Round( ConvertToDouble(_dMainRow["save"].ToString()) * (ConvertToDouble(_dMainRow["pt_cash"].ToString())/100) );
            }

            if (!tableMoney.InsertRow_Biz(drCur, true, TableBase.BizMode.SALE, true))
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 입금실패, CMS계좌[" + _dMainRow["cmscode"].ToString().Replace("-","") + "]");
                return false;
            }
            else
            {
                //정상등록되면 bank_log 수정
                sReturn = drCur["nidx"].ToString();
                // The nidx value held in drCur after the insert becomes the bank_log linkcode.
                sQry = "UPDATE bank_log SET linkcode = " + sReturn + ", linktype = 1";
                sQry += ", data_updater = " + 0;
                sQry += " WHERE code = " + _dMainRow["code"].ToString();
                if(GVar.Db.ExecuteNonQuerySilent(sQry) > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Selects receive joined with its lookup tables under nidx = -1; callers use the result
        /// for its column layout.
        /// </summary>
        private static DataTable GetEmptyDataTable()
        {
            string sQry = string.Empty;

            sQry += " select ";
            sQry += " m.nidx, m.dealdate, ";
            sQry += " m.ocode, m.ccode, c.comp_alias, c.comp_name, ";
            sQry += " m.amount, m.total, m.dc, m.dealtype, ";
            sQry += " m.fee, m.subcode, m.submemo, ";
            sQry += " m.expiredate, m.charge_code, ";
            sQry += " e3.name as charge_name, m.remarks, ";
            sQry += " m.dealidx, m.input_type, ";
            sQry += " m.billnote_code, bi.code as billnote_name, ";
            sQry += " m.card_code, cc.name as card_name, ";
            sQry += " m.bankbook_code, bb.name as bank_name, ";
            sQry += " m.`savepoint`, ";
            sQry += " m.usepoint, ";
            sQry += " m.amount + m.dc + m.usepoint as oldtot, ";
            sQry += " m.usepoint - m.`savepoint` as oldpoint, ";
            sQry += " m.gcode, ct.const_name as const_name, ";
            sQry += " m.accountbook_code,";
            sQry += " m.data_creator, e2.name as data_creator_name, ";
            sQry += " m.data_updater, e3.name as data_updater_name, ";
            sQry += " m.data_updated, m.data_created,";
            sQry += " c.cur_arrear - c.cur_recvbl as cur_arrear, c.cur_recvbl - c.cur_arrear  as cur_recvbl, m.taxno, m.userstype, ";
            sQry += " m.b_logcode";
            sQry += " ,m.ret_pair_nidx, m.approvaltype, m.changemoney";
            sQry += " from receive AS m ";
            sQry += " inner join customers AS c on m.ccode = c.code ";
            sQry += " left join employees AS e1 on m.data_updater = e1.code ";
            sQry += " left join employees AS e2 on m.data_creator = e2.code ";
            sQry += " left join employees AS e3 on m.charge_code = e3.code ";
            sQry += " LEFT JOIN billnote AS bi ON m.billnote_code = bi.code ";
            sQry += " LEFT JOIN credit_card AS cc on m.card_code = cc.nidx ";
            sQry += " LEFT JOIN bankbook AS bb on m.bankbook_code = bb.nidx ";
            sQry += " LEFT JOIN constrt AS ct ON m.gcode = ct.code ";
            sQry += " where m.nidx = -1";

            return GVar.Db.GetDataTable(sQry, true, true);
        }

        /// <summary>
        /// Returns the customer's cur_recvbl, or 0 when no customer row exists. An empty code is
        /// looked up as -1, and int.Parse throws on any other non-integer code.
        /// </summary>
        private static double GetRecvPayPrice(string _code)
        {
            double dResult = 0;
            string sQry;
            DataTable dtCustomer;

            if (_code == "")
            {
                _code = "-1";
            }

            sQry = " SELECT a.cur_arrear, a.cur_recvbl FROM customers as a";
            sQry += " WHERE a.code = " + int.Parse(_code).ToString();

            dtCustomer = GVar.Db.GetDataTable(sQry, true, true);
            if (dtCustomer.Rows.Count > 0)
            {
                DataRow drCustomer = dtCustomer.Rows[0];
                dResult = double.Parse(drCustomer["cur_recvbl"].ToString());
            }
            else
            {
                dResult = 0;
            }

            return dResult;
        }

        /// <summary>
        /// Writes one parsed row for the account. Text fields go through CnvSQLData, while save,
        /// pay and the bankbook nidx are appended as their string forms.
        /// </summary>
        private static void InsertBankLog(DataRow _dr, string _bkname, string _acntnumber, string _bankbookcode)
        {
            string sQry = string.Empty;

            sQry = "INSERT INTO bank_log";
            sQry += " (bkname, number, dealdate, gubun, save, pay, bkorder, bankbook_code, data_created)";
            sQry += " VALUES ( ";
            sQry += "  '" + CnvSQLData(_bkname) + "'";
            sQry += ", '" + CnvSQLData(_acntnumber) + "'";
            sQry += ", '" + CnvSQLData(_dr["dealdate"].ToString()) + "'";
            sQry += ", '" + CnvSQLData(_dr["gubun"].ToString()) + "'";
            sQry += ", " + _dr["save"];
            sQry += ", " + _dr["pay"];
            sQry += ", '" + CnvSQLData(_dr["bkorder"].ToString()) + "'";
            sQry += ", " + _bankbookcode;
            sQry += ", NOW()";
            sQry += ")";

            GVar.Db.ExecuteNonQuery(sQry);
        }

        /// <summary>
        /// Builds the bank_log query. With _code set it filters on that code only; otherwise it
        /// filters on the bank names and hyphen-free account numbers from m_dtBankbook, or on the
        /// single name and number given, within a date range. Without _sDate the range runs from
        /// today plus m_iBfDayNum to today: an offset of -3 covers the last three days and today.
        /// </summary>
        private static string SelectBankLog(string _code = "", string _sBknames = "", string _sNumbers = ""
                                                     , string _sDate = "", string _eDate = "", bool bGubun = true
                                                     , bool bUseType = true, bool bRdoGubun = true)
        {
            string sQry = string.Empty;

            string sBknames = string.Empty;

            string sNumbers = string.Empty;

            string sDate = string.Empty;
            string eDate = string.Empty;

            if (_sDate == "")
            {
                DateTime _tmpSdate = DateTime.Today;
                _tmpSdate = _tmpSdate.AddDays(m_iBfDayNum);

                sDate = _tmpSdate.ToString("yyyy-MM-dd");
                _tmpSdate = DateTime.Today;

                eDate = _tmpSdate.ToString("yyyy-MM-dd");
            }
            else
            {
                sDate = CnvSQLData(_sDate);
                eDate = CnvSQLData(_eDate);
            }

                // Both lists are built with a trailing comma, which is trimmed below when they are
                // used.
                for (int i = 0; i < m_dtBankbook.Rows.Count; i++)
            {
                DataRow drBankbook = m_dtBankbook.Rows[i];

                sBknames += "'" + drBankbook["bkname"].ToString() + "',";
                sNumbers += "'" + drBankbook["acntnumber"].ToString() + "',";
            }

            if (_sBknames == "")
            {
                if (sBknames.Length > 0)
                {
                    sBknames = sBknames.Substring(0, sBknames.Length - 1);
                }
            }
            else
            {
                sBknames = "'" + _sBknames + "'";
            }

            if (_sNumbers == "")
            {
                if (sNumbers.Length > 0)
                {
                    sNumbers = sNumbers.Substring(0, sNumbers.Length - 1);
                }
            }
            else
            {
                sNumbers = "'" + _sNumbers + "'";
            }

            sQry = "SELECT a.code, a.bkname, a.number, a.dealdate, a.gubun";
            sQry += ", a.save, a.pay, a.bkorder, a.linkcode, a.linktype, '' AS chk";
            sQry += ", a.bankbook_code";
            sQry += ", '' AS cmscode";
            sQry += ", c.code AS bankcode";
            sQry += ", b.name AS submemo";
            sQry += " FROM bank_log AS a";
            sQry += " INNER JOIN bankbook AS b ON a.bankbook_code = b.nidx";
            sQry += " INNER JOIN bank AS c ON b.bankcode = c.code";
            sQry += " WHERE ";

            if (_code != "")
            {
                sQry += " a.code = " + _code;
            }
            else
            {
                sQry += " a.bkname in (" + sBknames + ")";
                // Hyphens are stripped on both sides, so numbers stored with or without hyphens
                // match.
                sQry += " AND REPLACE(a.number, '-', '') in (" + sNumbers.Replace("-","") + ")";
                sQry += " AND a.dealdate BETWEEN '" + sDate + "' AND '" + eDate + "'";
            }

            sQry += " ORDER BY a.dealdate, a.bkname, a.number, a.bkorder";

            return sQry;
        }

        /// <summary>
        /// Loads accounts with buse = 1 and autoyn = 0 for the office into m_dtBankbook, limited to
        /// bank codes 081 and 003 for the two listed user IDs and to 003 for everyone else.
        /// m_dtBankbook is cleared first, so after a query failure it stays null. Returns true only
        /// when at least one account was loaded.
        /// </summary>
        private static bool CmsCollect(DataRow _nRow)
        {
            m_dtBankbook = null;

            string sQry = string.Empty;

            sQry += "SELECT a.nidx, a.name, a.acntnumber, a.accountholder, pwd, bid ,bpwd, idnum , ipwd, part ";
            sQry += ", a.bankcode, b.name AS bkname";
            sQry += ", a.atype";
            sQry += " FROM bankbook AS a";
            sQry += " INNER JOIN bank AS b ON (a.bankcode = b.code)";
            sQry += " WHERE a.buse = 1";
            sQry += " AND a.ocode = " + _nRow["ocode"].ToString();
            sQry += " AND a.autoyn = 0";

            if(Program.G_USERID == "custuser01" || Program.G_USERID == "custuser02")
            {
                sQry += " AND a.bankcode IN ('081', '003')";
            }
            else
            {
                sQry += " AND a.bankcode = '003'";
            }

            sQry += " ORDER BY a.name, a.accountholder";

            
            try
            {
                m_dtBankbook = GVar.Db.GetDataTable(sQry, true, true);
            }
            catch(Exception err)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 쿼리오류" + err.Message);
                return false;
            }
            

            if (m_dtBankbook == null)
            {
                return false;
            }

            if (m_dtBankbook.Rows.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Errors are only printed, and m_dtOffice then keeps the table from the previous pass.
        /// </summary>
        private static void SetOffTable()
        {
            string sQry = string.Empty;

            sQry = "SELECT a.code AS ocode, a.comp_name FROM offices AS a WHERE a.hidden = 0 ORDER BY a.code";
            try
            {
                m_dtOffice = GVar.Db.GetDataTable(sQry, true, true);
            }
            catch(Exception err)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 쿼리오류" + err.Message);
            }
        }

        /// <summary>
        /// Builds the request as a flat series of XML elements with no root. With bBackUpUse set,
        /// each decrypted secret is replaced by six asterisks when it is non-empty and left empty
        /// otherwise, so the backup log never carries its value.
        /// </summary>
        private static string CreateSendXML(DataRow dr, bool bBackUpUse = false)
        {
            string sTmpXML = string.Empty;

            sTmpXML = "";
            sTmpXML += "<sCode>102</sCode>";			//작업코드
            sTmpXML += "<sName>내역조회</sName>"+ "";	//작업명
            // The bank code passes through an integer, which drops leading zeros (003 becomes 3);
            // then every '88' in the digits becomes '26'.
            sTmpXML += "<bCode>"+Program.ConvertToInt(dr["bankcode"]).ToString().Replace("88","26")+"</bCode>";	    //은행코드
            sTmpXML += "<bType>B</bType>";			    //업무구분 A:이체, Z:가상계좌조회, B:계좌조회, C:가상계좌생성
            sTmpXML += "<bName>" + dr["bkname"] + "</bName>";	//은행명
            sTmpXML += "<Idx>01</Idx>";                      //은행 Index

            sTmpXML += "<aNumber>"+dr["acntnumber"].ToString().Replace("-","")+"</aNumber>";         //계좌번호

            // Part '0' sends the account password and an empty certificate password; any other
            // part sends the reverse.
            if(dr["part"].ToString() == "0")
            {//일반계좌만 사용가능
              if (!bBackUpUse) {
                sTmpXML += "<aPwd>" + MjLib.Crypto.DecryptAES128(dr["pwd"].ToString(), GVar.CRYPT_KEY)+"</aPwd>";          //계좌비밀번호
              }
              else {
                if (MjLib.Crypto.DecryptAES128(dr["pwd"].ToString(), GVar.CRYPT_KEY) != "") {
                  sTmpXML += "<aPwd>******</aPwd>";
                }
                else {
                  sTmpXML += "<aPwd></aPwd>";
                }
              }
            }
            else
            {
              sTmpXML += "<aPwd></aPwd>"+"";          //은행특정납부형태에서 사용
            }
            
            sTmpXML += "<aType>"+dr["atype"]+"</aType>";             //계좌종류 Y:예금, S:적금, H:대출계좌
            sTmpXML += "<aName>"+dr["bkname"]+"</aName>";            //은행명

            sTmpXML += "<aOwner>"+dr["accountholder"]+"</aOwner>";   //예금주
            if (!bBackUpUse) {
              sTmpXML += "<uIDNum>" + MjLib.Crypto.DecryptAES128(dr["idnum"].ToString(), GVar.CRYPT_KEY) + "</uIDNum>";        //주민등록번호
            }
            else {
              if (MjLib.Crypto.DecryptAES128(dr["idnum"].ToString(), GVar.CRYPT_KEY) != "") {
                sTmpXML += "<uIDNum>******</uIDNum>";        //주민등록번호
              }
              else {
                sTmpXML += "<uIDNum></uIDNum>";        //주민등록번호
              }
            }

            sTmpXML += "<abID>"+dr["bid"]+"</abID>";               //공인아이디
            if (!bBackUpUse) {
              sTmpXML += "<abPwd>" + MjLib.Crypto.DecryptAES128(dr["bpwd"].ToString(), GVar.CRYPT_KEY) + "</abPwd>";             //공인비밀번호
            }
            else {
              if (MjLib.Crypto.DecryptAES128(dr["bpwd"].ToString(), GVar.CRYPT_KEY) != "") {
                sTmpXML += "<abPwd>******</abPwd>";             //공인비밀번호
              }
              else {
                sTmpXML += "<abPwd></abPwd>";             //공인비밀번호
              }
            }

            sTmpXML += "<abCert></abCert>";   //공인인증서

            if(dr["part"].ToString() == "0")
            {//일반계좌
              sTmpXML += "<abCertPass></abCertPass>";          //공인인증서 비밀번호
            }
            else
            {
              if (!bBackUpUse) {
                sTmpXML += "<abCertPass>" + MjLib.Crypto.DecryptAES128(dr["ipwd"].ToString(), GVar.CRYPT_KEY) + "</abCertPass>";          //공인인증서 비밀번호
              }
              else {
                if (MjLib.Crypto.DecryptAES128(dr["ipwd"].ToString(), GVar.CRYPT_KEY) != "") {
                  sTmpXML += "<abCertPass>******</abCertPass>";          //공인인증서 비밀번호
                }
                else {
                  sTmpXML += "<abCertPass></abCertPass>";          //공인인증서 비밀번호
                }
              }
            }
        
            // The date range uses the same offset as SelectBankLog's default window, formatted as
            // yyyyMMdd.
            DateTime today = DateTime.Today;
            today = today.AddDays(m_iBfDayNum);
               
            sTmpXML += "<sStartDate>"+today.ToString("yyyy-MM-dd").Replace("-","")+"</sStartDate>";       //시작일
            today = DateTime.Today;
            sTmpXML += "<sEndDate>"+today.ToString("yyyy-MM-dd").Replace("-","")+"</sEndDate>";       //종료일
            sTmpXML += "<fSkipOutput>0</fSkipOutput>";    //출금패스  0이 패스하지 않고 입금 출금 다 가져옴
            sTmpXML += "<fSkipInput>0</fSkipInput>";      //입금패스  1이 패스
            sTmpXML += "<ADDITION1>1</ADDITION1>";
            sTmpXML += "<projCode>ralnetia</projCode>";
            sTmpXML += string.Format("<userID>{0}</userID>", Program.G_USERID);

            return sTmpXML;
        }

        /// <summary>
        /// Returns 0 for null, empty or unparsable text. Parsing uses the current culture, and the
        /// caller strips thousands separators first.
        /// </summary>
        private static double ConvertToDouble(string _value)
        {
            double dReturn = 0;

            if (_value == null || _value == string.Empty)
            {
                dReturn = 0;
                return dReturn;
            }

            if (!double.TryParse(_value, out dReturn))
            {
                dReturn = 0;
            }

            return dReturn;
        }

        /// <summary>
        /// Order matters: every '&amp;' is removed before the &amp;lt; and &amp;gt; escapes are
        /// added, so the new entities survive. Example: '&lt;Gubun&gt;A&lt;B&lt;/Gubun&gt;' becomes
        /// '&lt;Gubun&gt;A&amp;lt;B&lt;/Gubun&gt;'. Each escaped value is replaced wherever it
        /// occurs in the whole string.
        /// </summary>
        private static string ReplaceSpecialChar(string sXML)
        {
            string myString = sXML;

            myString = myString.Replace("<주>", "(주)");
            myString = myString.Replace("&", "");

            int startpos = 0;
            int endpos = 0;
            
            string find_str = string.Empty;
            string replace_str = string.Empty;
            bool bReplase = false;

            startpos = 0;
            endpos = 0;
            while (true)
            {
                bReplase = false;

                // The search starts one character past the previous match so the loop advances; it
                // ends when no further <Gubun> is found.
                startpos = myString.IndexOf("<Gubun>",startpos+1);

                if(startpos == -1)
                {
                    break;
                }

                endpos = myString.IndexOf("</Gubun>",startpos+1);

                find_str = myString.Substring(startpos+7, endpos-startpos-7);
                replace_str = find_str;

                if (find_str != "" && find_str.Contains("<"))
                {
                    replace_str = find_str.Replace("<", "&lt;");
                    bReplase = true;
                }

                if (replace_str != "" && find_str.Contains(">"))
                {
                    replace_str = replace_str.Replace(">", "&gt;");
                    bReplase = true;
                }

                if (bReplase == true)
                {
                    myString = myString.Replace(find_str, replace_str);
                }
            }

            return myString;
        }

        /// <summary>
        /// Cuts the text at the first NUL after position 0, then doubles single quotes and
        /// backslashes for use inside quoted SQL literals. Example: it's becomes it''s, and a\b
        /// becomes a\\b.
        /// </summary>
        private static string CnvSQLData(string _sData)
        {
            string strTemp = _sData;
            if (strTemp.IndexOf('\0') > 0)
            {
                strTemp = strTemp.Substring(0, strTemp.IndexOf('\0'));
            }
            strTemp = strTemp.Replace("'", "''");
            strTemp = strTemp.Replace("\\", "\\\\");

            return strTemp;
        }

        /// <summary>
        /// Returns the parsed integer, 1 for 'True', and 0 for null, empty, 'False' or any other
        /// unparsable text, since int.TryParse writes 0 on failure.
        /// </summary>
        private static int ConvertToInt(string _value)
        {
            int iReturn = 0;

            if (_value == null || _value == string.Empty)
            {
                iReturn = 0;
                return iReturn;
            }

            if (!int.TryParse(_value, out iReturn))
            {
                if (_value == "True")
                {
                    iReturn = 1;
                }
                else if (_value == "False")
                {
                    iReturn = 0;
                }
            }

            return iReturn;
        }
    }
}
