/*
 * Starts the collector. It reads the user id and the MainDb connection string from the app config,
 * opens the shared database into GVar.Db, and runs CmsAutoMain.CmsAutoStart. The exit code is 1
 * when the connection fails and 0 once the start call returns.
 */
using System;
using System.Configuration;

namespace EvroRix
{
    public static class Program
    {
        public static string G_USERID = string.Empty;

        [STAThread]
        public static int Main()
        {
            G_USERID = ConfigurationManager.AppSettings["UserId"] ?? string.Empty;

            if (!OpenMainDb(ConfigurationManager.ConnectionStrings["MainDb"].ConnectionString))
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " DB 연결 실패");
                return 1;
            }

            CmsAutoMain.CmsAutoStart();
            return 0;
        }

        public static bool OpenMainDb(string _sConnectionString)
        {
            GVar.Db = new DbMySql(_sConnectionString);
            return GVar.Db.Open();
        }

        public static void CloseMainDb()
        {
            if (GVar.Db != null)
            {
                GVar.Db.Close();
            }
        }

        public static int ConvertToInt(object _value)
        {
            int iReturn;
            // A failed parse leaves iReturn at 0, so null, "" and "12.5" all give 0.
            int.TryParse(Convert.ToString(_value), out iReturn);
            return iReturn;
        }
    }
}
