// Stand-in for Internet Explorer, the shell's window list (SHDocVw) and UI Automation, which these
// machines lack. Each InternetExplorer object is one IE tab or one File Explorer window, listed by
// ShellWindows in the order they opened; the tabs of one IE frame share its HWND. UI Automation
// shows a frame's tabs as TabItem elements named by their addresses (no page is rendered, so there
// are no titles) and records which tab of the frame is selected.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SHDocVw
{
    public interface InternetExplorer
    {
        string FullName { get; }

        string LocationURL { get; }

        int HWND { get; }

        bool Visible { get; set; }

        void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
    }

    public interface ShellWindows : IEnumerable
    {
        int Count { get; }

        object Item(object index);
    }

    public class ShellWindowsClass : ShellWindows
    {
        internal static readonly List<InternetExplorerClass> windows = new List<InternetExplorerClass>();

        static ShellWindowsClass()
        {
            // Internet Explorer's installation holds this key.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main").Close();
        }

        public int Count
        {
            get { return windows.Count; }
        }

        public object Item(object index)
        {
            return windows[Convert.ToInt32(index)];
        }

        public IEnumerator GetEnumerator()
        {
            return windows.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Opens a File Explorer window on a folder.
        /// </summary>
        public static void OpenFileExplorer(string folder)
        {
            windows.Add(new InternetExplorerClass(@"C:\Windows\explorer.exe", folder));
        }

        /// <summary>
        /// Closes every window, leaving an empty desktop.
        /// </summary>
        public static void CloseAll()
        {
            windows.Clear();
        }
    }

    public class InternetExplorerClass : InternetExplorer
    {
        private const int navOpenInNewTab = 0x0800;
        private static int lastHwnd;

        /// <summary>
        /// Opens a new IE frame with one empty tab; it stays hidden until Visible is set.
        /// </summary>
        public InternetExplorerClass()
            : this(@"C:\Program Files\Internet Explorer\iexplore.exe", string.Empty)
        {
            ShellWindowsClass.windows.Add(this);
        }

        internal InternetExplorerClass(string fullName, string url)
            : this(fullName, url, ++lastHwnd)
        {
        }

        private InternetExplorerClass(string fullName, string url, int hwnd)
        {
            FullName = fullName;
            LocationURL = url;
            HWND = hwnd;
            Selected = true;
        }

        public string FullName { get; private set; }

        public string LocationURL { get; private set; }

        public int HWND { get; private set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Whether this tab is the selected one of its frame.
        /// </summary>
        public bool Selected { get; private set; }

        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            if (Flags == Type.Missing || (Convert.ToInt32(Flags) & navOpenInNewTab) == 0)
            {
                LocationURL = (string)URL;
                return;
            }
            InternetExplorerClass tab = new InternetExplorerClass(FullName, (string)URL, HWND);
            ShellWindowsClass.windows.Add(tab);
            tab.Select();
        }

        internal void Select()
        {
            foreach (InternetExplorerClass window in ShellWindowsClass.windows)
            {
                if (window.HWND == HWND)
                {
                    window.Selected = window == this;
                }
            }
        }
    }
}

namespace System.Windows.Automation
{
    public enum TreeScope
    {
        Element = 0x1,
        Children = 0x2,
        Descendants = 0x4
    }

    public class AutomationProperty
    {
    }

    public class AutomationPattern
    {
    }

    public class ControlType
    {
        public static readonly ControlType TabItem = new ControlType();
    }

    public abstract class Condition
    {
        internal abstract bool Matches(AutomationElement element);
    }

    public class PropertyCondition : Condition
    {
        private readonly AutomationProperty property;
        private readonly object value;

        public PropertyCondition(AutomationProperty property, object value)
        {
            this.property = property;
            this.value = value;
        }

        internal override bool Matches(AutomationElement element)
        {
            return Equals(element.GetPropertyValue(property), value);
        }
    }

    public class AndCondition : Condition
    {
        private readonly Condition[] conditions;

        public AndCondition(params Condition[] conditions)
        {
            this.conditions = conditions;
        }

        internal override bool Matches(AutomationElement element)
        {
            return Array.TrueForAll(conditions, condition => condition.Matches(element));
        }
    }

    public class SelectionItemPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        private readonly SHDocVw.InternetExplorerClass tab;

        internal SelectionItemPattern(SHDocVw.InternetExplorerClass tab)
        {
            this.tab = tab;
        }

        public void Select()
        {
            tab.Select();
        }
    }

    /// <summary>
    /// An IE frame window, whose descendants are its tabs, or one of those tabs.
    /// </summary>
    public class AutomationElement
    {
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty();
        public static readonly AutomationProperty NameProperty = new AutomationProperty();
        private readonly int hwnd;
        private readonly SHDocVw.InternetExplorerClass tab;

        private AutomationElement(int hwnd, SHDocVw.InternetExplorerClass tab)
        {
            this.hwnd = hwnd;
            this.tab = tab;
        }

        public static AutomationElement FromHandle(IntPtr hwnd)
        {
            return new AutomationElement(hwnd.ToInt32(), null);
        }

        public AutomationElement FindFirst(TreeScope scope, Condition condition)
        {
            foreach (SHDocVw.InternetExplorerClass window in SHDocVw.ShellWindowsClass.windows)
            {
                if (tab == null && window.HWND == hwnd)
                {
                    AutomationElement element = new AutomationElement(hwnd, window);
                    if (condition.Matches(element))
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        public object GetCurrentPattern(AutomationPattern pattern)
        {
            if (tab == null || pattern != SelectionItemPattern.Pattern)
            {
                throw new InvalidOperationException("The element does not support this pattern.");
            }
            return new SelectionItemPattern(tab);
        }

        internal object GetPropertyValue(AutomationProperty property)
        {
            if (property == ControlTypeProperty)
            {
                return tab == null ? null : ControlType.TabItem;
            }
            return tab == null ? string.Empty : tab.LocationURL;
        }
    }
}
