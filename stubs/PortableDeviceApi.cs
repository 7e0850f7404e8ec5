// Stand-in for the Windows Portable Devices API (the PortableDeviceApiLib interop) and the phones
// behind it, which these machines lack. It serves each folder <root>/<manufacturer>/<model> as a
// connected device, where <root> is the folder named by the setting WPD_STUB_ROOT; the folders of
// the model folder are the device's storages, and what lies below them its folders and files. Object
// IDs are paths relative to the model folder, and "DEVICE" is the device object itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    public struct tag_inner_PROPVARIANT
    {
        internal object value;
    }

    public interface IPortableDeviceKeyCollection
    {
    }

    public interface IStream
    {
    }

    public interface IPortableDeviceValues
    {
        void SetStringValue(ref _tagpropertykey key, string Value);

        void GetStringValue(ref _tagpropertykey key, out string pValue);

        void SetGuidValue(ref _tagpropertykey key, ref Guid Value);

        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);

        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);

        void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue);
    }

    public interface IPortableDevicePropVariantCollection
    {
        void Add(ref tag_inner_PROPVARIANT pValue);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);

        void Properties(out IPortableDeviceProperties ppProperties);

        void Transfer(out IPortableDeviceResources ppResources);

        void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID);

        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);

        void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults);
    }

    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        internal readonly Dictionary<_tagpropertykey, object> values = new Dictionary<_tagpropertykey, object>();

        public void SetStringValue(ref _tagpropertykey key, string Value)
        {
            values[key] = Value;
        }

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            pValue = (string)values[key];
        }

        public void SetGuidValue(ref _tagpropertykey key, ref Guid Value)
        {
            values[key] = Value;
        }

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue)
        {
            pValue = (Guid)values[key];
        }

        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value)
        {
            values[key] = Value;
        }

        public void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue)
        {
            pValue = new tag_inner_PROPVARIANT { value = values[key] };
        }
    }

    public class PortableDevicePropVariantCollectionClass : IPortableDevicePropVariantCollection
    {
        internal readonly List<object> items = new List<object>();

        public void Add(ref tag_inner_PROPVARIANT pValue)
        {
            items.Add(pValue.value);
        }
    }

    public class PortableDeviceManagerClass
    {
        private string[] devices;

        public PortableDeviceManagerClass()
        {
            RefreshDeviceList();
        }

        /// <summary>
        /// Device IDs here are the model folder paths under WPD_STUB_ROOT, not the Plug and Play
        /// interface paths that the real manager lists. An unset or missing root gives no devices,
        /// and the list changes only on another RefreshDeviceList.
        /// </summary>
        public void RefreshDeviceList()
        {
            List<string> found = new List<string>();
            string root = Environment.GetEnvironmentVariable("WPD_STUB_ROOT");
            if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
            {
                foreach (string manufacturer in Directory.GetDirectories(root))
                {
                    found.AddRange(Directory.GetDirectories(manufacturer));
                }
            }
            devices = found.ToArray();
        }

        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs != null)
            {
                Array.Copy(devices, pPnPDeviceIDs, Math.Min(devices.Length, (int)pcPnPDeviceIDs));
            }
            pcPnPDeviceIDs = (uint)devices.Length;
        }
    }

    public class PortableDeviceClass
    {
        private string folder;

        /// <summary>
        /// pClientInfo is ignored in this stub.
        /// </summary>
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            if (!Directory.Exists(pszPnPDeviceID))
            {
                throw new COMException("The device is not connected.", unchecked((int)0x8007048F));
            }
            folder = pszPnPDeviceID;
        }

        public void Close()
        {
            folder = null;
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            if (folder == null)
            {
                throw new COMException("The device is not open.", unchecked((int)0x8007000D));
            }
            ppContent = new DeviceContent(folder);
        }
    }

    /// <summary>
    /// The objects of one open device, on its model folder.
    /// </summary>
    internal class DeviceContent : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        private const string DeviceObjectId = "DEVICE";
        private static readonly Guid ObjectProperties = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid DeviceProperties = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");
        private static _tagpropertykey ObjectId = Key(ObjectProperties, 2);
        private static _tagpropertykey ParentId = Key(ObjectProperties, 3);
        private static _tagpropertykey Name = Key(ObjectProperties, 4);
        private static _tagpropertykey ContentType = Key(ObjectProperties, 7);
        private static _tagpropertykey OriginalFileName = Key(ObjectProperties, 12);
        private static _tagpropertykey DateModified = Key(ObjectProperties, 19);
        private static _tagpropertykey Manufacturer = Key(DeviceProperties, 7);
        private static _tagpropertykey Model = Key(DeviceProperties, 8);
        private static readonly Guid FunctionalObject = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
        private static readonly Guid Folder = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        private static readonly Guid GenericFile = new Guid("0085E0A6-8D34-45D7-BC5C-447E59C73D48");
        private const uint OptimalBufferSize = 4096;
        private readonly string folder;

        public DeviceContent(string folder)
        {
            this.folder = folder;
        }

        private static _tagpropertykey Key(Guid fmtid, uint pid)
        {
            return new _tagpropertykey { fmtid = fmtid, pid = pid };
        }

        private string PathOf(string objectId)
        {
            return objectId == DeviceObjectId ? folder : Path.Combine(folder, objectId);
        }

        private string IdOf(string path)
        {
            return path.Substring(folder.Length + 1);
        }

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            string[] entries = Directory.GetFileSystemEntries(PathOf(pszParentObjectID));
            Array.Sort(entries, StringComparer.Ordinal);
            ppenum = new ObjectIds(Array.ConvertAll(entries, IdOf));
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Transfer(out IPortableDeviceResources ppResources)
        {
            ppResources = this;
        }

        /// <summary>
        /// pKeys is ignored. This stub always returns a fixed set of properties for each kind of
        /// object, where the real call returns the keys that were asked for.
        /// </summary>
        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            string path = PathOf(pszObjectID);
            PortableDeviceValuesClass properties = new PortableDeviceValuesClass();
            properties.values[ObjectId] = pszObjectID;
            properties.values[Name] = Path.GetFileName(path);
            if (pszObjectID == DeviceObjectId)
            {
                properties.values[Model] = Path.GetFileName(path);
                properties.values[Manufacturer] = Path.GetFileName(Path.GetDirectoryName(path));
            }
            else if (Directory.Exists(path))
            {
                properties.values[ContentType] = pszObjectID.IndexOf(Path.DirectorySeparatorChar) < 0 ? FunctionalObject : Folder;
            }
            else if (File.Exists(path))
            {
                properties.values[ContentType] = GenericFile;
                properties.values[DateModified] = File.GetLastWriteTime(path).ToString("yyyy/MM/dd:HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else
            {
                throw new COMException("The object does not exist.", unchecked((int)0x80070490));
            }
            ppValues = properties;
        }

        /// <summary>
        /// key and dwMode are ignored. The whole file is read into memory when the stream is made,
        /// and the stream has no commit path.
        /// </summary>
        public void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            pdwOptimalBufferSize = OptimalBufferSize;
            ppStream = new ObjectStream(new MemoryStream(File.ReadAllBytes(PathOf(pszObjectID))), null);
        }

        public void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID)
        {
            string path = ChildPath(pValues, Name);
            Directory.CreateDirectory(path);
            ppszObjectID = IdOf(path);
        }

        /// <summary>
        /// ppszCookie is left as it was passed in. The file appears only when the returned stream
        /// is committed.
        /// </summary>
        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            pdwOptimalWriteBufferSize = OptimalBufferSize;
            ppData = new ObjectStream(new MemoryStream(), ChildPath(pValues, OriginalFileName));
        }

        private string ChildPath(IPortableDeviceValues values, _tagpropertykey nameKey)
        {
            string parentId, name;
            values.GetStringValue(ref ParentId, out parentId);
            values.GetStringValue(ref nameKey, out name);
            return Path.Combine(PathOf(parentId), name);
        }

        /// <summary>
        /// dwOptions is ignored and ppResults is left unchanged. Directory.Delete here is not
        /// recursive, so a folder that still has contents throws instead of being removed.
        /// </summary>
        public void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults)
        {
            foreach (object objectId in ((PortableDevicePropVariantCollectionClass)pObjectIDs).items)
            {
                string path = PathOf((string)objectId);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path);
                }
                else
                {
                    File.Delete(path);
                }
            }
        }
    }

    internal class ObjectIds : IEnumPortableDeviceObjectIDs
    {
        private readonly string[] ids;
        private int next;

        public ObjectIds(string[] ids)
        {
            this.ids = ids;
        }

        /// <summary>
        /// Returns at most one ID per call, whatever cObjects asks for, where the real enumerator
        /// can fetch up to cObjects at once. A pcFetched of 0 marks the end.
        /// </summary>
        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            pcFetched = next < ids.Length ? 1u : 0u;
            pObjIDs = next < ids.Length ? ids[next++] : null;
        }
    }

    /// <summary>
    /// An object's data: read from the file, or written to the file named by commitPath on Commit.
    /// </summary>
    internal class ObjectStream : IStream, System.Runtime.InteropServices.ComTypes.IStream
    {
        private readonly MemoryStream data;
        private readonly string commitPath;

        public ObjectStream(MemoryStream data, string commitPath)
        {
            this.data = data;
            this.commitPath = commitPath;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = data.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            data.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Commit(int grfCommitFlags)
        {
            File.WriteAllBytes(commitPath, data.ToArray());
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }

        public void SetSize(long libNewSize) { throw new NotSupportedException(); }

        public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }

        public void Revert() { throw new NotSupportedException(); }

        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }

        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotSupportedException(); }

        public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm) { throw new NotSupportedException(); }
    }
}
