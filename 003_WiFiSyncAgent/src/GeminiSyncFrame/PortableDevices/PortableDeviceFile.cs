/*
 * A file object on a device, which can be copied to a PC path or deleted. Each operation connects
 * the owning PortableDevice for its own duration and disconnects at the end, which also closes a
 * connection that was already open.
 */
using PortableDeviceApiLib;
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace GeminiSyncFrame.PortableDevices
{
public class PortableDeviceFile : PortableDeviceObject
{
	private string _date;

	private PortableDevice _device;

	/// <summary>
	/// The modified time as the device gives it, "yyyy/MM/dd:HH:mm:ss.fff".
	/// </summary>
	public string Date
	{
		get
		{
			return this._date;
		}
	}

	public PortableDeviceFile(string id, string name, string date, PortableDevice device)
	: base(id, name)
	{
		this._date = date;
		this._device = device;
	}

	public void Download(string localPath)
	{
		IPortableDeviceResources resources;
		PortableDeviceApiLib.IStream wpdStream;
		uint optimalBufferSize = 0;
		// ComTypes.IStream.Read reports the bytes read through a pointer, so four bytes of COM
		// memory hold that count across reads.
		IntPtr bytesRead = Marshal.AllocCoTaskMem(sizeof(int));
		try
		{
			this._device.Connect();
			this._device.GetContent().Transfer(out resources);
			resources.GetStream(base.Id, ref PortableDevice.WPD_RESOURCE_DEFAULT, PortableDevice.STGM_READ, ref optimalBufferSize, out wpdStream);
			System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)wpdStream;
			byte[] buffer = new byte[optimalBufferSize];
			using (FileStream target = File.Create(localPath))
			{
				int count;
				do
				{
					// Each pass writes only the count actually read, and a read of 0 bytes ends
					// the loop. File.Create above overwrites any existing file at localPath.
					stream.Read(buffer, buffer.Length, bytesRead);
					count = Marshal.ReadInt32(bytesRead);
					target.Write(buffer, 0, count);
				}
				while (count > 0);
			}
		}
		finally
		{
			// This runs on failure too, so the count buffer is freed and the device closed.
			Marshal.FreeCoTaskMem(bytesRead);
			this._device.Disconnect();
		}
	}

	public void Delete()
	{
		// The device takes object IDs as PROPVARIANTs, which a values collection makes from the string.
		IPortableDeviceValues values = new PortableDeviceValuesClass();
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_ID, base.Id);
		tag_inner_PROPVARIANT objectId;
		values.GetValue(ref PortableDevice.WPD_OBJECT_ID, out objectId);
		// The delete call takes a collection of IDs, which here holds only this one.
		IPortableDevicePropVariantCollection objectIds = new PortableDevicePropVariantCollectionClass();
		objectIds.Add(ref objectId);
		IPortableDevicePropVariantCollection results = null;
		this._device.Connect();
		this._device.GetContent().Delete(PortableDevice.PORTABLE_DEVICE_DELETE_NO_RECURSION, objectIds, ref results);
		this._device.Disconnect();
	}
}
}
