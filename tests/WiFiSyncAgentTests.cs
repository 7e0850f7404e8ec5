/*
 * Exercises WPDQuickAccessor against the portable-device stub, and MessageQueue<T> on order,
 * blocking, time limits and closing. Each WPD test builds a fresh temp tree with two phones,
 * points WPD_STUB_ROOT at it and deletes the tree afterwards. Phone files are plain files under
 * the Z01 storage folder that carry a fixed modification time, so downloads can be judged by time.
 * The queue tests block callers on background threads and check that a time limit, a close or a
 * deactivation makes the call return -1.
 */
using System;
using System.IO;
using System.Threading;
using GeminiSyncFrame.PortableDevices;
using WiFiSyncAgent;
using Xunit;

/// <summary>
/// Runs on the portable-device stand-in, with an asus phone "Z01" and an acme phone "Other", each
/// with one storage, laid out in a fresh folder for every test.
/// </summary>
public class WPDQuickAccessorTests : IDisposable
{
    /// <summary>
    /// A unique folder name per instance; xUnit makes one instance per test, so tests never share
    /// device folders.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string storage;
    private readonly string pc;
    private readonly DateTime phoneTime = new DateTime(2024, 5, 17, 13, 45, 9);
    private readonly WPDQuickAccessor accessor = new WPDQuickAccessor();

    public WPDQuickAccessorTests()
    {
        storage = Directory.CreateDirectory(Path.Combine(root, "asus", "Z01", "Storage")).FullName;
        Directory.CreateDirectory(Path.Combine(root, "acme", "Other", "Storage"));
        pc = Directory.CreateDirectory(Path.Combine(root, "pc")).FullName;
        // The stub finds asus/Z01 and acme/Other as devices. pc has no subfolders, so the stub
        // sees no device in it.
        Environment.SetEnvironmentVariable("WPD_STUB_ROOT", root);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    private string PhoneFile(string text, params string[] path)
    {
        string file = Path.Combine(storage, Path.Combine(path));
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        // A fixed time makes the stub's DateModified for the file predictable, e.g.
        // 2024/05/17:13:45:09.000.
        File.SetLastWriteTime(file, phoneTime);
        return file;
    }

    [Fact]
    public void RootStorageWriteGoesIntoANewFolderAndReplacesTheFile()
    {
        string local = Path.Combine(pc, "note.txt");
        File.WriteAllText(local, "first");
        Assert.True(accessor.write_text_file_to_mtp_root_storage("Z01", "sync", local));
        File.WriteAllText(local, "second");
        Assert.True(accessor.write_text_file_to_mtp_root_storage("Z01", "sync", local));

        // The second write replaced the first copy inside the sync folder, and nothing was written
        // to the storage root.
        Assert.Equal("second", File.ReadAllText(Path.Combine(storage, "sync", "note.txt")));
        Assert.False(File.Exists(Path.Combine(storage, "note.txt")));
        // Writing to the acme phone's model fails and creates no folder there.
        Assert.False(accessor.write_text_file_to_mtp_root_storage("Other", "sync", local));
        Assert.False(Directory.Exists(Path.Combine(root, "acme", "Other", "Storage", "sync")));
    }

    [Fact]
    public void RootStorageGetDownloadsWithThePhoneTimeThenKeepsAMatchingCopy()
    {
        string phone = PhoneFile("phone", "sync", "note.txt");
        string local = Path.Combine(pc, "note.txt");
        DateTime time;
        Assert.True(accessor.get_file_from_mtp_root_storage("Z01", "sync", "note.txt", local, out time));
        Assert.Equal(phoneTime, time);
        Assert.Equal("phone", File.ReadAllText(local));

        // The phone's content changes but its time stays the same, so the local copy counts as
        // matching and is kept: the text stays "phone".
        File.WriteAllText(phone, "changed");
        File.SetLastWriteTime(phone, phoneTime);
        Assert.True(accessor.get_file_from_mtp_root_storage("Z01", "sync", "note.txt", local, out time));
        Assert.Equal(phoneTime, time);
        Assert.Equal("phone", File.ReadAllText(local));
    }

    [Fact]
    public void PathWriteCreatesTheMissingFolders()
    {
        string local = Path.Combine(pc, "index.txt");
        File.WriteAllText(local, "index");
        Assert.True(accessor.write_txt_file_to_mtp_device(@"Z01\Storage\a\b", local));
        Assert.Equal("index", File.ReadAllText(Path.Combine(storage, "a", "b", "index.txt")));
    }

    [Fact]
    public void PathGetDownloadsOnlyAMissingOrDifferentCopy()
    {
        string phone = PhoneFile("phone", "a", "b", "index.txt");
        string local = Path.Combine(pc, "index.txt");
        Assert.True(accessor.get_file_from_mtp_device(@"Z01\Storage\a\b", "index.txt", local));
        Assert.Equal("phone", File.ReadAllText(local));
        // The downloaded copy takes the phone file's modification time.
        Assert.Equal(phoneTime, File.GetLastWriteTime(local));

        File.WriteAllText(phone, "changed");
        File.SetLastWriteTime(phone, phoneTime);
        Assert.True(accessor.get_file_from_mtp_device(@"Z01\Storage\a\b", "index.txt", local));
        Assert.Equal("phone", File.ReadAllText(local));

        // A local time one minute off no longer matches, so this call downloads the changed
        // content.
        File.SetLastWriteTime(local, phoneTime.AddMinutes(1));
        Assert.True(accessor.get_file_from_mtp_device(@"Z01\Storage\a\b", "index.txt", local));
        Assert.Equal("changed", File.ReadAllText(local));
        // Fails for the acme phone's storage path.
        Assert.False(accessor.get_file_from_mtp_device(@"Other\Storage", "index.txt", local));
    }

    [Fact]
    public void DeviceRootPathIsModelAndRootStorage()
    {
        PortableDeviceCollection devices = new PortableDeviceCollection();
        devices.Refresh();
        PortableDeviceDevice phone = Assert.Single(devices.Files, device => device.Manufacturer == "asus");
        // The root path is the model followed by its storage folder's name, e.g. Z01 and Storage
        // give Z01\Storage.
        Assert.Equal(@"Z01\Storage", phone.GetRootDevicePath);
    }
}

public class MessageQueueTests
{
    private static readonly TimeSpan Short = TimeSpan.FromMilliseconds(50);

