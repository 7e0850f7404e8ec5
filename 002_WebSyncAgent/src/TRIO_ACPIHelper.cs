/*
 * IsChangedToAndriod always returns false and sets androidOn to false; ParseMethodStr turns a
 * string into an int by writing its bytes as hex digits.
 */
using System.Text;
using Microsoft.Win32;
using System.Management;

namespace WebSyncAgent
{
    public class TRIO_ACPIHelper
    {
        
        public static bool IsChangedToAndriod(out bool androidOn)
        {
            androidOn = false;
            return false;

        }

        /// <summary>
        /// Each byte in the default encoding becomes two hex digits, so "AB" gives bytes 0x41 0x42,
        /// then "4142", then 16706. Five or more bytes exceed an int and int.Parse throws. An empty
        /// string gives "" and throws as well.
        /// </summary>
        private static int ParseMethodStr(string szMethod)
        {
            byte[] bytes = Encoding.Default.GetBytes(szMethod);
            string hexText = "";
            foreach (byte b in bytes)
            {
                hexText = hexText + string.Format("{0:X2}", b);
            }

            return int.Parse(hexText, System.Globalization.NumberStyles.HexNumber);
        }
        
    }
}
