/*
 * Rebuilds the list of every device the device manager reports, opening each device briefly to
 * read its model and manufacturer from the device object.
 */
using PortableDeviceApiLib;
using System;
using System.Collections.Generic;
namespace GeminiSyncFrame.PortableDevices
{
/// <summary>
/// The devices connected to the PC.
/// </summary>
public class PortableDeviceCollection
{
	private PortableDeviceManagerClass _deviceManager = new PortableDeviceManagerClass();

	private IList<PortableDeviceDevice> _files = new List<PortableDeviceDevice>();

	public IList<PortableDeviceDevice> Files
	{
		get
		{
			return this._files;
		}
	}

	/// <summary>
	/// Lists the connected devices anew, each with its model name and manufacturer.
	/// </summary>
	public void Refresh()
	{
		this._deviceManager.RefreshDeviceList();
		uint count = 0;
		// A null array asks only for the count, for example 2, which sizes the array the second
		// call fills. The old list is cleared only after both calls.
		this._deviceManager.GetDevices(null, ref count);
		string[] deviceIds = new string[count];
		this._deviceManager.GetDevices(deviceIds, ref count);
		this._files.Clear();
		foreach (string deviceId in deviceIds)
		{
			PortableDevice device = new PortableDevice(deviceId);
			string model;
			string manufacturer;
			device.Connect();
			IPortableDeviceValues values = device.GetProperties(PortableDevice.WPD_DEVICE_OBJECT_ID);
			values.GetStringValue(ref PortableDevice.WPD_DEVICE_MODEL, out model);
			values.GetStringValue(ref PortableDevice.WPD_DEVICE_MANUFACTURER, out manufacturer);
			// The device is closed again before it is listed, so later operations on it open the
			// device themselves.
			device.Disconnect();
			this._files.Add(new PortableDeviceDevice(PortableDevice.WPD_DEVICE_OBJECT_ID, model, manufacturer, device));
		}
	}
}
}