    [Fact]
    public void MessagesLeaveInTheOrderTheyCame()
    {
        MessageQueue<string> queue = new MessageQueue<string>();
        // en_queue returns 1 then 2 here, and a successful de_queue returns 0.
        Assert.Equal(1, queue.en_queue("a"));
        Assert.Equal(2, queue.en_queue("b"));
        string first, second;
        Assert.Equal(0, queue.de_queue(out first));
        Assert.Equal(0, queue.de_queue(out second));
        Assert.Equal("a", first);
        Assert.Equal("b", second);
    }

    [Fact]
    public void MessagesPassWholeBetweenAWriterAndAReaderAtOnce()
    {
        MessageQueue<string> queue = new MessageQueue<string>();
        Thread writer = new Thread(() =>
        {
            // 200000 items make it likely that the writer and reader overlap. Each read must
            // succeed within one second and return the exact string in order.
            for (int i = 0; i < 200000; i++)
            {
                queue.en_queue(i.ToString());
            }
        });
        writer.IsBackground = true;
        writer.Start();
        for (int i = 0; i < 200000; i++)
        {
            string item;
            Assert.Equal(0, queue.de_queue(out item, TimeSpan.FromSeconds(1)));
            Assert.Equal(i.ToString(), item);
        }
    }

    [Fact]
    public void CloseWakesAReaderOnAnEmptyAndAWriterOnAFullQueue()
    {
        MessageQueue<string> queue = new MessageQueue<string>();
        string item;
        // A new queue accepts calls at once, and reading from it while it is empty blocks until
        // close, which returns -1.
        Assert.Equal(-1, ResultWhenClosedWhileBlocked(queue, () => queue.de_queue(out item)));

        // close left the queue shut, so it is reopened before being filled.
        queue.open();
        // 1000 items fill the queue, so the next en_queue blocks.
        for (int i = 0; i < 1000; i++)
        {
            queue.en_queue("m");
        }
        Assert.Equal(-1, ResultWhenClosedWhileBlocked(queue, () => queue.en_queue("one too many")));
    }

    private static int ResultWhenClosedWhileBlocked(MessageQueue<string> queue, Func<int> blockingCall)
    {
        int result = 0;
        Thread caller = new Thread(() => result = blockingCall());
        caller.IsBackground = true;
        caller.Start();
        // The pause gives the caller time to block before close runs, so the test covers waking a
        // waiting call. Join fails the test if the call is still blocked after a second.
        Thread.Sleep(50);
        queue.close();
        Assert.True(caller.Join(1000));
        return result;
    }

    [Fact]
    public void TimeLimitRunsOutOnAnEmptyAndOnAFullQueue()
    {
        MessageQueue<string> queue = new MessageQueue<string>();
        string item;
        Assert.Equal(-1, queue.de_queue(out item, Short));
        // A timed-out read returns -1 and leaves item null.
        Assert.Null(item);
        for (int i = 0; i < 1000; i++)
        {
            queue.en_queue("m");
        }
        Assert.Equal(-1, queue.en_queue("one too many", Short));
    }

    [Fact]
    public void DeactivatedQueueRefusesBothWaysUntilOpened()
    {
        MessageQueue<string> queue = new MessageQueue<string>();
        queue.en_queue("a");
        Assert.Equal(1, queue.de_activate());
        Assert.Equal(2, queue.close());
        string item;
        // After de_activate and close, both directions return -1 at once. The item queued before
        // is kept: after open it is read with 0.
        Assert.Equal(-1, queue.en_queue("b"));
        Assert.Equal(-1, queue.de_queue(out item));
        queue.open();
        Assert.Equal(0, queue.de_queue(out item, Short));
        Assert.Equal("a", item);
    }
}
