/*
 * File system helpers for setup: delete or copy folder trees, remove a folder as far as possible
 * while scheduling locked items for deletion at reboot, total a folder's size, and read the
 * machine TEMP path. Most failures are logged and reported through return values; CopyAll and
 * GetDirectorySize let exceptions propagate.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;

#endregion

namespace Evritra.VantageService.InstallerHelper.Utilities
{
    public class DirectoryUtil
    {
        /// <summary>
        /// Returns true when there is nothing to delete (null, empty or missing folder). Otherwise
        /// it deletes recursively and returns false, after logging, on any failure.
        /// </summary>
        public static bool DeleteFolder(string folderName)
        {
            var result = false;

            if (string.IsNullOrEmpty(folderName) || !Directory.Exists(folderName))
            {
                Logger.Trace("Skip DeleteFolder: " + folderName + " cause param is null/empty or folder does not exist.");
                return true;
            }

            try
            {
                Logger.Info("DeleteFolder: " + folderName);
                Directory.Delete(folderName, true);
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Info("Exception while DirectoryUtil.DeleteFolder(" + folderName + "). ErrMsg: " + ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns false without copying when either name is empty or the source is missing.
        /// Exceptions from CopyAll are logged and give false, possibly after a partial copy.
        /// </summary>
        public static bool CopyFolder(string fromFolder, string toFolder)
        {
            var result = false;

            if (string.IsNullOrEmpty(fromFolder) || string.IsNullOrEmpty(toFolder) || !Directory.Exists(fromFolder))
            {
                Logger.Info("Skip CopyFolder from: " + fromFolder + " to :" + toFolder + " cause either one of the folder is null/empty or fromFolder not exist");
                return false;
            }

            try
            {
                Logger.Info("CopyFolder from: " + fromFolder + " to : " + toFolder);

                var from = new DirectoryInfo(fromFolder);
                var to = new DirectoryInfo(toFolder);
                CopyAll(from, to);

                result = true;
            }
            catch (Exception ex)
            {
                Logger.Info("Exception while DirectoryUtil.CopyFolder(" + fromFolder + ", " + toFolder + "). ErrMsg: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Creates the target if needed, overwrites files with the same name and recurses into each
        /// subfolder. Files in the target that aren't in the source stay, and exceptions propagate
        /// to the caller.
        /// </summary>
        public static void CopyAll(DirectoryInfo from, DirectoryInfo to)
        {
           
            if (!Directory.Exists(to.FullName))
            {
                Directory.CreateDirectory(to.FullName);
            }

            foreach (FileInfo fi in from.GetFiles())
            {
                fi.CopyTo(Path.Combine(to.FullName, fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in from.GetDirectories())
            {
                var nextTargetSubDir = to.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Deletes top-level files, recurses into subfolders except excludeFolder, and removes the
        /// folder once it is empty. Any item whose delete throws is registered with MoveFileEx for
        /// deletion at the next reboot. A folder still holding a locked file is not empty, so it is
        /// left without being scheduled. Exceptions reaching the outer catch are ignored.
        /// </summary>
        public static void TryDeleteDirectory(string folder, string excludeFolder = null)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    return;
                }

                Logger.Info("TryDeleteDirectory(" + folder + ")");
                // try to the delete file first
                var files = Directory.GetFiles(folder, "*", SearchOption.TopDirectoryOnly);

                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Pending delete file: " + file + ". " + ex.Message);
                        NativeMethods.MoveFileEx(file, null, NativeMethods.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                    }
                }

                var subfolders = Directory.GetDirectories(folder, "*", SearchOption.TopDirectoryOnly);

                foreach (var subfolder in subfolders)
                {
                    // This is an exact, case-sensitive comparison against the full path returned
                    // by GetDirectories, so excludeFolder must be spelled the same way.
                    if (subfolder.Equals(excludeFolder))
                    {
                        Logger.Debug("skipping " + excludeFolder);
                        continue;
                    }

                    Logger.Info("Recursive pending delete folder: " + subfolder);

                    TryDeleteDirectory(subfolder, excludeFolder);
                }

                try
                {
                    if (!Directory.GetDirectories(folder).Any() && !Directory.GetFiles(folder).Any())
                    {
                        Directory.Delete(folder);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("Pending delete folder: " + folder + ". " + ex.Message);
                    NativeMethods.MoveFileEx(folder, null, NativeMethods.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums file lengths in this folder and, when recursive, in its subfolders, which are
        /// processed in parallel; Interlocked.Add keeps the shared total correct across threads. A
        /// null or missing folder gives 0.
        /// </summary>
        public static long GetDirectorySize(DirectoryInfo directoryInfo, bool recursive = true)
        {
            long startDirectorySize = 0;

            if (directoryInfo == null || !directoryInfo.Exists)
            {
                return startDirectorySize;
            }

            var fileInfoList = directoryInfo.GetFiles();
            foreach (var fileInfo in fileInfoList)
            {
                var size = fileInfo.Length;
                Interlocked.Add(ref startDirectorySize, size);
            }

            if (recursive)
            {
                var dirList = directoryInfo.GetDirectories();
                Parallel.ForEach(dirList, subDirectory =>
                {
                    var size = GetDirectorySize(subDirectory, recursive);
                    Interlocked.Add(ref startDirectorySize, size);
                });
            }

            return startDirectorySize;
        }

        /// <summary>
        /// Returns the machine-level TEMP path, or an empty string when it isn't set.
        /// </summary>
        public static string GetSysTempPath()
        {
            return Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) ?? "";
        }
    }
}
