using System;

namespace installZENDADOR
{
    class Program
    {
        [STAThread]
        static int Main(string[] Args)
        {
            try
            {
                // Args: the log file, then the start of the line that holds the result.
                string result = new iniReader(Args[0]).getResult(Args[1]);
                Console.Write(result);
                return Convert.ToInt32(result);
            }
            catch (Exception ee)
            {
                Console.Write(ee.Message + ee.Source + ee.StackTrace);
                return 259;
            }
        }
    }
}
