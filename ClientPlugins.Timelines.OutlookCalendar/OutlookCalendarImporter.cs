/*
 * Lists the Outlook folders whose default item type is appointments, as backslash-joined paths
 * with their EntryIDs, using late-bound COM calls through reflection. GetAllCalendarFolders starts
 * Outlook, gets the MAPI namespace and its top-level Folders collection, and hands that collection
 * to FolderWalker. FolderWalker walks each level with GetFirst/GetNext, records calendar folders
 * and recurses into subfolders, carrying the parent path and depth down. Invoke is the reflection
 * helper that both partial files use for every member access.
 */
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static partial class OutlookCalendarImporter
    {
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var folderlist = new List<OutlookCalendarFolder>();

            // This call sits outside the try, so if Outlook cannot be created the exception
            // propagates and the finally block never runs.
            var outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

            try
            {
                var ns = outlook.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.InvokeMethod, null, outlook, new object[] { "mapi" });

                var folders = ns.GetType().InvokeMember("Folders", System.Reflection.BindingFlags.GetProperty, null, ns, new object[] { });

                // Depth 0 and an empty parent name mean top-level stores appear under their bare
                // names rather than with a leading backslash.
                FolderWalker(folderlist, String.Empty, folders, 0);
                Marshal.ReleaseComObject(ns);
                Marshal.ReleaseComObject(folders);
            }
            finally
            {
                if (outlook != null)
                    Marshal.ReleaseComObject(outlook);
            }

            return folderlist;
        }

        /// <summary>
        /// Descends into a folder's children when the folder is a calendar or the depth is at most
        /// 1. For store (0) › Inbox (1) › Sub (2), Sub is still listed if it is a calendar, but
        /// Sub's children are walked only if Sub itself is a calendar.
        /// </summary>
        static void FolderWalker(List<OutlookCalendarFolder> folderlist, string parentFolderName, object folders, int depth)
        {
            object currentFolder = Invoke(folders, "GetFirst", BindingFlags.InvokeMethod);

            while (currentFolder != null)
            {
                // A failure on one folder is logged and the walk continues; the finally block
                // releases the folder and moves to the next sibling either way, so one bad folder
                // cannot stall the loop.
                try
                {
                    var foldertype = Invoke(currentFolder, "DefaultItemType", BindingFlags.GetProperty, null);
                    var name = Invoke(currentFolder, "Name", BindingFlags.GetProperty);

                    if ((int)foldertype == 1) // Appointment type (https://msdn.microsoft.com/en-us/library/office/Outlook.OlItemType)
                    {
                        var id = Invoke(currentFolder, "EntryID", BindingFlags.GetProperty);

                        // For parent "Mailbox" and folder "Calendar" the stored name is
                        // "Mailbox\Calendar"; the EntryID is kept as text.
                        folderlist.Add(new OutlookCalendarFolder()
                        {
                            Name = String.IsNullOrEmpty(parentFolderName) ? name.ToString() : parentFolderName + @"\" + (name == null ? null : name.ToString()),
                            Id = id.ToString()
                        });
                    }
                    var subfolders = Invoke(currentFolder, "Folders", BindingFlags.GetProperty);

                    if ((int)foldertype == 1 || depth <= 1)
                    {
                        // The child level receives the same path that was built for this folder,
                        // so paths grow by one segment per level.
                        FolderWalker(folderlist, String.IsNullOrEmpty(parentFolderName) ? name.ToString() : parentFolderName + @"\" + (name == null ? null : name.ToString()), subfolders, depth + 1);
                    }
                    Marshal.ReleaseComObject(subfolders);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(currentFolder);
                    currentFolder = Invoke(folders, "GetNext", BindingFlags.InvokeMethod);
                }
            }
        }

        /// <summary>
        /// Invokes a named member on the object's runtime type, passing the params array as the
        /// argument list.
        /// </summary>
        private static object Invoke(object thisObject, string methodName, BindingFlags bindingFlags, params object[] parameters)
        {
            return thisObject.GetType().InvokeMember(methodName, bindingFlags, null, thisObject, parameters);
        }
    }
}
