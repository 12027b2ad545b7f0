using System;

namespace EvroRix
{
    public static class GVar
    {
        public static DbMySql Db = null;
        public static LogGlobal logGlobal = new LogGlobal();

        // AES-128 key of the encrypted bankbook values (pwd, idnum, bpwd, ipwd); also their IV
        public const string CRYPT_KEY = "EvroRixCmsCrypt1";
    }

    public class LogGlobal
    {
        public void WriteLineConsole(string _sText)
        {
            Console.WriteLine(_sText);
        }
    }
}
