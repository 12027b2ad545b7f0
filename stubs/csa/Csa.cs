// Stand-in for csa.exe, the bank vendor's inquiry module, which signs in to the banks and cannot be had here.
// It answers the request Junmun.txt beside it from a plain ledger file, ledger.txt, also beside it:
//   account|<account number>|<account password>
//   <account number>|<date yyyyMMdd>|<order of the day>|<depositor text>|<deposit>|<withdrawal>|<CMS code>
// Lines starting with # are comments; dashes in account numbers are ignored.
// Success: "1", then one line <TABLE><ROW>...</ROW></TABLE> with the account's rows from sStartDate to sEndDate.
// Failure: "0", the code and the message; an unknown account or a wrong password gives -1200.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Csa
{
    public static class Program
    {
        public static void Main()
        {
            string sDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.Replace('\\', '/'));
            Dictionary<string, string> request = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(sDir, "Junmun.txt"), Encoding.Default), @"<(\w+)>(.*?)</\1>"))
            {
                request[m.Groups[1].Value] = m.Groups[2].Value;
            }
            File.WriteAllText(Path.Combine(sDir, "result.txt"), Answer(request, Path.Combine(sDir, "ledger.txt")), Encoding.Default);
        }

        private static string Answer(Dictionary<string, string> _request, string _sLedger)
        {
            string sAccount = _request["aNumber"];
            string sPassword = null;
            StringBuilder sb = new StringBuilder("<TABLE>");
            IEnumerable<string[]> lines = File.Exists(_sLedger) ? File.ReadAllLines(_sLedger, Encoding.Default)
                .Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('|')) : new string[0][];

            foreach (string[] f in lines)
            {
                if (f[0] == "account" && f[1].Replace("-", "") == sAccount)
                {
                    sPassword = f[2];
                }
            }
            if (sPassword == null || sPassword != _request["aPwd"])
            {
                return "0\r\n-1200\r\n" + (sPassword == null ? "등록되지 않은 계좌입니다." : "계좌 비밀번호가 맞지 않습니다.") + "\r\n";
            }

            foreach (string[] f in lines.Where(f => f[0] != "account" && f[0].Replace("-", "") == sAccount
                                                    && string.CompareOrdinal(f[1], _request["sStartDate"]) >= 0
                                                    && string.CompareOrdinal(f[1], _request["sEndDate"]) <= 0).OrderBy(f => f[1]))
            {
                sb.Append("<ROW><Date>" + f[1] + "</Date><Order>" + f[2] + "</Order><Gubun>" + f[3] + "</Gubun><Save>" + f[4]
                          + "</Save><Pay>" + f[5] + "</Pay><Addition2>" + f[6] + "</Addition2></ROW>");
            }
            return "1\r\n" + sb + "</TABLE>\r\n";
        }
    }
}
