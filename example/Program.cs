/*
 * Runs the three parts in turn and prints what each call returns. It advises a visibility notifier
 * and raises launcher and monitor changes through AppVisibility's static setters. It then opens IE
 * addresses, lists the shell windows and prints the cls_lang, IEPageInfo and TRIO_ACPIHelper
 * results. Last it lays out two phone folders under a temp root, copies files both ways with
 * WPDQuickAccessor, lists the portable devices and drives a MessageQueue.
 */
using System;
using System.IO;
using AppVisibilityNotifyLib;
using GeminiSyncFrame.PortableDevices;
using Microsoft.Win32;
using SHDocVw;
using ShellAppVisibility;
using WebSyncAgent;
using WiFiSyncAgent;

/// <summary>
/// Uses each part's public calls once on the stand-ins of stubs/ and prints what comes back. Where
/// it acts for a host (the shell, the user at IE, the phone), it says so.
/// </summary>
internal static class Program
{
    /// <summary>
    /// A full key name with the hive included, which is the form Registry.GetValue and SetValue
    /// take.
    /// </summary>
    private const string IEMainKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main";

    private static void Main()
    {
        Console.WriteLine("== 001 AppVisibilityNotifyLib");
        // The using block disposes the notifier before the launcher change at the end of this
        // section.
        using (OSVisibilityNotifier notifier = OSVisibilityNotifier.Create())
        {
            AppVisibility.SetLauncherVisible(true);
            Console.WriteLine("shell: launcher shown before any callback is set (dropped)");
            notifier.LauncherVisibilityChanged = visible => Console.WriteLine("launcher visible: " + visible);
            notifier.AppVisibilityOnMonitorChanged = visible => Console.WriteLine("app visible on monitor: " + visible);
            AppVisibility.SetLauncherVisible(true);
            AppVisibility.SetLauncherVisible(false);
            // Any handle value serves as the monitor; the sink turns MAV_APP_VISIBLE into true and
            // MAV_NO_APP_VISIBLE into false.
            AppVisibility.SetAppVisibilityOnMonitor(new IntPtr(1), MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE);
            AppVisibility.SetAppVisibilityOnMonitor(new IntPtr(1), MONITOR_APP_VISIBILITY.MAV_NO_APP_VISIBLE);
        }
        AppVisibility.SetLauncherVisible(true);
        Console.WriteLine("shell: launcher shown after Dispose (no notice above)");

        Console.WriteLine("== 002 WebSyncAgent");
        // The user's own setting, which open_ie_address must leave as it found it.
        new ShellWindowsClass();
        // The value is set only when it is absent, so each open below has a value to compare
        // before and after.
        if (Registry.GetValue(IEMainKey, "AssociationActivationMode", null) == null)
        {
            Registry.SetValue(IEMainKey, "AssociationActivationMode", 1, RegistryValueKind.DWord);
        }
        foreach (string url in new[] { "http://a.example/", "http://b.example/", "http://a.example/" })
        {
            // This read comes before the call, and the WriteLine arguments read the value again
            // after it, so each line shows the value around one open_ie_address.
            object before = Registry.GetValue(IEMainKey, "AssociationActivationMode", null);
            bool opened = IEInstanceHelper.open_ie_address(url);
            Console.WriteLine("open_ie_address({0}) = {1}; AssociationActivationMode {2} before, {3} after",
                url, opened, before, Registry.GetValue(IEMainKey, "AssociationActivationMode", null));
            if (url == "http://b.example/")
            {
                // A File Explorer window joins the shell window list before the IE address list is
                // read.
                ShellWindowsClass.OpenFileExplorer(@"C:\Users");
                Console.WriteLine("user: opened a File Explorer window");
                Console.WriteLine("IE addresses: " + string.Join(", ", IEInstanceHelper.get_desktop_ie_address_List()));
            }
        }
        // The enumerator walks a copy of the window list, so windows print in the order they were
        // added.
        foreach (InternetExplorerClass window in new ShellWindowsClass())
        {
            // Backslashes become slashes so that Path.GetFileName finds the executable name under
            // either platform's separator rules.
            Console.WriteLine("window {0} {1} {2}{3}", window.HWND, Path.GetFileName(window.FullName.Replace('\\', '/')),
                window.LocationURL, window.Selected ? " (selected tab)" : string.Empty);
        }
        cls_lang lang = new cls_lang();
        Console.WriteLine("UI language {0}: \"{1}\" / \"{2}\"", Environment.GetEnvironmentVariable("STUB_UI_LANGID") ?? "(unset)",
            lang.m_lan_str.ToastHeadingText, lang.m_lan_str.ToastBodyWrapText);
        // In a collection initializer each string goes through IEPageInfo.Add; the first string
        // holds '&' and double quotes.
        IEPageInfo pages = new IEPageInfo { "http://a.example/?q=1&r=\"x\"", "http://b.example/" };
        pages.FocusAddress = "http://b.example/";
        Console.Write(pages.ToString());
        bool androidOn;
        Console.WriteLine("IsChangedToAndriod = {0}, androidOn = {1}", TRIO_ACPIHelper.IsChangedToAndriod(out androidOn), androidOn);

        Console.WriteLine("== 003 WiFiSyncAgent");
        // The phones: an asus one and one of another maker, laid out for the portable-device stand-in.
        string root = Path.Combine(Path.GetTempPath(), "phone-sync-example");
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
        // Under the root the layout is maker folder, then model folder, then storage folder; the
        // model names are what the calls below pass as device names.
        Directory.CreateDirectory(Path.Combine(root, "asus", "ASUS_Z01", "Internal storage"));
        Directory.CreateDirectory(Path.Combine(root, "acme", "Other phone", "Internal storage"));
        // The variable is set before the accessor and the device collection are created and used.
        Environment.SetEnvironmentVariable("WPD_STUB_ROOT", root);
        string pc = Directory.CreateDirectory(Path.Combine(root, "pc")).FullName;
        string note = Path.Combine(pc, "note.txt");
        WPDQuickAccessor accessor = new WPDQuickAccessor();

        File.WriteAllText(note, "first");
        Console.WriteLine("write_text_file_to_mtp_root_storage = " + accessor.write_text_file_to_mtp_root_storage("ASUS_Z01", "sync", note));
        File.WriteAllText(note, "second");
        Console.WriteLine("again, replacing it = " + accessor.write_text_file_to_mtp_root_storage("ASUS_Z01", "sync", note));
        Console.WriteLine("phone: sync/note.txt holds \"{0}\"", File.ReadAllText(Path.Combine(root, "asus", "ASUS_Z01", "Internal storage", "sync", "note.txt")));
        // With the PC copy gone, the ReadAllText below reads only what the fetch wrote, and it
        // throws if nothing was written.
        File.Delete(note);
        DateTime time;
        bool fetched = accessor.get_file_from_mtp_root_storage("ASUS_Z01", "sync", "note.txt", note, out time);
        Console.WriteLine("get_file_from_mtp_root_storage = {0}, time {1:yyyy-MM-dd HH:mm:ss}, PC copy \"{2}\"", fetched, time, File.ReadAllText(note));

        string index = Path.Combine(pc, "index.txt");
        File.WriteAllText(index, "index");
        Console.WriteLine("write_txt_file_to_mtp_device = " + accessor.write_txt_file_to_mtp_device(@"ASUS_Z01\Internal storage\a\b", index));
        File.Delete(index);
        // Arguments run left to right, so the fetch happens before the PC copy is read.
        Console.WriteLine("get_file_from_mtp_device (PC copy missing) = {0}, PC copy \"{1}\"",
            accessor.get_file_from_mtp_device(@"ASUS_Z01\Internal storage\a\b", "index.txt", index), File.ReadAllText(index));
        Console.WriteLine("get_file_from_mtp_device (PC copy matches) = " + accessor.get_file_from_mtp_device(@"ASUS_Z01\Internal storage\a\b", "index.txt", index));
        Console.WriteLine("another maker's phone: write_text_file_to_mtp_root_storage = " + accessor.write_text_file_to_mtp_root_storage("Other phone", "sync", index));

        PortableDeviceCollection devices = new PortableDeviceCollection();
        devices.Refresh();
        foreach (PortableDeviceDevice device in devices.Files)
        {
            Console.WriteLine("device {0} by {1}: GetRootDevicePath = {2}", device.Name, device.Manufacturer, device.GetRootDevicePath);
        }

        MessageQueue<string> queue = new MessageQueue<string>();
        queue.en_queue("first");
        queue.en_queue("second");
        string message;
        queue.de_queue(out message);
        queue.close();
        // en_queue("third") runs inside the arguments, so it comes after close.
        Console.WriteLine("MessageQueue: de_queue gives \"{0}\"; after close, en_queue = {1}", message, queue.en_queue("third"));
    }
}
