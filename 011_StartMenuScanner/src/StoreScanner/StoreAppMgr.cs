/*
 * Scans the Windows Store packages installed for the current user and caches one entry per app.
 * CacheAppList runs ScanApps and then GenerateAppIcons on a thread-pool task. ScanApps refills the
 * shared _apps list, and GenerateAppIcons copies each app's logo into EnvironmentPath.AppIconsDir
 * and records the copied file name on the entry. GetAppsInfo reads _apps afterwards and projects
 * it into plain AppItem objects, so callers see only what the last completed scan produced. The
 * instance is created lazily through Instanse. The two IconToPng helpers are static utilities that
 * render icons into transparent PNGs.
 */
using Logging;
using StartMenuScanner.StartMenuScanner;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
namespace StartMenuScanner.StoreScanner
{
    public class StoreAppMgr
    {
        /// <summary>
        /// Null until the first scan that finds packages; written by ScanApps and GenerateAppIcons,
        /// read by GetAppsInfo.
        /// </summary>
        List<StoreAppItem> _apps;

        private static StoreAppMgr _instanse;

        public static StoreAppMgr Instanse
        {
            get
            {
                if (_instanse == null)
                {
                    _instanse = new StoreAppMgr();
                }
                return _instanse;
            }
        }

        /// <summary>
        /// Awaiting the returned task is the way to know _apps and its MetroIconPath values are
        /// complete before calling GetAppsInfo.
        /// </summary>
        public Task CacheAppList()
        {
            return Task.Run(() 
                => 
                {
                    ScanApps();
                    GenerateAppIcons();
                });
        }

        /// <summary>
        /// 扫描应用列表 - 后台任务
        /// </summary> 
        void ScanApps()
        {
            var packages = FindPackagesForCurrentUser();
            // The list is cleared only when packages were found, so an empty result keeps the
            // previous scan's entries.
            if (packages.Count > 0)
            {
                if (_apps == null)
                    _apps = new List<StoreAppItem>();

                _apps.Clear();
                foreach (var package in packages)
                {
                    try
                    {
                        var entries = package.GetAppListEntries();
                        // Framework and resource packages, and packages with no app list entries,
                        // have nothing launchable and are skipped.
                        if (package.IsFramework || package.IsResourcePackage || entries.Count == 0)
                            continue;

                        // One package can yield several entries, one per app it contains; a
                        // failure here skips only this package after logging.
                        var storeApps = StoreAppItem.Create(package);
                        if (storeApps.Count > 0)
                        {
                            foreach(var appItem in storeApps)
                            {
                                _apps.Add(appItem);
                            }
                           
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, $"App Create Has an Exception {ex.Message}");
                    }
                }
            }
        }


        #region store app use
        /// <summary>
        /// Returns null if the lookup throws; the error is logged, and the closing log line is
        /// written in either case.
        /// </summary>
        List<Package> FindPackagesForCurrentUser()
        {
            PackageManager pm = new PackageManager();

            List<Package> packages = null;
            try
            {
                // PackageManager is queried by the current user's SID string, not by user name.
                string userId = WindowsIdentity.GetCurrent().User.ToString();
                packages = pm.FindPackagesForUser(userId).ToList();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"FindPackagesForCurrentUser failed, error<{ex.Message}>");
            }

            Logger.Log(Logger.LogSeverity.Info, "FindPackagesForCurrentUser end...");
            return packages;
        }

        #region 为应用程序提取logo到指定目录
        void GenerateAppIcons()
        {
            Logger.Log(Logger.LogSeverity.Info, "GenerateAppIcons begin.");

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(EnvironmentPath.AppIconsDir);

            using (SysWow64Redirct sysNative = new SysWow64Redirct())
            {
                // The copy loop runs between Disable and Enable on the SysWow64Redirct object,
                // which the using block also disposes.
                sysNative.Disable();

                for (int i = 0; i < _apps.Count; i++)
                {
                    // The PNG is named after ProcessName, so apps sharing a process name share one
                    // file, and the later app in the list overwrites it.
                    var icon = _apps[i].ProcessName + ".png";
                    var pngName = EnvironmentPath.AppIconsDir + "\\" + icon;
                    bool bExtract = false;
                    if (File.Exists(_apps[i].IconPath))
                    {
                        bExtract = CopyLogoFile(pngName, _apps[i].IconPath);
                    }

                    // When the logo is missing or the copy fails, MetroIconPath keeps its earlier
                    // value.
                    if (bExtract)
                    {
                        _apps[i].MetroIconPath = icon;
                    }
                }

                sysNative.Enable();
            }
        }

