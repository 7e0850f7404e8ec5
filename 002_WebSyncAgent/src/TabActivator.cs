using System;
using System.Windows.Automation;

namespace WebSyncAgent
{
    /// <summary>
    /// Brings forward a tab of an Internet Explorer frame window through UI Automation, which shows
    /// the frame's tabs as TabItem elements that can be selected.
    /// </summary>
    public class TabActivator
    {
        private IntPtr _hwnd;

        public TabActivator(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        /// <summary>
        /// Selects the tab that shows url; throws when the frame has no such tab.
        /// </summary>
        public void ActivateByTabsUrl(string url)
        {
            AutomationElement tab = AutomationElement.FromHandle(_hwnd).FindFirst(TreeScope.Descendants,
                new AndCondition(
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem),
                    new PropertyCondition(AutomationElement.NameProperty, url)));
            if (tab == null)
            {
                throw new InvalidOperationException(string.Format("No tab of the window shows {0}", url));
            }
            ((SelectionItemPattern)tab.GetCurrentPattern(SelectionItemPattern.Pattern)).Select();
        }
    }
}
