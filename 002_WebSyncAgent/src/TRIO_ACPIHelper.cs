using System.Text;
using Microsoft.Win32;
using System.Management;

namespace WebSyncAgent
{
    public class TRIO_ACPIHelper
    {
        
        /// <summary>
        /// Always returns false and always sets androidOn to false.
        /// </summary>
        public static bool IsChangedToAndriod(out bool androidOn)
        {
            bool bRet = false;
            androidOn = false;
            return bRet;

        }

        private static int ParserMethodStr(string szMethod)
        {
            byte[] bResult = Encoding.Default.GetBytes(szMethod);
            string ss = "";
            foreach (byte bb in bResult)
            {
                ss = ss + string.Format("{0:X2}", bb);
            }

            // For ASCII text, "AB" gives "4142", so 16706; more than four bytes overflows and
            // throws.
            return int.Parse(ss, System.Globalization.NumberStyles.HexNumber);
        }
        
    }
}
