/*
 * Moves single files between this PC and folders on a media device reached through the Windows
 * Portable Devices wrappers, keeping the PC copy's write time equal to the device timestamp. Reads
 * download a named file only when the PC copy is missing or its write time differs from the device
 * time, then stamp the copy with that time so later calls skip it. Writes replace any same-named
 * device file by deleting it and copying again. Folders are found either by a backslash path of
 * device name, storage name and subfolders, or by a device model and one subfolder of its root
 * storage, creating missing folders in both cases. Every lookup goes through the one device
 * collection held by the instance, which is refreshed on each device search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GeminiSyncFrame.PortableDevices;

namespace WiFiSyncAgent
{
    public class WPDQuickAccessor
    {
        /// <summary>
        /// The single device collection shared by every lookup in this instance; GetDevice
        /// refreshes it before each search, so devices connected after construction are still
        /// found.
        /// </summary>
        PortableDeviceCollection _devCollection = null;
        public WPDQuickAccessor()
        {
            _devCollection = new PortableDeviceCollection();
        }

        /// <summary>
        /// Expects targetMTPFolder as device, storage and subfolders joined by backslashes (see
        /// GetFolder, which also creates missing subfolders). Returns true when the named file was
        /// downloaded or the PC copy at localPath already carries the device timestamp. Returns
        /// false when no file of that name is in the folder or any step throws; the exception is
        /// logged.
        /// </summary>
        public bool get_file_from_mtp_device(string targetMTPFolder, string filename, string localPath)
        {
            bool retVal = false;

            PortableDeviceFolder wpdFolder = null;
            try
            {
                wpdFolder = GetFolder(this._devCollection, targetMTPFolder);
                wpdFolder.Refresh();

                foreach (PortableDeviceObject item in wpdFolder.Files)
                {
                    // Folders are skipped, so a folder sharing the file's name is never taken as
                    // the match.
                    if (item is PortableDeviceFolder) continue;

                    if (item.Name == filename)
                    {
                        if (File.Exists(localPath))
                        {
                            FileInfo finfo = new FileInfo(localPath);
                            // IsSourceFileNewer tests for inequality, so a PC copy that is newer
                            // than the device file also triggers a fresh download.
                            if (false == IsSourceFileNewer(item as PortableDeviceFile, finfo))
                            {
                                return true;
                            }
                        }

                        PortableDeviceFile file = (item as PortableDeviceFile);
                        file.Download(localPath);

                        DateTime confirmTimeStamp;
                        // Stamping the copy with the device timestamp is what makes the next
                        // call's comparison come out equal and skip the download.
                        if (TimeConvertFromAndroid(file.Date, out confirmTimeStamp))
                        {
                            File.SetLastWriteTime(localPath, confirmTimeStamp);
                        }

                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter<WPDQuickAccessor>.log_error(e.Message, e.HResult, "get_file_from_mtp_device");
            }
            return retVal;
        }

        /// <summary>
        /// Unlike get_file_from_mtp_device, the folder is one subfolder of the model's root
        /// storage, created if missing. dataTime receives the device timestamp after a download and
        /// the PC file time when the download is skipped; otherwise it stays DateTime.MinValue.
        /// </summary>
        public bool get_file_from_mtp_root_storage(string modelName, string targetSubFolderName, string filename, string localTxtPath, out DateTime dataTime)
        {
            bool retVal = false;
            dataTime = DateTime.MinValue;

            PortableDeviceFolder wpdFolder = null;
            PortableDeviceFile theTargetFile = null;

            try
            {
                if (false == open_or_create_folder_of_the_root_storage_for_specific_device(
                              modelName,
                              targetSubFolderName,
                              out wpdFolder))
                {
                    return retVal;
                }

                wpdFolder.Refresh();
                foreach (PortableDeviceObject item in wpdFolder.Files)
                {
                    if (item is PortableDeviceFolder) continue;

                    if (item.Name == filename)
                    {
                        if (File.Exists(localTxtPath))
                        {
                            FileInfo finfo = new FileInfo(localTxtPath);
                            if (false == IsSourceFileNewer(item as PortableDeviceFile, finfo))
                            {
                                dataTime = finfo.LastWriteTime;
                                // PC copy already matches the phone, so no download; the folder was
                                // reachable, so true, with the PC file's time through dataTime.
                                return true;
                            }
                        }

                        theTargetFile = (item as PortableDeviceFile);
                        theTargetFile.Download(localTxtPath);

                        DateTime confirmTimeStamp;
                        if (TimeConvertFromAndroid(theTargetFile.Date, out confirmTimeStamp))
                        {
                            File.SetLastWriteTime(localTxtPath, confirmTimeStamp);
                            dataTime = confirmTimeStamp;
                        }

                        retVal = true;
                        break;
                    }
                }

                // Also reached when no file matched, so true here means the folder was opened; in
                // that case dataTime is still DateTime.MinValue, which tells the caller nothing
                // was found.
                retVal = true;
            }
            catch (Exception e)
            {
                LogWriter<WPDQuickAccessor>.log_error(e.Message, e.HResult, "get_file_from_mtp_root_storage");
            }

            return retVal;
        }

        /// <summary>
        /// Copies localTxtPath into the model's root-storage subfolder under its own file name,
        /// replacing any device file with that name. Returns false when the local file is missing,
        /// when the folder cannot be opened (logged as info), or when a step throws (logged as
        /// error).
        /// </summary>
        public bool write_text_file_to_mtp_root_storage(string modelName, string targetSubFolderName, string localTxtPath)
        {
            bool retVal = false;

            if (!File.Exists(localTxtPath))
            {
                return retVal;
            }

            PortableDeviceFolder wpdFolder = null;
            PortableDeviceFile theSameFile = null;

            try
            {
                if (false == open_or_create_folder_of_the_root_storage_for_specific_device(
                              modelName,
                              targetSubFolderName,
                              out wpdFolder))
                {
                    LogWriter<WPDQuickAccessor>.log_info(
                        "open_or_create_folder_of_the_root_storage_for_specific_device failed",
                        "write_text_file_to_mtp_root_storage");
                    return retVal;
                }
                LogWriter<WPDQuickAccessor>.log_trace(
                    string.Format("Get RootFolder Path : {0}\\{1}\\{2}", modelName, wpdFolder.Name, targetSubFolderName),
                    "write_text_file_to_mtp_root_storage");

                //ENSURE THE ROOT CONTAINS THE INPUT FILE
                wpdFolder.Refresh();
                // Only a file counts as a match; if the name belongs to a folder, the copy goes
                // ahead beside it.
                if (false == get_same_android_file(Path.GetFileName(localTxtPath), wpdFolder.Files, out theSameFile))
                {
                    wpdFolder.CopyToThis(localTxtPath);
                }
                else
                {
                    //DELETE EXISTING FILE
                    theSameFile.Delete();
                    // A short pause between deleting the device file and copying a file of the
                    // same name back.
                    System.Threading.Thread.Sleep(150);

                    //RE-COPY INPUT FILE
                    wpdFolder.CopyToThis(localTxtPath);
                }

                retVal = true;
            }
            catch (Exception e)
            {
                LogWriter<WPDQuickAccessor>.log_error(e.Message, e.HResult, "write_text_file_to_mtp_root_storage");
            }

            return retVal;
        }

        /// <summary>
        /// Same delete-and-copy replacement as write_text_file_to_mtp_root_storage, but the folder
        /// comes from a full backslash path through GetFolder, which creates missing subfolders.
        /// </summary>
        public bool write_txt_file_to_mtp_device(string targetMTPFolder, string localTxtPath)
        {
            bool retVal = false;

            if (!File.Exists(localTxtPath))
            {
                return retVal;
            }

            PortableDeviceFolder wpdFolder = null;
            PortableDeviceFile theSameFile = null;

            try
            {
                wpdFolder = GetFolder(this._devCollection, targetMTPFolder);
                // GetFolder returns null when the device or the storage named in the path is not
                // found.
                if (wpdFolder == null)
                {
                    return retVal;
                }

                //ENSURE THE ROOT CONTAINS THE INPUT FILE
                wpdFolder.Refresh();
                if (false == get_same_android_file(Path.GetFileName(localTxtPath), wpdFolder.Files, out theSameFile))
                {
                    wpdFolder.CopyToThis(localTxtPath);
                }
                else
                {
                    //DELETE EXISTING FILE
                    theSameFile.Delete();
                    System.Threading.Thread.Sleep(150);

                    //RE-COPY INPUT FILE
                    wpdFolder.CopyToThis(localTxtPath);
                }

                retVal = true;
            }
            catch (Exception e)
            {
                LogWriter<WPDQuickAccessor>.log_error(e.Message, e.HResult, "write_txt_file_to_mtp_device");

            }

            return retVal;
        }

        /// <summary>
        /// Finds the device by model name and a fixed manufacturer string, takes its root storage
        /// and returns the child named targetFolderName, creating it when absent. Returns false
        /// with folder null when the device or root storage is missing. Exceptions from the device
        /// calls propagate; both public callers catch and log them.
        /// </summary>
        public bool open_or_create_folder_of_the_root_storage_for_specific_device(string deviceModelName
                                                                                 , string targetFolderName
                                                                                 , out PortableDeviceFolder folder)
        {
            bool retVal = false;

            folder = null;
            PortableDeviceDevice device = GetDevice(this._devCollection, deviceModelName, "asus");
            if (device == null)
            {
                return retVal;
            }

            PortableDeviceStorage rootFolder = device.GetRootStorageSpace;
            if (rootFolder == null)
            {
                return retVal;
            }

            rootFolder.Refresh();
            PortableDeviceFolder tmpTarget = rootFolder;

            // READ DIRECTORY of THE ROOT!!
            bool foundOurFolder = false;
            // The first root child with a matching name is taken, and the scan stops there.
            foreach (PortableDeviceObject folderItem in tmpTarget.Files)
            {
                if (folderItem.Name == targetFolderName)
                {
                    foundOurFolder = true;
                    tmpTarget = folderItem as PortableDeviceFolder;
                    break;
                }
            }

            //Try To Get Lock!!
            lock (this)
            {
                //IF NOT EXIST
                if (false == foundOurFolder)
                {
                    //CREATE TARGET FOLDER!
                    tmpTarget = tmpTarget.CreateFolder(targetFolderName);

                    // The one-second pause comes before the refresh that loads the new folder's
                    // contents for callers.
                    System.Threading.Thread.Sleep(1000);

                    //Update The New Folder For WindowsPortableDrive!
                    tmpTarget.Refresh();
                }

                folder = tmpTarget;
            }
            retVal = true;

            return retVal;
        }

        /// <summary>
        /// Returns true with the first object named filename when that object is a file. If the
        /// first name match is a folder, tmpFile stays null and the result is false; later objects
        /// with the same name are not examined.
        /// </summary>
        private static bool get_same_android_file(string filename, IList<PortableDeviceObject> list, out PortableDeviceFile tmpFile)
        {
            bool retVal = false;

            tmpFile = null;
            foreach (PortableDeviceObject item in list)
            {
                if (item.Name == filename)
                {
                    tmpFile = item as PortableDeviceFile;
                    break;
                }
            }

            if (tmpFile != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Splits pathAndroid on backslashes. Segment 0 is the device name, matched together with
        /// the fixed manufacturer, segment 1 is the storage name, and the rest are successive
        /// subfolders. Missing subfolders are created, so the result is the deepest folder; it is
        /// null only when the device or storage is absent. Exceptions are rethrown to the caller.
        /// </summary>
        private static PortableDeviceFolder GetFolder(PortableDeviceCollection devCollection, string pathAndroid)
        {
            PortableDeviceFolder retVal = null;

            try
            {
                // \\*\BODZY R2\??????\sysnc\contacts\index.txt
                string[] segs = pathAndroid.Split('\\');
                PortableDeviceDevice device = GetDevice(devCollection, segs[0], "asus");
                if (device == null)
                {
                    return retVal;
                }

                PortableDeviceStorage storage = GetSpace(device, segs[1]);
                if (storage == null)
                {
                    return retVal;
                }

                storage.Refresh();
                PortableDeviceFolder tmpTarget = storage;
                // With segments {dev, storage, a, b} the loop visits a and then b; with only two
                // segments it does not run, and the storage itself is returned.
                for (int i = 2; i < segs.Length; i++)
                {
                    bool exist = false;
                    // READ DIRECTORY!!
                    foreach (PortableDeviceObject item in tmpTarget.Files)
                    {
                        if (item.Name == segs[i])
                        {
                            exist = true;
                            tmpTarget = item as PortableDeviceFolder;
                            break;
                        }
                    }

                    if (!exist)
                    {
                        tmpTarget.CreateFolder(segs[i]);

                        tmpTarget.Refresh();
                        // Retries the same segment: after creating b and refreshing, i drops back
                        // by one and the loop increment returns to b. The rescan now finds b and
                        // descends into it.
                        i = i - 1;
                    }
                }

                retVal = tmpTarget;
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Refreshes the device and returns its first child named name, cast as a storage; null
        /// when nothing matches.
        /// </summary>
        private static PortableDeviceStorage GetSpace(PortableDeviceDevice dev, string name)
        {
            PortableDeviceStorage retVal = null;
            try
            {
                dev.Refresh();
                foreach (PortableDeviceObject item in dev.Files)
                {
                    if (item.Name == name)
                    {
                        retVal = item as PortableDeviceStorage;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Recursively mirrors a device folder into the PC directory path. Subfolders become
        /// directories, created when absent, and are walked depth-first. A file is downloaded when
        /// it is absent locally or when its device time differs from the local write time.
        /// </summary>
        private static void PrepareCopyFromAndroid(string path, PortableDeviceFolder folder)
        {
            folder.Refresh();
            foreach (PortableDeviceObject item in folder.Files)
            {
                string target = Path.Combine(path, item.Name);
                if (item is PortableDeviceFolder)
                {
                    if (!Directory.Exists(target))
                    {
                        Directory.CreateDirectory(target);
                    }
                    PrepareCopyFromAndroid(target, item as PortableDeviceFolder);
                }
                else    // IS A FILE, NOT FOLDER
                {
                    if (File.Exists(target))
                    {
                        FileInfo finfo = new FileInfo(target);
                        PortableDeviceFile androidFile = item as PortableDeviceFile;

                        //CHECK WITH DATATIME
                        if (IsSourceFileNewer(androidFile, finfo))
                        {
                            androidFile.Download(target);
                        }
                    }
                    else
                    {
                        PortableDeviceFile androidFile = item as PortableDeviceFile;
                        androidFile.Download(target);
                    }
                }
            }
        }

        /// <summary>
        /// Despite the name, true means the converted device time differs from the PC file's
        /// LastWriteTime in either direction; false when either argument is null or the times are
        /// equal. The device time has whole-second precision, so equality holds for files stamped
        /// by this class but can fail for PC files carrying sub-second times.
        /// </summary>
        private static bool IsSourceFileNewer(PortableDeviceFile androidFile, FileInfo windowsFile)
        {
            bool retVal = false;

            if (windowsFile == null || androidFile == null)
            {

            }
            else
            {
                DateTime androidFileLastWriteTime;
                if (TimeConvertFromAndroid(androidFile.Date, out androidFileLastWriteTime))
                {
                    if (androidFileLastWriteTime != windowsFile.LastWriteTime)
                    {
                        retVal = true;
                    }
                }
            }


            return retVal;
        }

        /// <summary>
        /// Parses year/month/day:hour:minute:second.fraction. Splitting on '/' gives year, month
        /// and a tail; the tail split on ':' gives day, hour, minute and seconds, and the part
        /// after '.' is dropped. A field that fails to parse becomes 0, which makes the DateTime
        /// constructor throw for year, month or day. That exception, like one from too few
        /// segments, is rethrown, so the method either returns true or throws.
        /// </summary>
        private static bool TimeConvertFromAndroid(string androidDate, out DateTime ret)
        {
            bool retVal = false;

            ret = DateTime.Now;
            try
            {
                string[] timeGroup = androidDate.Split('/');
                string[] timeSpanGroup = timeGroup[2].Split(':');

                int[] timeParts = new int[6];
                int.TryParse(timeGroup[0], out timeParts[0]);
                int.TryParse(timeGroup[1], out timeParts[1]);
                int.TryParse(timeSpanGroup[0], out timeParts[2]);
                int.TryParse(timeSpanGroup[1], out timeParts[3]);
                int.TryParse(timeSpanGroup[2], out timeParts[4]);
                string[] secondParts = timeSpanGroup[3].Split('.');
                int.TryParse(secondParts[0], out timeParts[5]);

                ret = new DateTime(timeParts[0], timeParts[1], timeParts[2], timeParts[3], timeParts[4], timeParts[5]);
                retVal = true;
            }
            catch (Exception e)
            {
                throw e;
            }
            return retVal;
        }

        /// <summary>
        /// Refreshes the collection, then returns the first device whose name equals name exactly
        /// and whose manufacturer equals manufacturer ignoring case (both are lowered before
        /// comparing); null when none matches.
        /// </summary>
        private static PortableDeviceDevice GetDevice(PortableDeviceCollection devCollection, string name, string manufacturer)
        {
            PortableDeviceDevice retVal = null;

            string target = manufacturer.ToLower();
            try
            {
                devCollection.Refresh();
                foreach (PortableDeviceDevice item in devCollection.Files)
                {
                    if (item.Name == name && item.Manufacturer.ToLower() == target)
                    {
                        retVal = item;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }
    }
}
