/*
 * Base of every device object wrapper, holding the WPD object ID and display name fixed at
 * construction.
 */
using System;
namespace GeminiSyncFrame.PortableDevices
{
public class PortableDeviceObject
{
	private string _id;

	private string _name;

	public string Id
	{
		get
		{
			return this._id;
		}
	}

	public string Name
	{
		get
		{
			return this._name;
		}
	}

	public PortableDeviceObject(string id, string name)
	{
		this._id = id;
		this._name = name;
	}
}
}
