/*
 * Finds and opens pages in Internet Explorer through SHDocVw shell window automation. ShellWindows
 * lists both the open IE and File Explorer windows, and is_internet_explorer keeps only those
 * hosted by iexplore. get_desktop_ie_address_List returns the addresses of the IE windows.
 * open_ie_address sets the current user's AssociationActivationMode value to 2, then starts a new
 * IE instance, opens a tab in an existing IE window, or brings forward the tab already showing the
 * URL; afterwards it writes the saved value back. The static _missing fills the omitted arguments
 * of every Navigate2 call.
 */
using Microsoft.Win32;
using SHDocVw;
using System.IO;
using System.Reflection;
using System.Threading;
using System;
using System.Collections.Generic;

namespace WebSyncAgent
{
    public class IEInstanceHelper
    {
        /// <summary>
        /// Navigate2 takes its optional arguments by ref, so Type.Missing is kept in a static field
        /// that can be passed by ref and reused by every call.
        /// </summary>
        static object _missing = Type.Missing;

        /// <summary>
        /// Returns an empty list when no IE window is open; File Explorer windows also appear in
        /// ShellWindows and are left out by the filter.
        /// </summary>
        public static List<string> get_desktop_ie_address_List()
        {
            List<string> ieList = new List<string>();
            var shellWindows = new ShellWindowsClass();
            foreach (InternetExplorer ie in shellWindows)
            {
                if (is_internet_explorer(ie))
                {
                    ieList.Add(ie.LocationURL);
                }
            }
            return ieList;
        }

        /// <summary>
        /// FullName is the path of the host executable, so "...\IEXPLORE.EXE" becomes "iexplore"
        /// and matches, while "...\explorer.exe" becomes "explorer" and does not; ToLower makes the
        /// test case-insensitive.
        /// </summary>
        private static bool is_internet_explorer(InternetExplorer window)
        {
            return Path.GetFileNameWithoutExtension(window.FullName).ToLower().Equals("iexplore");
        }

        /// <summary>
        /// Both calls in open_ie_address ignore the returned object.
        /// </summary>
        private static InternetExplorer open_internet_explorer_instance(string url)
        {
            LogWriter<IEInstanceHelper>.log_info("enter", "open_internet_explorer_instance");
            InternetExplorer ie = new InternetExplorerClass();
            object urlobj = url;
            // Only the URL is given; Flags, TargetFrameName, PostData and Headers are passed as
            // missing, so the page opens in this new window.
            ie.Navigate2(ref urlobj, ref _missing, ref _missing, ref _missing, ref _missing);
            // A newly created instance stays hidden until Visible is set.
            ie.Visible = true;
            LogWriter<IEInstanceHelper>.log_info("quit", "open_internet_explorer_instance");
            return ie;
        }
        
        private  static void open_new_internet_explorer_tab(InternetExplorer ie, string url)
        {
            LogWriter<IEInstanceHelper>.log_info("enter", "open_new_internet_explorer_tab");
            object urlobj = url;
            // navOpenInNewTab (0x0800) makes Navigate2 add a tab to this window instead of
            // replacing its current page.
            object flag = BrowserNavConstants.navOpenInNewTab;
            ie.Navigate2(ref urlobj, ref flag, ref _missing, ref _missing, ref _missing);
            ie.Visible = true;
            LogWriter<IEInstanceHelper>.log_info("quit", "open_new_internet_explorer_tab");
        }
        
