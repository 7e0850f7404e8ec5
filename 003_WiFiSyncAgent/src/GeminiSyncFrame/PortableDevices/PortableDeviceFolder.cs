/*
 * A folder on a device, holding the child wrappers last read into Files, that can also create
 * subfolders and upload PC files. Each operation opens the owning device and closes it when done,
 * so a connection the caller held does not outlast these calls.
 */
using PortableDeviceApiLib;
using System;
using System.Collections.Generic;
using System.IO;
namespace GeminiSyncFrame.PortableDevices
{
public class PortableDeviceFolder : PortableDeviceObject
{
	protected PortableDevice _device;

	private IList<PortableDeviceObject> _files = new List<PortableDeviceObject>();

	public IList<PortableDeviceObject> Files
	{
		get
		{
			return this._files;
		}
	}

	public PortableDeviceFolder(string id, string name, PortableDevice device)
	: base(id, name)
	{
		this._device = device;
	}

	/// <summary>
	/// Reads the folder's children from the device anew.
	/// </summary>
	public virtual void Refresh()
	{
		// Files is cleared first because GetDeviceContents only appends; the finally closes the
		// device even when listing fails.
		this._files.Clear();
		this._device.Connect();
		try
		{
			this._device.GetDeviceContents(this);
		}
		finally
		{
			this._device.Disconnect();
		}
	}

	public PortableDeviceFolder CreateFolder(string name)
	{
		IPortableDeviceValues values = new PortableDeviceValuesClass();
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_PARENT_ID, base.Id);
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_NAME, name);
		values.SetGuidValue(ref PortableDevice.WPD_OBJECT_CONTENT_TYPE, ref PortableDevice.WPD_CONTENT_TYPE_FOLDER);
		string objectId = null;
		this._device.Connect();
		// The device fills objectId with the new folder's ID; the returned wrapper's Files stay
		// empty until its Refresh runs.
		this._device.GetContent().CreateObjectWithPropertiesOnly(values, ref objectId);
		this._device.Disconnect();
		return new PortableDeviceFolder(objectId, name, this._device);
	}

	/// <summary>
	/// Uploads a PC file into this folder, under its file name.
	/// </summary>
	public void CopyToThis(string localPath)
	{
		string name = Path.GetFileName(localPath);
		// The whole file is read into memory, and its length is declared in the size property
		// before any data is written.
		byte[] data = File.ReadAllBytes(localPath);
		IPortableDeviceValues values = new PortableDeviceValuesClass();
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_PARENT_ID, base.Id);
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_NAME, name);
		values.SetStringValue(ref PortableDevice.WPD_OBJECT_ORIGINAL_FILE_NAME, name);
		values.SetUnsignedLargeIntegerValue(ref PortableDevice.WPD_OBJECT_SIZE, (ulong)data.Length);
		PortableDeviceApiLib.IStream wpdStream;
		uint optimalBufferSize = 0;
		string cookie = null;
		this._device.Connect();
		this._device.GetContent().CreateObjectWithPropertiesAndData(values, out wpdStream, ref optimalBufferSize, ref cookie);
		System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)wpdStream;
		stream.Write(data, data.Length, IntPtr.Zero);
		// Write gets IntPtr.Zero for its bytes-written count, so no count comes back; Commit then
		// ends the transfer.
		stream.Commit(0);
		this._device.Disconnect();
	}
}
}
