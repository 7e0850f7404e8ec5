using System;
namespace GeminiSyncFrame.PortableDevices
{
/// <summary>
/// A storage of the device (internal memory or a card), the top folder of its files.
/// </summary>
public class PortableDeviceStorage : PortableDeviceFolder
{
	public PortableDeviceStorage(string id, string name, PortableDevice device)
	: base(id, name, device)
	{
	}
}
}
