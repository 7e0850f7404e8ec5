/*
 * Wraps one portable device by the ID the device manager lists and turns its objects into storage,
 * folder and file wrappers. Connect keeps an open PortableDeviceClass in _device, and
 * GetDeviceContents, GetProperties and GetContent all go through it, so each needs Connect first.
 * A folder's children are listed by ID, and then each child's properties pick its wrapper by
 * content type. The property keys and content-type GUIDs are shared with the folder, file and
 * collection classes, which pass them by ref to the COM calls.
 */
using PortableDeviceApiLib;
using System;
namespace GeminiSyncFrame.PortableDevices
{
/// <summary>
/// One connected device, reached through the Windows Portable Devices API.
/// </summary>
public class PortableDevice
{
	/// <summary>
	/// This ID names the device object itself: GetRootStorage searches its children, and the
	/// collection reads model and manufacturer from its properties.
	/// </summary>
	internal const string WPD_DEVICE_OBJECT_ID = "DEVICE";

	internal const uint STGM_READ = 0;

	internal const uint PORTABLE_DEVICE_DELETE_NO_RECURSION = 0;

	private static readonly Guid WPD_OBJECT_PROPERTIES_V1 = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");

	private static readonly Guid WPD_DEVICE_PROPERTIES_V1 = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");

	/// <summary>
	/// These keys are static but not readonly, since the COM calls take them by ref and a readonly
	/// field can go by ref only in a constructor.
	/// </summary>
	internal static _tagpropertykey WPD_OBJECT_ID = Key(WPD_OBJECT_PROPERTIES_V1, 2);

	internal static _tagpropertykey WPD_OBJECT_PARENT_ID = Key(WPD_OBJECT_PROPERTIES_V1, 3);

	internal static _tagpropertykey WPD_OBJECT_NAME = Key(WPD_OBJECT_PROPERTIES_V1, 4);

	internal static _tagpropertykey WPD_OBJECT_CONTENT_TYPE = Key(WPD_OBJECT_PROPERTIES_V1, 7);

	internal static _tagpropertykey WPD_OBJECT_SIZE = Key(WPD_OBJECT_PROPERTIES_V1, 11);

	internal static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key(WPD_OBJECT_PROPERTIES_V1, 12);

	internal static _tagpropertykey WPD_OBJECT_DATE_MODIFIED = Key(WPD_OBJECT_PROPERTIES_V1, 19);

	internal static _tagpropertykey WPD_DEVICE_MANUFACTURER = Key(WPD_DEVICE_PROPERTIES_V1, 7);

	internal static _tagpropertykey WPD_DEVICE_MODEL = Key(WPD_DEVICE_PROPERTIES_V1, 8);

	internal static _tagpropertykey WPD_RESOURCE_DEFAULT = Key(new Guid("E81E79BE-34F0-41BF-B53F-F1A06AE87842"), 0);

	internal static Guid WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");

	internal static Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");

	private string _deviceId;

	private PortableDeviceClass _device;

	public PortableDevice(string deviceId)
	{
		this._deviceId = deviceId;
	}

	private static _tagpropertykey Key(Guid fmtid, uint pid)
	{
		_tagpropertykey key = new _tagpropertykey();
		key.fmtid = fmtid;
		key.pid = pid;
		return key;
	}

	/// <summary>
	/// Opening twice does nothing, so calls nest on one connection, but Disconnect closes that
	/// connection no matter who opened it.
	/// </summary>
	public void Connect()
	{
		if (this._device != null)
		{
			return;
		}
		PortableDeviceClass device = new PortableDeviceClass();
		device.Open(this._deviceId, new PortableDeviceValuesClass());
		this._device = device;
	}

	public void Disconnect()
	{
		if (this._device == null)
		{
			return;
		}
		this._device.Close();
		this._device = null;
	}

	/// <summary>
	/// The device's first storage, or null when it has none. The device must be connected.
	/// </summary>
	public PortableDeviceStorage GetRootStorage()
	{
		PortableDeviceFolder device = new PortableDeviceFolder(WPD_DEVICE_OBJECT_ID, string.Empty, this);
		this.GetDeviceContents(device);
		foreach (PortableDeviceObject item in device.Files)
		{
			if (item is PortableDeviceStorage)
			{
				return (PortableDeviceStorage)item;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the folder's children to its Files as storages, folders and files. The device must be
	/// connected.
	/// </summary>
	public void GetDeviceContents(PortableDeviceFolder folder)
	{
		IPortableDeviceContent content = this.GetContent();
		IEnumPortableDeviceObjectIDs objectIds;
		// Only the direct children of folder.Id are listed. Results are appended, so a folder
		// filled twice lists each child twice unless Files is cleared first, as Refresh does.
		content.EnumObjects(0, folder.Id, null, out objectIds);
		string objectId;
		uint fetched = 0;
		// Next hands out one ID per call and sets fetched to 0 when none are left, which ends the
		// loop; for an empty folder the loop never runs.
		objectIds.Next(1, out objectId, ref fetched);
		while (fetched > 0)
		{
			folder.Files.Add(this.WrapObject(objectId));
			objectIds.Next(1, out objectId, ref fetched);
		}
	}

	private PortableDeviceObject WrapObject(string objectId)
	{
		IPortableDeviceValues values = this.GetProperties(objectId);
		string name;
		Guid contentType;
		values.GetStringValue(ref WPD_OBJECT_NAME, out name);
		values.GetGuidValue(ref WPD_OBJECT_CONTENT_TYPE, out contentType);
		// Functional objects become storages and folders stay folders; every other content type is
		// taken as a file and also has its modified date read.
		if (contentType == WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT)
		{
			return new PortableDeviceStorage(objectId, name, this);
		}
		if (contentType == WPD_CONTENT_TYPE_FOLDER)
		{
			return new PortableDeviceFolder(objectId, name, this);
		}
		string date;
		values.GetStringValue(ref WPD_OBJECT_DATE_MODIFIED, out date);
		return new PortableDeviceFile(objectId, name, date, this);
	}

	internal IPortableDeviceValues GetProperties(string objectId)
	{
		IPortableDeviceProperties properties;
		IPortableDeviceValues values;
		this.GetContent().Properties(out properties);
		properties.GetValues(objectId, null, out values);
		return values;
	}

	internal IPortableDeviceContent GetContent()
	{
		IPortableDeviceContent content;
		this._device.Content(out content);
		return content;
	}
}
}
