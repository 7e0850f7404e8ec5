/*
 * Represents a portable device as the top folder of its content tree, adding its manufacturer and
 * root storage lookups. Each member connects before using the device and disconnects in a finally
 * block, so the connection is closed even when a call throws.
 */
using PortableDeviceApiLib;
using System;
namespace GeminiSyncFrame.PortableDevices
{
public class PortableDeviceDevice : PortableDeviceFolder
{
	private string _manufacturer = string.Empty;

	public string Manufacturer
	{
		get
		{
			return this._manufacturer;
		}
	}

	public string GetRootDevicePath
	{
		get
		{
			string result = string.Empty;
			PortableDeviceFolder rootStorage = null;
			try
			{
				this._device.Connect();
				rootStorage = this._device.GetRootStorage();
				// Joins device and storage names with a backslash; for example "Phone" and
				// "Internal" give "Phone\Internal".
				result = string.Format("{0}\\{1}", base.Name, rootStorage.Name);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				this._device.Disconnect();
			}
			return result;
		}
	}

	public PortableDeviceStorage GetRootStorageSpace
	{
		get
		{
			PortableDeviceStorage rootStorage = null;
			try
			{
				this._device.Connect();
				rootStorage = this._device.GetRootStorage();
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				this._device.Disconnect();
			}
			return rootStorage;
		}
	}

	public PortableDeviceDevice(string id, string name, string manufacturer, PortableDevice device)
	: base(id, name, device)
	{
		this._manufacturer = manufacturer;
	}

	public override void Refresh()
	{
		try
		{
			// Cleared before connecting, so if listing fails the list stays empty or partly
			// filled, because the error is only printed.
			base.Files.Clear();
			this._device.Connect();
			this._device.GetDeviceContents(this);
		}
		catch (System.Exception e)
		{
			System.Console.WriteLine(e.ToString());
		}
		finally
		{
			this._device.Disconnect();
		}
	}
}
}
