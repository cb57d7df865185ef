/*
 * Builds a cached list of desktop applications from the per-user and all-users Start Menu folders.
 * It renders an icon PNG for each one into a folder under the local application data folder, and
 * appends a few fixed extra entries that have embedded images. CacheAppList runs the steps on a
 * thread-pool task in a fixed order: ScanApps fills the shared _apps list, GenerateAppIcons reads
 * it and sets each item's MetroIconPath, GenerateSpecIcons renders one more shell icon, and
 * AddSpecialApp appends the extra entries. GetAppsInfo then copies _apps into AppItem records for
 * callers. SystemIcon wraps native icon calls, EnvironmentPath derives folders from special
 * folders and a registry value, and IniOperator wraps the kernel32 profile-string calls for one
 * ini file.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace StartMenuScanner.StartMenuScanner
{
    /// <summary>
    /// Keeps the scanned list as state shared through Instanse. GetAppsInfo returns an empty list
    /// until a CacheAppList task has filled _apps.
    /// </summary>
    public class DesktopAppMgr
    {
        /// <summary>
        /// Created by the first ScanApps and cleared at the start of each scan, so a repeated
        /// CacheAppList rebuilds the list instead of appending to it. The extra entries are added
        /// once after each rebuild.
        /// </summary>
        private List<DesktopAppItem> _apps;
        private static DesktopAppMgr _instanse;
        /// <summary>
        /// Creates the instance on the first read and returns that same object on every later read.
        /// </summary>
        public static DesktopAppMgr Instanse
        {
            get
            {
                if (_instanse == null)
                {
                    _instanse = new DesktopAppMgr();
                }

                return _instanse;
            }
        }

        /// <summary>
        /// The order of the steps matters. Icons are generated only for items that ScanApps
        /// collected. The extra entries come last, so GenerateAppIcons never tries to extract icons
        /// for them. An exception that escapes a step, such as a failing CreateDirectory, faults
        /// the returned Task and the later steps do not run.
        /// </summary>
        public Task CacheAppList()
        {
            return Task.Run(() =>
            {
                ScanApps();
                GenerateAppIcons();
                GenerateSpecIcons();
                AddSpecialApp();
            });
        }

        /// <summary>
        /// Collects every file path under both Start Menu roots and turns each path into a
        /// DesktopAppItem. It keeps one item per distinct entry and per OriginProcessName, and the
        /// first file seen wins. Items flagged as Explorer, document or pictures are dropped. A
        /// failure on one file is logged and skipped. A failure outside the per-file try is logged
        /// and leaves _apps as filled so far, unsorted.
        /// </summary>
        private void ScanApps()
        {
            Logger.Log(Logger.LogSeverity.Info, "ScanApps begin.");
            // The per-user Start Menu comes before the all-users one, and its files are appended
            // first. So when two items share an OriginProcessName, the per-user item is kept.
            List<string> list = EnvironmentPath.GetStartMenuPath();
            List<string> files = new List<string>();
            foreach (string item in list)
            {
                GetFilesInFolder(item, files);
            }
            SysWow64Redirct sysWow6 = null;
            try
            {
                if (this._apps == null)
                {
                    this._apps = new List<DesktopAppItem>();
                }
                this._apps.Clear();

                // Disable is called before any DesktopAppItem is created. Once the object exists,
                // the finally block disposes it on every path, whether the loop finishes or
                // throws.
                sysWow6 = new SysWow64Redirct();
                sysWow6.Disable();

                for (int i = 0; i < files.Count; i++)
                {
                    try
                    {
                        DesktopAppItem appItem = DesktopAppItem.Create(files[i]);
                        if (null != appItem)
                        {
                            if (appItem.IsExplorer) 
                            {
                                // 过滤掉Explorer
                                continue;
                            }
                            if (appItem.IsDocument)
                            {
                                // 过滤掉Document文档
                                continue;
                            }
                            if (appItem.IsPictures)
                            {
                                // 过滤掉Pictures文档
                                continue;
                            }

                            // A null Name drops the item, but an empty Name is kept.
                            if (appItem.Name != null)
                            {
                                if (!IsAppExist(appItem))
                                {
                                    // A second duplicate check. An item that is not equal to any
                                    // kept item is still skipped if a kept item already has the
                                    // same OriginProcessName. For example, two shortcut files
                                    // whose items report the same OriginProcessName produce one
                                    // entry, the first one found.
                                    int nExisit = _apps.Where(v => v.OriginProcessName == appItem.OriginProcessName).Count();
                                    if (nExisit > 0)
                                    {
                                        continue;
                                    }

                                    this._apps.Add(appItem);
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LogSeverity.Warning, "App Create Has an Exception " + e.Message);
                    }

                }
                // Enable is reached only when the loop has finished. An exception thrown before
                // this line skips it, and Dispose in the finally block is then the last call on
                // the object.
                sysWow6.Enable();
                // The sort is ordinal, so it goes by character code. Uppercase letters come before
                // lowercase ones, so "Zoom" sorts before "app" because 'Z' is 90 and 'a' is 97.
                this._apps.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));
            }

            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "ScanApps Has an Exception " + e.Message);
            }
            finally
            {
                if (sysWow6 != null)
                {
                    sysWow6.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the == operator as DesktopAppItem defines it. It is a linear search, so the
        /// duplicate checks grow with the square of the number of kept items.
        /// </summary>
        private bool IsAppExist(DesktopAppItem app)
        {
            return this._apps.Exists(appItr => app == appItr);
        }

        /// <summary>
        /// Walks the folder tree depth-first and appends the full path of every file, of any
        /// extension, to the caller's list. Each folder's subfolders are listed before its own
        /// files. A folder that does not exist adds nothing. An error while listing one folder is
        /// logged and ends only that folder's walk; paths already appended, including those from
        /// finished sibling subfolders, stay in the list.
        /// </summary>
        public void GetFilesInFolder(string filefullname, List<string> files)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(filefullname);

                if (folder.Exists)
                {
                    // 递归便利子文件
                    foreach (DirectoryInfo subfolder in folder.GetDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        GetFilesInFolder(subfolder.FullName, files);
                    }

                    // 遍历自身的文件
                    foreach (FileInfo file in folder.GetFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        files.Add(file.FullName);
                    }
                }

            }

            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "GetFilesInFolder Has an Exception " + e.Message + ", filefullname:" + filefullname);
            }
        }

        /// <summary>
        /// Writes one PNG per scanned app into AppIconsDir, named after its ProcessName.
        /// MetroIconPath is set only when the write succeeded. Apps that share a ProcessName write
        /// to the same file, and the later one overwrites the earlier.
        /// </summary>
        private void GenerateAppIcons()
        {
            Logger.Log(Logger.LogSeverity.Info, "GenerateAppIcons begin.");
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(EnvironmentPath.AppIconsDir);

            using (SysWow64Redirct sysWow6 = new SysWow64Redirct())
            {
                sysWow6.Disable();
                for (int i = 0; i < this._apps.Count; i++)
                {
                    string fileName = this._apps[i].ProcessName + ".png";
                    string outPath = EnvironmentPath.AppIconsDir + "\\" + fileName;
                    bool ok = false;

                    // The branch is chosen by Directory.Exists. A null or missing IconPath returns
                    // false there and goes to file extraction, where FileIconToPng returns false
                    // for an empty name. Folders are rendered at 40x40 and files at 32x32.
                    if (Directory.Exists(this._apps[i].IconPath))
                    {
                        ok = DirIconToPng(this._apps[i].IconPath, outPath, 40, 40);
                    }
                    else
                    {
                        ok = FileIconToPng(this._apps[i].IconPath, this._apps[i].IconIndex, outPath, 32, 32);
                    }
                    
                    if (ok)
                    {
                        // Only the bare file name is stored, and it is relative to AppIconsDir.
                        this._apps[i].MetroIconPath = fileName;
                    }
                }

                sysWow6.Enable();
            }

        }

        /// <summary>
        /// Appends three fixed entries with set process names, display names and icon file names.
        /// They have no TargetPath or IconPath. They are added after the sort, so they stay at the
        /// end of the list in this order. AddSpecialAppImage writes the images for the second and
        /// third entries.
        /// </summary>
        private void AddSpecialApp()
        {
            DesktopAppItem appTeams = new DesktopAppItem();
            appTeams.ProcessName = "CALTETIX_TEAMS_RUNNING";
            appTeams.DisplayName = "Microsoft Teams(会議中)";
            appTeams.OriginProcessName = "CALTETIX_TEAMS_RUNNING";
            appTeams.MetroIconPath = "ms-teams.png";
            this._apps.Add(appTeams);

            DesktopAppItem appUsb = new DesktopAppItem();
            appUsb.ProcessName = "CALTETIX_USB";
            appUsb.DisplayName = "USBメモリ";
            appUsb.OriginProcessName = "CALTETIX_USB";
            appUsb.MetroIconPath = "CALTETIX_USB.png";
            this._apps.Add(appUsb);

            DesktopAppItem appDisplay = new DesktopAppItem();
            appDisplay.ProcessName = "CALTETIX_DISPLAY";
            appDisplay.DisplayName = "外部モニター";
            appDisplay.OriginProcessName = "CALTETIX_DISPLAY";
            appDisplay.MetroIconPath = "CALTETIX_DISPLAY.png";
            this._apps.Add(appDisplay);

            AddSpecialAppImage();
        }

        /// <summary>
        /// Writes two embedded base64 images to the file names that the USB and display entries
        /// point to, each scaled to 32x32.
        /// </summary>
        private void AddSpecialAppImage()
        {
            string baseUsbString = "iVBORw0KGgoAAAANSUhEUgAAAEQAAABECAYAAAA4E5OyAAAABHNCSVQICAgIfAhkiAAABZRJREFUeF7t219MHEUcB/DvHVD2DFh71PiG1qBBLndeOP62D2qMUROaGiko8UGTvuob5VAposY+GeOLbyZNNLGgRiG1JET5k1qgNdXE1DYYA1T+BB6E1LQHt8ferTMLi3fH3e7sv7u9pZBLgJ2dnfnsb38zs7u44LCv+fl5bm1trV8Uxc/q6+t/1No9l9Yd7Fx+fHy8uKys7ILL5XqBtJMnKMe1ojgGhGKUl5efJxAneZ5HaWkpPXc8wekIhULfs55IR4AkY8RiMQwNDaGyshKNjY0gUSK43e52VpSCB0nGoFGwvLyM4eFhCgGCIH20oBQGyHvXKvF+3UJ62KdjyNtJYsXY2Bji8TgaGhoQDAaZUewPcmbqKUQ2x8B5BnH2aKvc6WwY8valpSWMjIxIKM3NzfD7/Uwo9gbpnXoekehFJBJFUkc9nn6cPdahhiGjLC4uSiiJRAKtra2oqKhQRbEviISxOYyE6E6+VNwcN/BLK0eBTrKMHDRSotEoqqqqdosr5RR7gmTBkHvUVs3Nh0PcERaQ5DLr6+tYXV1FTU1N1kixH4gKhtzBlx7j/u5p4B5mRREEAQMDA4hEIoo5xV4gjBh6UVZWVqQhmSbauro61NbWSpFC6jtFZrRf0HrtA6IRQy/KwsKClGiT5ymkLvKr+AZFsQeITgwZ5cTjnltn6ksfYb185ubmMDo6KqE0NTUhEAjQXUXyeTn/IAYx9EbK7OwsJicn0dLSAq/XS6v5zePxPJdfkN7pF3F34wdyqlKGVtYznV6urdpzKxxij5SkRaCE4fP51vMHYlJk7KK4iWmFF5/XCxPBQ3haA+ouRv6SqkUYKN6e0J4LxUb9B8VnGVBmSGQco5Ehl819hFiMsdMxkaCMqaDMkCn9M2Txt5oMl1uQ3GDI/VNCyYiR20smtxhKKFkxcgeSH4xMKIoYuQHpnT6OyMZg+qqVIeFlLrIzmsgJlLEe8dPA1ndHvcKb6TkjfX9rcwjFuEswTJpnQB/GbqSQdpxCOHBOCdE6EHthMKNYA2JPDCYU80HsjUFRRPL9OsL+LzNdOuaCFDiGuaNMIWAAHejyD1ifVB2CYU6EOAjDOIjDMIyBOBBDP4hDMfSBOBhDO4jDMbSBvHO5HVH+vE0WapmmEvQxguo8Q211zDZTpRibfD+Z9bKVVzuqtGo9BBQXq5Vk3W4KBluE7CMMdZB9hqEMsg8xsoPsU4zMIH2TQdyJ/mruPVAzE6gYJy8tvKa2amXNxur3VE+P34YQP6i3wpT9XGQ0eZA8SC7afqJmylcCr6Db/7UpdWWoJHUYfXuyB9HND005GMU4TDB2Hi+aUifwqlWRIbcvFaT70k3wsScMN970eQa5TETykl04MGi4bSoVpIKcnohAEO4zdNACxtibVDsneMSFA7pBCjBnKCfVzol/Ccj9ukCswMhBzlAG6b58DXw0pBmkwC+T5P6m5pB3r3Zg485XmkCsiAzR3Yaw71tN7TCp8N7Va/elv8hI8/970EoHsgIDYju6At+Y1D/N1ewF6bvhReSfRQhbyqONsQfPWRqaX4y9o4zczJ6rR8Bv3CQzVi5jyx2UM5STavLWbCgOxsgeITJM91QV4vz13UhxOIY6CC1BUYToDTJ1PmDqbb/tl+7JaGL9dFxLZmW7R9p3pQYl3AWUFD2qpfKsZSmGCyfIaDJsSn0mVsIGQg/48Z+HkYj9TH6qNnR8G2OwXTLJvTeKYnMM7SBGIqUAMPSByCjx2DTJA2wz2gLB0A9C9/zo+kMoES+S+5sqi0ExQkrT6bjtEmimXMieVDPt/cmiB8LtD8imzsyJVvwJbryFzsCMoUScw52NgcgNpTBb608Cbh/50wNwi79DLPoDXb6U/zTIYb90H8ocEN2Ht9+O90DSzsk9kDSQ/wAkzv6oOyKhzwAAAABJRU5ErkJggg==";
            string baseDisplayString = "iVBORw0KGgoAAAANSUhEUgAAAEQAAAAyCAYAAADlaH1uAAAABHNCSVQICAgIfAhkiAAABA9JREFUaEPtmktPFEEQx2tmdvYxrHAmGl0SPWg8GPgUJpDo3YOPq8YPoIkY9CQeFLxAfCR614SDX8LdoAImYmAPJp5Zl33PjFULG5dhpme3e3rSQ7YTICE9s9U/qv9d/2q02dnZ75qmXYbRANd1N7S5uTk3mxuDydNnTwwS0zQhjV/DjN2dbdivVqALZOrCJbh998Ewzys718oYkDKGD2/11SJsrH85AFI4fxHu3Hs4/FsUegK3PVgZHQydL6iVpWew+a14MoAYugY5hIE/uIbjAiwtLsDOz83kAzFTOuTSlBa4Ko5hOwD1pgOrLxeg/OtHsoFkTB0yJmdaILyODVBr4jccr5eeJBsIr3j2kqjZdqHZxvQ4HIkFoqN4kl7wiie4GtQRRLvzH0ZiM0RUPF2UmRrqhU0q6hmJy5CUQccqFRh84ulgZtQaNjhExWe8WX4Ku9tbyRDVA/HkP0lIPOsonkEoCfb7leewlYQ6hI5UM8V/knjF05scaTy2s2kNVpaxMPuqcGEmSzz7gWQRdvoQttJAZIonAaF8y3k8j7JAZIsnZZ6VNbDMP6ooSgKRLZ6UeWQAkcmxoZS5o/hoP4uIZ6vjQqN1tNjqX3XX89BJ5ckMmqOUueuKJ8IwOHoYvQU3Wi60PJVnPwyW51HK3ImKJ8kjmbOO7V9h+IlnPyilzJ2weOLuIBg+VXh3zUHiqaS5ExVPm2w76gU2hX3LcJZ4KmXuohDP9qF4BpXhLPFUytx1e55C4qnhKWKjeAabO5Z4hpm7WN0u9TrJqeqcDeAw8aR9w2oYhZm7WPshcYgnq2EUZu5i7ZipKJ6+Koy/lLplVBbP2IGoLp6xAkmCeMYGRFg88TSlCyO/BnCv8mSJZ5i5CwIhRVSp60RulXf0DFZQAzjM84SZu0HiikRUoxDPfoPlFzg789jmbhAQkWWIuHgC3pwdvT3zLoB1bDsh5m4YGMKFmbB4Btye9S+CVXmGmbthYQgBERVPlsEaRDzDzB0PjGNAJs8U4Or1G6HvymZMsHKZ0HlBE2xUz7/7dXACmhgGmp1T+Rx6Hv97mHqjBfQlY3z++AH+/C4f3NzJ+ICkvnMExPOXGwHxAsH/U63iETqW1BSPMm5sSe7z3yILRDI9PT2Pf4RHrFdgcI9LpdK8wMdwPSoVCAr2NVzYfW9ke3t7hVqtVmBFbFlWeWJiouydgyBfrK2tfeJa7QAPSQWC27GMCzjnjaNSqUC1WmWGl8/nYXx83G9OGYFMDbA2rinSgGB23MSI3vpFRTAICmsQDIISMG4hlHdcKw55SBqQoOyIaBHSskQKEFZ2RASEXiMlS6QAkZwdPaZSsiRyIDFlRw9K5FkSOZCZmRk6aq9EuDUCX4Un2HqxWIz0CP4HCNXk6sZSRUkAAAAASUVORK5CYII=";

            Base64ToPng(baseUsbString, EnvironmentPath.AppIconsDir + "\\CALTETIX_USB.png");
            Base64ToPng(baseDisplayString, EnvironmentPath.AppIconsDir + "\\CALTETIX_DISPLAY.png");
        }

        /// <summary>
        /// Decodes the base64 text to bytes, loads the bytes as an image, redraws it onto a new
        /// 32x32 bitmap and saves that bitmap as PNG. Any source size is stretched to exactly 32x32
        /// without keeping the aspect ratio; a 64x48 source, for example, is shrunk more across
        /// than down. Failures go to the console, not to the Logger, and the caller gets no result.
        /// </summary>
        private void Base64ToPng(string baseString, string outputPath)
        {
            try
            {
                int width = 32;
                int height = 32;
                byte[] imageBytes = Convert.FromBase64String(baseString);
                // The stream stays open while the Image is in use, because a GDI+ image loaded
                // from a stream may read from it later. The nested using blocks release the
                // objects in reverse order.
                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    using (Image image = Image.FromStream(ms))
                    {
                        using (Bitmap resizedImage = new Bitmap(width, height))
                        {
                            using (Graphics graphics = Graphics.FromImage(resizedImage))
                            {
                                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic; // 设置插值模式以获得高质量的图像缩放
                                graphics.DrawImage(image, 0, 0, width, height);
                            }
                            // 保存结果图像为PNG以保留alpha通道信息
                            resizedImage.Save(outputPath, ImageFormat.Png);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the main module path of the first running process with that name (given without
        /// ".exe"). It returns an empty string when no such process runs or its module cannot be
        /// read, because the null from FirstOrDefault and any access error both end in the empty
        /// catch.
        /// </summary>
        private string GetProcessFilePath(string processName)
        {
            string fPath = string.Empty;

            try
            {
                Process[] procs = Process.GetProcessesByName(processName);
                Process proc = procs.FirstOrDefault();
                fPath = proc.MainModule.FileName;
            }
            catch (Exception)
            {
            }

            return fPath;

        }

        /// <summary>
        /// Renders the first icon of explorer.exe from the Windows folder to explorer.png at 32x32,
        /// separately from the scanned list. The bool result is ignored, so a failure leaves only
        /// the warning that FileIconToPng logs.
        /// </summary>
        private void GenerateSpecIcons()
        {
            Logger.Log(Logger.LogSeverity.Info, "GenerateSpecIcons begin.");
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\explorer.exe";
            string outPath = EnvironmentPath.AppIconsDir + "\\explorer.png";
            FileIconToPng(path, 0, outPath, 32, 32);
        }

        /// <summary>
        /// Copies five fields of every cached item, the extra entries included, into new AppItem
        /// objects, so callers never hold the DesktopAppItem instances. If no scan has created
        /// _apps yet, Select throws and the empty catch returns the empty list.
        /// </summary>
        public List<AppItem> GetAppsInfo()
        {
            Logger.Log(Logger.LogSeverity.Info, "SaveAppsInfo begin.");
            List<AppItem> appsItem = new List<AppItem>();

            try
            {
                appsItem = this._apps.Select(v => new AppItem
                {
                    ProcessName = v.ProcessName,
                    OriginProcessName = v.OriginProcessName,
                    DisplayName = v.DisplayName,
                    TargetPath = v.TargetPath,
                    MetroIconPath = v.MetroIconPath
                }
                ).ToList();
            }
            catch(Exception)
            {

            }

            return appsItem;

        }

        /// <summary>
        /// Renders a file's icon into a transparent PNG of the given size and returns true only
        /// after the PNG has been saved. Empty names, or an output path equal to the input when
        /// case is ignored, return false without touching the disk, so the source can never be the
        /// file overwritten. The icon is looked up in three stages: the indexed icon through
        /// ExtractIconEx, then the icon associated with the file, then the shell icon for the name.
        /// If the icon is still null, DrawIcon throws, and the exception is logged and false
        /// returned.
        /// </summary>
        public static bool FileIconToPng(string fileName, int iconIndex, string pngName, int width = 32, int height = 32)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(pngName)
                || string.Compare(fileName, pngName, true) == 0)
            {
                return false;
            }

            bool flag = false;
            Bitmap bmIcon = null;
            Graphics gIcon = null;
            try
            {
                Icon icon = SystemIcon.GetIcon1(fileName, iconIndex);

                if (icon == null)
                {
                    icon = Icon.ExtractAssociatedIcon(fileName);
                }

                if (icon == null)
                {
                    icon = SystemIcon.GetIcon(fileName, true);
                }

                bmIcon = new Bitmap(width, height);
                gIcon = Graphics.FromImage(bmIcon);
                // Clearing to fully transparent keeps the pixels outside the icon's shape
                // transparent in the PNG.
                gIcon.Clear(Color.FromArgb(0, 0, 0, 0));
                // DrawIcon scales the icon to fill the whole bitmap, so a 48x48 icon drawn into a
                // 32x32 bitmap is shrunk to fit.
                gIcon.DrawIcon(icon, new Rectangle(0, 0, bmIcon.Width, bmIcon.Height));

                bmIcon.Save(pngName, ImageFormat.Png);
                flag = true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "FileIconToPng Has an Exception " + e.Message);
            }
            finally
            {
                if (bmIcon != null)
                {
                    bmIcon.Dispose();
                }

                if (gIcon != null)
                {
                    gIcon.Dispose();
                }
            }

            return flag;
        }

        /// <summary>
        /// Works like FileIconToPng but for folders. It asks the shell for the large folder icon,
        /// and when the shell gives none it returns false without writing a file. When
        /// GenerateAppIcons passes 40x40, the shell icon is scaled to that size.
        /// </summary>
        public static bool DirIconToPng(string dirName, string pngName, int width = 32, int height = 32)
        {
            if (string.IsNullOrEmpty(dirName) || string.IsNullOrEmpty(pngName)
                || string.Compare(dirName, pngName, true) == 0)
            {
                return false;
            }

            bool flag = false;
            Bitmap bmIcon = null;
            Graphics gIcon = null;
            try
            {
                Icon icon = SystemIcon.GetDirectoryIcon(dirName, true);
                if(icon != null)
                {
                    bmIcon = new Bitmap(width, height);
                    gIcon = Graphics.FromImage(bmIcon);
                    gIcon.Clear(Color.FromArgb(0, 0, 0, 0));
                    gIcon.DrawIcon(icon, new Rectangle(0, 0, bmIcon.Width, bmIcon.Height));

                    bmIcon.Save(pngName, ImageFormat.Png);
                    flag = true;
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "DirIconToPng Has an Exception " + e.Message);
            }
            finally
            {
                if (bmIcon != null)
                {
                    bmIcon.Dispose();
                }

                if (gIcon != null)
                {
                    gIcon.Dispose();
                }
            }

            return flag;
        }

    }

    /// <summary>
    /// Static helpers that get icon handles from the shell and return managed Icon objects. Each
    /// method clones the Icon made from a native handle before calling DestroyIcon on that handle,
    /// so the caller keeps its own copy while the native handle is freed.
    /// </summary>
    class SystemIcon
    {
        /// <summary>
        /// Win32 FILE_ATTRIBUTE_* bit values. The SHGetFileInfo calls in this class pass 0 as the
        /// attribute argument.
        /// </summary>
        public enum FileAttributeFlags : uint
        {
            FILE_ATTRIBUTE_READONLY = 0x00000001,
            FILE_ATTRIBUTE_HIDDEN = 0x00000002,
            FILE_ATTRIBUTE_SYSTEM = 0x00000004,
            FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
            FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
            FILE_ATTRIBUTE_DEVICE = 0x00000040,
            FILE_ATTRIBUTE_NORMAL = 0x00000080,
            FILE_ATTRIBUTE_TEMPORARY = 0x00000100,
            FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200,
            FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400,
            FILE_ATTRIBUTE_COMPRESSED = 0x00000800,
            FILE_ATTRIBUTE_OFFLINE = 0x00001000,
            FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000,
            FILE_ATTRIBUTE_ENCRYPTED = 0x00004000,
        }

        /// <summary>
        /// Bit flags for the uFlags argument of SHGetFileInfo, combined with bitwise OR.
        /// SHGFI_LARGEICON is zero, so it only names the default and adding it changes nothing:
        /// SHGFI_ICON | SHGFI_LARGEICON is still 0x100.
        /// </summary>
        public enum FileInfoFlags : uint
        {
            SHGFI_ICON = 0x000000100,     // get icon
            SHGFI_DISPLAYNAME = 0x000000200,     // get display name
            SHGFI_TYPENAME = 0x000000400,     // get type name
            SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
            SHGFI_ICONLOCATION = 0x000001000,     // get icon location
            SHGFI_EXETYPE = 0x000002000,     // return exe type
            SHGFI_SYSICONINDEX = 0x000004000,     // get system icon index
            SHGFI_LINKOVERLAY = 0x000008000,     // put a link overlay on icon
            SHGFI_SELECTED = 0x000010000,     // show icon in selected state
            SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
            SHGFI_LARGEICON = 0x000000000,     // get large icon
            SHGFI_SMALLICON = 0x000000001,     // get small icon
            SHGFI_OPENICON = 0x000000002,     // get open icon
            SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
            SHGFI_PIDL = 0x000000008,     // pszPath is a pidl
            SHGFI_USEFILEATTRIBUTES = 0x000000010,     // use passed dwFileAttribute
            SHGFI_ADDOVERLAYS = 0x000000020,     // apply the appropriate overlays
            SHGFI_OVERLAYINDEX = 0x000000040,     // Get the index of the overlay in the upper 8 bits of the iIcon
        }

        /// <summary>
        /// Mirrors the native SHFILEINFO layout. The fixed buffers of 260 and 80 characters must
        /// match so that Marshal.SizeOf reports the size the shell expects. CharSet.Auto matches
        /// the DllImport below, so both use the same character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;  //ImageList中的索引值
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// With SHGFI_ICON a nonzero return means success and the icon handle is placed in
        /// psfi.hIcon, which the caller must release with DestroyIcon.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);


        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);


        /// <summary>
        /// Passes SHGFI_USEFILEATTRIBUTES with attribute 0, so the shell picks an icon from the
        /// name's type and the file need not exist. The return value is not checked. If no handle
        /// was filled in, hIcon stays zero, Icon.FromHandle throws, and the catch in FileIconToPng
        /// turns that into false.
        /// </summary>
        public static Icon GetIcon(string fileName, bool isLargeIcon)
        {
            SHFILEINFO shInfo = new SHFILEINFO();
            if (isLargeIcon)
            {
                SHGetFileInfo(
                    fileName,
                    0,
                    ref shInfo,
                    (uint)Marshal.SizeOf(shInfo),
                    (uint)(FileInfoFlags.SHGFI_ICON | FileInfoFlags.SHGFI_DISPLAYNAME |
                    FileInfoFlags.SHGFI_USEFILEATTRIBUTES | FileInfoFlags.SHGFI_LARGEICON));
            }
            else
            {
                SHGetFileInfo(
                    fileName,
                    0,
                    ref shInfo,
                    (uint)Marshal.SizeOf(shInfo),
                    (uint)(FileInfoFlags.SHGFI_ICON | FileInfoFlags.SHGFI_DISPLAYNAME |
                    FileInfoFlags.SHGFI_USEFILEATTRIBUTES | FileInfoFlags.SHGFI_SMALLICON));
            }

            Icon icon = (Icon)Icon.FromHandle(shInfo.hIcon).Clone();
            DestroyIcon(shInfo.hIcon);

            return icon;
        }

        [DllImport("shell32.dll")]
        extern static int ExtractIconEx(string lpszFile, int niconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, int nIcons);

        /// <summary>
        /// Extracts one large icon at iconIndex from a file through ExtractIconEx. The first call,
        /// with index -1 and null arrays, returns the number of icons. A count of zero or less
        /// returns null, so the caller moves on to its next lookup. Exactly one handle is
        /// requested, so iconIndex 2 in a file with five icons yields the third icon; an index past
        /// the end reads nothing and also returns null.
        /// </summary>
        public static Icon GetIcon1(string fileName, int iconIndex)
        {
            Icon icoRet = null;
            try
            {
                // check how many icons in the file
                int iTotalIcons = ExtractIconEx(fileName, -1, null, null, 0);
                if (0 >= iTotalIcons)
                {
                    return null;
                }

                // in this example, i use only one icon
                iTotalIcons = 1;

                // extract the large icon
                IntPtr[] hIconEx = new IntPtr[iTotalIcons];

                // Only the large-icon array is requested. phiconSmall is null, so no small handle
                // is created that would need freeing.
                int readIconCount = ExtractIconEx(fileName, iconIndex, hIconEx, null, iTotalIcons);
                if (0 >= readIconCount)
                    return null;

                icoRet = (Icon)Icon.FromHandle(hIconEx[0]).Clone();

                DestroyIcon(hIconEx[0]);
            }
            catch(Exception ex)
            {
                icoRet = null;
                Logger.Log(Logger.LogSeverity.Warning, $"GetIcon1 Has an Exception {ex.Message}, fileName:{fileName}, iconIndex:{iconIndex}");
            }

            return icoRet;
        }

        /// <summary>
        /// Without SHGFI_USEFILEATTRIBUTES the shell looks at the real path, so the folder must
        /// exist and a custom folder icon is used. A zero return means failure and gives null,
        /// which DirIconToPng reports as false.
        /// </summary>
        public static Icon GetDirectoryIcon(string dirName, bool isLargeIcon)
        {
            SHFILEINFO shInfo = new SHFILEINFO();

            IntPtr resident;

            if (isLargeIcon)
            {
                resident = SHGetFileInfo(
                    dirName,
                    0,
                    ref shInfo,
                    (uint)Marshal.SizeOf(shInfo),
                    (uint)(FileInfoFlags.SHGFI_ICON |
                    FileInfoFlags.SHGFI_LARGEICON));
            }
            else
            {
                resident = SHGetFileInfo(
                    dirName,
                    0,
                    ref shInfo,
                    (uint)Marshal.SizeOf(shInfo),
                    (uint)(FileInfoFlags.SHGFI_ICON |
                    FileInfoFlags.SHGFI_SMALLICON));
            }
            

            if (resident.Equals(IntPtr.Zero))
            {
                return null;
            }

            Icon icon = (Icon)Icon.FromHandle(shInfo.hIcon).Clone();
            DestroyIcon(shInfo.hIcon);

            return icon;
        }
    }

    /// <summary>
    /// Builds every output folder from the local application data folder plus a package family
    /// name. That name is read from the 64-bit registry view and cached once found. AppIconsDir
    /// resolves to LocalAppData\Packages\&lt;family&gt;\LocalState\...\BatteryAI\Images.
    /// </summary>
    public class EnvironmentPath
    {
        /// <summary>
        /// The per-user folder is listed first and the all-users folder second. This order decides
        /// which entry wins when ScanApps removes duplicates.
        /// </summary>
        public static List<String> GetStartMenuPath()
        {
            string path1 = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            string path2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            return new List<string>() { path1, path2 };
        }

        public static string UserDataPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
        }

        /// <summary>
        /// An empty value means the name has not been read yet or was not found, so every access
        /// queries the registry again until a non-empty name is cached.
        /// </summary>
        private static string _evneDorSettingPackageFamilyName = "";
        public static string EVNEDORSettingPackageFamilyName
        {
            get
            {
                if (string.IsNullOrEmpty(_evneDorSettingPackageFamilyName))
                {
                    Microsoft.Win32.RegistryKey key = null;
                    try
                    {
                        Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                        // The 64-bit view is opened explicitly, so a 32-bit process reads the
                        // native key rather than the redirected one.
                        key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\CALTETIX\EVNEDOR Settings");
                        if (key != null)
                        {
                            string data = (string)key.GetValue("LESAppUserModelId");
                            if (!string.IsNullOrEmpty(data))
                            {
                                // Keeps the text before the last '!', so "Family_abc!App" becomes
                                // "Family_abc". A value with no '!' makes LastIndexOf return -1,
                                // Substring throws, and the catch leaves the cache empty.
                                _evneDorSettingPackageFamilyName = data.Substring(0, data.LastIndexOf('!'));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _evneDorSettingPackageFamilyName = "";
                    }
                    finally
                    {
                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                }

                return _evneDorSettingPackageFamilyName;
            }
        }

        public static string EVNEDORSettingsPackageName
        {
            get
            {
                // If the family name is empty, the path ends in "\Packages\", and every folder
                // built from it sits directly under that parent.
                return UserDataPath + @"\Packages\" + EVNEDORSettingPackageFamilyName;
            }
        }

        public static string EVNEDORSettingsPackageName2
        {
            get
            {
                // Same as the property above but relative, with no local application data prefix.
                return @"\Packages\" + EVNEDORSettingPackageFamilyName;
            }
        }

        public static string AppIconsDir
        {
            get
            {
                return EVNEDORSettingsBatteryAIDir + "\\Images";
            }
        }

        public static string EVNEDORSettingsBatteryAIDir
        {
            get
            {
                return EVNEDORSettingsPackageName + @"\LocalState\EVNEDORSettingsData\BatteryAI";
            }
        }
        /// <summary>
        /// Relative version of the folder above, built on the relative package path.
        /// </summary>
        public static string EVNEDORSettingsBatteryAIDir2
        {
            get
            {
                return EVNEDORSettingsPackageName2 + @"\LocalState\EVNEDORSettingsData\BatteryAI";
            }
        }
    }

    /// <summary>
    /// Ties one ini file path, fixed at construction, to the kernel32 private-profile functions. A
    /// path with no folder is resolved by those functions against the Windows directory.
    /// </summary>
    class IniOperator
    {
        private string _ini;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string default_var, System.Text.StringBuilder retVal, int buff_size, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int default_var, string filePath);

        public IniOperator(string iniFileName)
        {
            this._ini = iniFileName;
        }

        /**
         Write accesses the ini file    
             
         @param section The name of the section to write to  
         @param key The name of the key to write to  
         @param value The value to write  
        */
        public bool WriteString(string section, string key, string value)
        {
            // A nonzero native result means success. As in the native API, a null key deletes the
            // whole section and a null value deletes the key.
            return WritePrivateProfileString(section, key, value, this._ini) != 0;
        }

        /**
         Read accesses the ini file    
            
         @param section The name of the section to read from  
         @param key The name of the key to read from  
         @param defaultValue Default value to return if key is not found  
        */
        public string ReadString(string section, string key, string defaultValue = "")
        {
            // The buffer holds 1024 characters including the terminator, so longer values are cut
            // to 1023 characters. A missing key or file yields defaultValue.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, temp, 1024, this._ini);
            return temp.ToString();
        }

        /**
         Read Int accesses the ini file    
            
         @param section The name of the section to read from  
         @param key The name of the key to read from  
         @param defaultValue Default value to return if key is not found  
        */
        public int ReadInt(string section, string key, int defaultValue = 0)
        {
            // Returns defaultValue when the key is missing. The native function reads only the
            // leading digits, so "42abc" reads as 42.
            return GetPrivateProfileInt(section, key, defaultValue, this._ini);
        }
    }
}