        /// <summary>
        /// Opens or brings forward url. AssociationActivationMode is set to 2 for the duration of
        /// the call and then restored. Returns true once url is open, also when bringing its tab
        /// forward failed.
        /// </summary>
        public static bool open_ie_address(string url)
        {
            bool ret = false;

            LogWriter<IEInstanceHelper>.log_info("enter", "open_ie_address");
            // Its Count covers File Explorer windows too, so a nonzero count does not mean an IE
            // window is open.
            ShellWindows shellWindows = new ShellWindowsClass();

            RegistryKey currentUserKey = null;
            // The registry view follows the bitness of the operating system, not of this process.
            if (Environment.Is64BitOperatingSystem)
            {
                currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            }
            else
            {
                currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
            string subKeyName = @"Software\Microsoft\Internet Explorer\Main";
            // The key is opened writable because the value is changed here and restored at the
            // end.
            RegistryKey mainKey = currentUserKey.OpenSubKey(subKeyName, true);

            // If the read fails, for example because the value is absent and the null cannot be
            // cast to int, the catch only logs and 0 is what the restore writes back.
            int regValue = 0;
            try
            {
                regValue = (int)mainKey.GetValue("AssociationActivationMode");
            }
            catch (Exception ex)
            {
                LogWriter<IEInstanceHelper>.log_error(ex.Message, ex.HResult, "open_ie_address");
            }
            mainKey.SetValue("AssociationActivationMode", 2, RegistryValueKind.DWord);

            if (shellWindows.Count == 0)
            {
                LogWriter<IEInstanceHelper>.log_info("shellWindows.Count == 0", "open_ie_address");
                open_internet_explorer_instance(url);
                ret = true;
            }
            else
            {
                LogWriter<IEInstanceHelper>.log_info("shellWindows.Count != 0", "open_ie_address");
                bool isFound = false;
                InternetExplorer foundIE = null;
                foreach (InternetExplorer ie in shellWindows)
                {
                    if (ie.LocationURL == url)
                    {
                        isFound = true;
                        foundIE = ie;
                    }
                }
                
                if (isFound == false)
                {
                    LogWriter<IEInstanceHelper>.log_info("!isFind", "open_ie_address");
                    // The first IE window gets the new tab; File Explorer windows are passed over,
                    // and with none of IE's a new IE process is started.
                    InternetExplorer firstIE = null;
                    foreach (InternetExplorer ie in shellWindows)
                    {
                        if (is_internet_explorer(ie))
                        {
                            firstIE = ie;
                            break;
                        }
                    }
                    if (firstIE != null)
                    {
                        open_new_internet_explorer_tab(firstIE, url);
                    }
                    else
                    {
                        open_internet_explorer_instance(url);
                    }
                    ret = true;

                }
                else
                {
                    int retryCount = 0;
                    if (foundIE != null)
                    {
                        bool activated = false;
                        // A failure advances retryCount twice, so there are at most two attempts.
                        while (activated == false && retryCount++ < 3)
                        {
                            try
                            {
                                LogWriter<IEInstanceHelper>.log_info(string.Format("now to active {0}", url), "open_ie_address");
                                // HWND is the handle of the found window's top-level frame;
                                // TabActivator is given that handle and the url.
                                IntPtr iptr = new IntPtr(foundIE.HWND);
                                new TabActivator(iptr).ActivateByTabsUrl(url);
                                activated = true;
                                LogWriter<IEInstanceHelper>.log_info("Activate successfully", "open_ie_address");
                            }
                            catch (Exception ex)
                            {
                                LogWriter<IEInstanceHelper>.log_error(ex.Message, ex.HResult, "open_ie_address");
                                retryCount++;
                                // The pause is 20 ms before the next attempt.
                                Thread.Sleep(20);
                            }
                        }
                    }
                    ret = true;
                }
            }

            // An exception earlier in the method skips this restore and the Closes.
            mainKey.SetValue("AssociationActivationMode", regValue, RegistryValueKind.DWord);
            // Both registry keys are closed only after the value has been written back.
            mainKey.Close();
            currentUserKey.Close();

            return ret;
        }

        /// <summary>
        /// These are bit flags for Navigate2's Flags argument and may be combined with |; only
        /// navOpenInNewTab is passed in this class.
        /// </summary>
        public enum BrowserNavConstants
        {
            navOpenInNewWindow = 0x1,
            navNoHistory = 0x2,
            navNoReadFromCache = 0x4,
            navNoWriteToCache = 0x8,
            navAllowAutosearch = 0x10,
            navBrowserBar = 0x20,
            navHyperlink = 0x40,
            navEnforceRestricted = 0x80,
            navNewWindowsManaged = 0x0100,
            navUntrustedForDownload = 0x0200,
            navTrustedForActiveX = 0x0400,
            navOpenInNewTab = 0x0800,
            navOpenInBackgroundTab = 0x1000,
            navKeepWordWheelText = 0x2000,
        };
    }
}
