/*
 * Picks the localized heading and body text of a toast from the user's default UI language. The
 * constructor reads the language id through kernel32, turns it into a four-digit lowercase hex
 * key, and lets set_lang_string fill a cls_lan_string with matching text. Keys without a case get
 * the English strings. Any exception in the constructor falls back to key "0400", which is also
 * English.
 */
using System;
using System.Windows;

namespace WebSyncAgent
{
    public class cls_lang
    {
        /// <summary>
        /// The Windows call returns the user's UI language id (a LANGID) as an int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetUserDefaultUILanguage")]

        public static extern int GetUserDefaultUILanguage();

        public string m_lanID = "0400";
        public cls_lan_string m_lan_str;

        public cls_lang()
        {
            try
            {
                m_lan_str = new cls_lan_string();

                // "x8" pads to eight lowercase hex digits, and Substring(4, 4) keeps the low four:
                // 0x0409 becomes "00000409" and then "0409", and 0x0C09 becomes "0c09". This
                // matches the lowercase case labels.
                string lan = GetUserDefaultUILanguage().ToString("x8").Substring(4, 4);
                set_lang_string(lan);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write("Error: cls_lang() - {0}", ex.StackTrace);

                // The key "0400" selects the English text, the same as the default branch.
                set_lang_string("0400");
            }
        }

        /// <summary>
        /// Every branch sets both strings, so the defaults in cls_lan_string never reach a caller
        /// after construction. Several ids share one text, and any id without its own case, such as
        /// an uppercase key, falls through to default.
        /// </summary>
        private void set_lang_string(string p_ID)
        {
            switch (p_ID)
            {

                case "0400":
                    m_lan_str.ToastHeadingText = "Last Android web page viewed";
                    m_lan_str.ToastBodyWrapText = "Touch to open this web page";
                    break;

                case "0409":
                    m_lan_str.ToastHeadingText = "Last Android web page viewed";
                    m_lan_str.ToastBodyWrapText = "Touch to open this web page";
                    break;
                case "0c09":
                    m_lan_str.ToastHeadingText = "Last Android web page viewed";
                    m_lan_str.ToastBodyWrapText = "Touch to open this web page";
                    break;
                case "1009":
                    m_lan_str.ToastHeadingText = "Last Android web page viewed";
                    m_lan_str.ToastBodyWrapText = "Touch to open this web page";
                    break;

                case "0404":
                    m_lan_str.ToastHeadingText = "最近瀏覽的 Android 網頁";
                    m_lan_str.ToastBodyWrapText = "輕觸開啟此網頁";
                    break;

                case "0804":  //Simplified Chinese
                    m_lan_str.ToastHeadingText = "最近浏览的 Android 网页";
                    m_lan_str.ToastBodyWrapText = "轻触开启此网页";
                    break;

                case "040c":  //france
                    m_lan_str.ToastHeadingText = "Dernière page visitée sur Android";
                    m_lan_str.ToastBodyWrapText = "Appuyez pour ouvrir cette page";
                    break;

                case "0407":  //Germany
                    m_lan_str.ToastHeadingText = "Zuletzt betrachtete Android-Webseite";
                    m_lan_str.ToastBodyWrapText = "Zum Öffnen dieser Webseite berühren";
                    break;

                case "0c0a":  //Spain
                    m_lan_str.ToastHeadingText = "Última página Web de Android vista";
                    m_lan_str.ToastBodyWrapText = "Tocar para abrir esta página Web";
                    break;

                // Stacked labels let both ids share the Portuguese text.
                case "0416":  //Brazil
                case "0816":  //port
                    m_lan_str.ToastHeadingText = "Última página Web vista no Android";
                    m_lan_str.ToastBodyWrapText = "Toque para abrir esta página Web";
                    break;

                case "0412":  //Korea
                    m_lan_str.ToastHeadingText = "마지막에 본 Android 웹페이지";
                    m_lan_str.ToastBodyWrapText = "터치하여 웹페이지 열기";
                    break;

                case "0411":  //Japans
                    m_lan_str.ToastHeadingText = "Android環境で最後に閲覧したWebページ";
                    m_lan_str.ToastBodyWrapText = "このWebページを開くには、タッチしてください。";
                    break;

                case "0410":  //Italy
                    m_lan_str.ToastHeadingText = "Ultima pagina web visualizzata su Android";
                    m_lan_str.ToastBodyWrapText = "Tocca per aprire questa pagina web";
                    break;

                case "0419":  //Russia
                    m_lan_str.ToastHeadingText = "Последняя просмотренная веб-страница в Android";
                    m_lan_str.ToastBodyWrapText = "Нажмите для открытия этой веб-страницы";
                    break;

                // These three ids share one Arabic text.
                case "0401":  //Arab
                case "2001":  //Oman
                case "0c01":  //Egypt
                    m_lan_str.ToastHeadingText = "آخر صفحة ويب تمت مشاهدتها علىAndroid";
                    m_lan_str.ToastBodyWrapText = "المس لفتح صفحة الويب هذه";
                    break;

                default:
                    m_lan_str.ToastHeadingText = "Last Android web page viewed";
                    m_lan_str.ToastBodyWrapText = "Touch to open this web page";
                    break;
            }
        }
    }

    /// <summary>
    /// Holds the two toast strings; cls_lang creates one and overwrites both values in its
    /// constructor.
    /// </summary>
    public class cls_lan_string
    {

        private string _toastHeadingText = "Last Web page on";
        public string ToastHeadingText
        {
            get
            {
                return _toastHeadingText;
            }
            set
            {
                // Assigning the same value again changes nothing, and the setter has no other
                // effect.
                if (_toastHeadingText != value)
                {
                    _toastHeadingText = value;
                }
            }
        }

        private string _toastBodyWrapText = "android is here";
        public string ToastBodyWrapText
        {
            get
            {
                return _toastBodyWrapText;
            }
            set
            {
                // As with ToastHeadingText, only a different value is stored.
                if (_toastBodyWrapText != value)
                {
                    _toastBodyWrapText = value;
                }
            }
        }


    }
}