        /// <summary> 提取logo，保存到流菜单类型，xml格式，appId.png 格式 </summary>
        /// <param name="fileName">应用名称</param>
        /// <param name="iconIndex">图标索引</param>
        /// <param name="pngName">转换后指定的图片名称</param>
        /// <param name="width">转换后指定的宽度</param>
        /// <param name="height">转换后指定的高度</param>
        /// <returns></returns>
        public static bool FileIconToPng(string fileName, int iconIndex, string pngName, int width = 32, int height = 32)
        {
            // Rejects empty arguments, and a destination equal to the source ignoring case, so the
            // source file is never overwritten by its own rendering.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(pngName) || string.Compare(fileName, pngName, true) == 0)
                return false;

            bool bRet = false;
            Bitmap objPic = null;
            System.Drawing.Graphics g = null;
            try
            {
                // Tries three icon sources in turn; if all give null, DrawIcon throws, which is
                // logged and returns false.
                System.Drawing.Icon objIcon = SystemIcon.GetIcon1(fileName, iconIndex);
                if (objIcon == null)
                {
                    objIcon = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
                }

                if (objIcon == null)
                {
                    objIcon = SystemIcon.GetIcon(fileName, true);
                }

                // Draws onto a transparent canvas of the requested size, 32 by 32 by default, so
                // the icon is scaled to fit.
                objPic = new Bitmap(width, height);
                g = System.Drawing.Graphics.FromImage(objPic);

                g.Clear(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                g.DrawIcon(objIcon, new System.Drawing.Rectangle(0, 0, objPic.Width, objPic.Height));

                objPic.Save(pngName, System.Drawing.Imaging.ImageFormat.Png);
                bRet = true;
            }
            catch (System.Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"FileIconToPng Has an Exception {ex.Message}");
            }
            finally
            {
                if (objPic != null)
                    objPic.Dispose();

                if (g != null)
                    g.Dispose();
            }

            return bRet;
        }

        /// <summary> 提取logo，保存到流菜单类型，xml格式，appId.png 格式 </summary>
        /// <param name="dirName">目录-类型</param>
        /// <param name="pngName">转换后指定的图片名称-名称</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static bool DirIconToPng(string dirName, string pngName, int width = 32, int height = 32)
        {
            if (string.IsNullOrEmpty(dirName) || string.IsNullOrEmpty(pngName) || string.Compare(dirName, pngName, true) == 0)
                return false;

            bool bRet = false;
            Bitmap objPic = null;
            System.Drawing.Graphics g = null;
            try
            {
                System.Drawing.Icon objIcon = SystemIcon.GetDirectoryIcon(dirName, true);

                // With no directory icon, nothing is written and false is returned.
                if (objIcon != null)
                {
                    objPic = new Bitmap(width, height);
                    g = System.Drawing.Graphics.FromImage(objPic);

                    g.Clear(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                    g.DrawIcon(objIcon, new System.Drawing.Rectangle(0, 0, objPic.Width, objPic.Height));

                    objPic.Save(pngName, System.Drawing.Imaging.ImageFormat.Png);
                    bRet = true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"DirIconToPng Has an Exception {ex.Message}");
            }
            finally
            {
                if (objPic != null)
                    objPic.Dispose();

                if (g != null)
                    g.Dispose();
            }

            return bRet;
        }

        /// <summary> 拷贝MSIX里的logo文件 </summary>
        /// <param name="destFile"></param>
        /// <param name="srcFileFullPath"></param>
        /// <returns></returns>
        public static bool CopyLogoFile(string destFile, string srcFileFullPath)
        {
            // Starts true and turns false only when the delete or copy throws; the error is
            // logged.
            bool bRet = true;

            try
            {
                // The existing destination is deleted first, and the copy also overwrites, so a
                // stale logo is always replaced.
                if (File.Exists(destFile))
                    File.Delete(destFile);//先删除

                File.Copy(srcFileFullPath, destFile, true);
            }
            catch (Exception e)
            {
                bRet = false;
                Logger.Log(Logger.LogSeverity.Error, $"CopyLogoFile failed, error<{e.Message}>");
            }

            return bRet;
        }
        #endregion
        #endregion
        #region 提供对外的访问函数

        /// <summary> 获取windows store应用列表信息 </summary>
        /// <returns></returns>
        public List<AppItem> GetAppsInfo()
        {
            Logger.Log(Logger.LogSeverity.Info, $"SaveAppsInfo begin.");

            // Each entry is copied into a new AppItem, so callers may append to or change the
            // returned list without touching _apps. Before any scan, _apps is null, Select throws,
            // and the empty list is returned instead.
            List<AppItem> apps = new List<AppItem>();
            try
            {
                // 将windows store应用列表转换为外包提供的结构
                apps = _apps.Select(v => new AppItem
                {
                    ProcessName = v.ProcessName,
                    OriginProcessName = v.OriginProcessName,
                    DisplayName = v.DisplayName,
                    TargetPath = v.TargetPath,
                    MetroIconPath = v.MetroIconPath
                }).ToList();

            }
            catch (Exception)
            {
                // 出错后，返回一个空列表
            }
            return apps;
        }
        #endregion
    }   
}
