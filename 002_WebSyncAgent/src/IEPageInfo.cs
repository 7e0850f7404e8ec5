/*
 * Holds a list of page addresses and renders it as an XML document through ToString, using
 * FocusAddress to mark one page as focused. Each address becomes a "WebPage" element inside a
 * "WebPages" root, with focus="1" where it equals FocusAddress and focus="0" otherwise.
 */
using System.Collections.Generic;
using System.Text;

namespace WebSyncAgent
{
    public class IEPageInfo : List<string>
    {
        /// <summary>
        /// Serves as the child element name and, with "s" appended, as the root element name.
        /// </summary>
        private static readonly string _rootHeader = "WebPage";    

        /// <summary>
        /// 聚焦窗口页面地址
        /// </summary>
        private string _focusAddress = string.Empty;
        public string FocusAddress
        {
            get { return _focusAddress; }
            set { _focusAddress = value; }
        }

        public IEPageInfo()
        {
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
            // When no focus address is set, the output is an empty root element even if the list
            // holds addresses.
            if (string.IsNullOrEmpty(_focusAddress))
            {
                builder.AppendFormat("<{0}s />\r\n", _rootHeader);
            }
            else
            {
                builder.AppendFormat("<{0}s>\r\n", _rootHeader);
                foreach (string addr in this)
                {
                    // This is an exact string comparison, so every duplicate of the focus address
                    // gets focus="1".
                    if (FocusAddress == addr)
                    {
                        builder.AppendFormat("<{0} url=\"{1}\" focus=\"{2}\" />\r\n"
                            , _rootHeader, xmlEncode(addr), "1");
                    }
                    else
                    {
                        builder.AppendFormat("<{0} url=\"{1}\" focus=\"{2}\" />\r\n"
                            , _rootHeader, xmlEncode(addr), "0");
                    }
                }
                builder.AppendFormat("</{0}s>\r\n", _rootHeader);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A null address would throw here.
        /// </summary>
        private string xmlEncode(string originalAddress)
        {
            // Ampersands must be escaped first; if this ran after the other replacements, the "&"
            // inside "&quot;", "&lt;" and the rest would be escaped again, giving "&amp;quot;".
            string afterEncodeStr = originalAddress.Replace("&", "&amp;");
            afterEncodeStr = afterEncodeStr.Replace("\"", "&quot;");
            afterEncodeStr = afterEncodeStr.Replace("<", "&lt;");
            afterEncodeStr = afterEncodeStr.Replace(">", "&gt;");
            afterEncodeStr = afterEncodeStr.Replace("'", "&apos;");
            return afterEncodeStr;
        }
    }
}
