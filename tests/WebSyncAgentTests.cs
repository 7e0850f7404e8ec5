/*
 * Tests how IEInstanceHelper lists and opens Internet Explorer addresses through the shell window
 * stubs, and how the notice texts and page-list XML are built. Each IE test starts with every
 * shell window closed and AssociationActivationMode set to 1 in the registry. The text test sets
 * STUB_UI_LANGID to choose the UI language.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SHDocVw;
using WebSyncAgent;
using Xunit;

public class IEInstanceHelperTests
{
    private const string MainKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main";

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test in the
    /// class.
    /// </summary>
    public IEInstanceHelperTests()
    {
        new ShellWindowsClass();
        ShellWindowsClass.CloseAll();
        Registry.SetValue(MainKey, "AssociationActivationMode", 1, RegistryValueKind.DWord);
    }

    [Fact]
    public void ListGivesEveryIEAddressButNotFileExplorerWindows()
    {
        ShellWindowsClass.OpenFileExplorer(@"C:\Windows");
        IEInstanceHelper.open_ie_address("http://a.example/");
        IEInstanceHelper.open_ie_address("http://b.example/");
        ShellWindowsClass.OpenFileExplorer(@"C:\Users");

        Assert.Equal(new[] { "http://a.example/", "http://b.example/" }, IEInstanceHelper.get_desktop_ie_address_List());
    }

    [Fact]
    public void OpenStartsIEThenOpensTabsThenBringsAnOpenTabForward()
    {
        Assert.True(IEInstanceHelper.open_ie_address("http://a.example/"));
        // After IE has been started, the registry value must be back at 1.
        Assert.Equal(1, Registry.GetValue(MainKey, "AssociationActivationMode", null));
        Assert.True(IEInstanceHelper.open_ie_address("http://b.example/"));
        Assert.True(IEInstanceHelper.open_ie_address("http://a.example/"));

        List<InternetExplorerClass> tabs = new List<InternetExplorerClass>();
        foreach (InternetExplorerClass ie in new ShellWindowsClass())
        {
            tabs.Add(ie);
        }
        Assert.Equal(2, tabs.Count);
        // Both tabs share one window handle, so the second address opened as a tab in the first
        // window rather than in a new one.
        Assert.Equal(tabs[0].HWND, tabs[1].HWND);
        // Opening a's address again selected its existing tab and made it visible, without adding
        // a third tab.
        Assert.True(tabs[0].Visible && tabs[0].Selected && !tabs[1].Selected);
        Assert.Equal(1, Registry.GetValue(MainKey, "AssociationActivationMode", null));
    }
}

public class WebSyncAgentTextTests
{
    [Fact]
    public void NoticeTextsFollowTheUILanguage()
    {
        try
        {
            Environment.SetEnvironmentVariable("STUB_UI_LANGID", "0407");
            cls_lan_string german = new cls_lang().m_lan_str;
            Assert.Equal("Zuletzt betrachtete Android-Webseite", german.ToastHeadingText);
            Assert.Equal("Zum Öffnen dieser Webseite berühren", german.ToastBodyWrapText);

            Environment.SetEnvironmentVariable("STUB_UI_LANGID", "0C0A");
            Assert.Equal("Tocar para abrir esta página Web", new cls_lang().m_lan_str.ToastBodyWrapText);

            Environment.SetEnvironmentVariable("STUB_UI_LANGID", "0413");
            // This language ID gets the English text.
            Assert.Equal("Touch to open this web page", new cls_lang().m_lan_str.ToastBodyWrapText);
        }
        finally
        {
            // Clearing the variable in finally keeps the chosen language from leaking into other
            // tests, even when an assert fails.
            Environment.SetEnvironmentVariable("STUB_UI_LANGID", null);
        }
    }

    [Fact]
    public void PageListXmlFlagsTheFocusAddressAndEscapesAddresses()
    {
        IEPageInfo pages = new IEPageInfo { "http://a.example/?x=1&y=\"2\"", "http://b.example/" };
        // No FocusAddress is set yet, so ToString writes an empty WebPages element even though the
        // collection holds two addresses.
        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<WebPages />\r\n", pages.ToString());

        pages.FocusAddress = "http://b.example/";
        // The & and " in the address are escaped as &amp; and &quot;. focus is 1 only for the
        // entry equal to FocusAddress and 0 for the others.
        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<WebPages>\r\n"
            + "<WebPage url=\"http://a.example/?x=1&amp;y=&quot;2&quot;\" focus=\"0\" />\r\n"
            + "<WebPage url=\"http://b.example/\" focus=\"1\" />\r\n</WebPages>\r\n", pages.ToString());
    }

    [Fact]
    public void AcpiHelperNeverReportsAChangeToAndroid()
    {
        bool androidOn;
        // The helper returns false and also sets the out flag to false.
        Assert.False(TRIO_ACPIHelper.IsChangedToAndriod(out androidOn));
        Assert.False(androidOn);
    }
}
