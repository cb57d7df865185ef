/*
 * Builds app entries from Start Menu shortcut files. Create accepts only .lnk files and resolves
 * the shortcut target through GetRealPath. It rejects targets that are not existing .exe files,
 * then fills the process name, arguments and icon details, with fallbacks. A static desktop
 * IShellFolder, acquired lazily by Init and released by Uninit, is shared across entries to ask
 * the shell for a shortcut's display name; without it the file name is kept. Every member added
 * here is JsonIgnore, so serialization writes only the base AppItem fields.
 */
using Logging;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace StartMenuScanner.StartMenuScanner
{
    public class DesktopAppItem : AppItem
    {
        /// <summary>
        /// Shared by all instances; set on first Init and cleared by Uninit, which means a later
        /// Init acquires it again.
        /// </summary>
        static IShellFolder _desktop = null;
        static IntPtr _deskTopPtr = IntPtr.Zero;

        public override string ToString()
        {
            return $"{Name} , {DisplayName} , {TargetPath}, {IconPath},{ShortCutPath}";
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as DesktopAppItem;
            if (other == null)
                return false;

            return this == other;
        }

        /// <summary>
        /// Entries match when shortcut paths are equal ignoring case, or when name or display name
        /// match and the target paths match. Example: shortcuts "a/Foo.lnk" and "b/Foo.lnk", both
        /// targeting "C:/x/foo.exe", compare equal through Name plus TargetPath.
        /// </summary>
        public static bool operator ==(DesktopAppItem left, DesktopAppItem right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;

            if (string.Compare(left.ShortCutPath, right.ShortCutPath, true) == 0 ||
                (string.Compare(left.Name, right.Name, true) == 0 || string.Compare(left.DisplayName, right.DisplayName, true) == 0) && string.Compare(left.TargetPath, right.TargetPath, true) == 0)
                return true;

            return false;
        }

        public static bool operator !=(DesktopAppItem left, DesktopAppItem right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Requires a non-empty path to an existing file whose extension, lower-cased, is ".exe".
        /// </summary>
        public static bool IsValid(string targetPath)
        {
            return targetPath != string.Empty && File.Exists(targetPath) && Path.GetExtension(targetPath).ToLower() == ".exe";
        }

        /// <summary>
        /// Returns null when the file is missing, is not a .lnk, resolves to an invalid target, or
        /// throws; the exception is logged.
        /// </summary>
        public static DesktopAppItem Create(string linkFileName)
        {
            if (!File.Exists(linkFileName))
                return null;
            try
            {
                Init();
                FileInfo fi = new FileInfo(linkFileName);

                DesktopAppItem esi = new DesktopAppItem();
                esi.Name = Path.GetFileNameWithoutExtension(linkFileName);
                esi.DisplayName = esi.Name;
                esi.ShortCutPath = linkFileName;

                if (string.Compare(fi.Extension, ".lnk", true) == 0)
                {
                    ShortCut sc = new ShortCut();
                    sc.Load(linkFileName);

                    // GetRealPath returns an empty string when expansion fails, so IsValid rejects
                    // such targets and Create returns null.
                    esi.TargetPath = GetRealPath(sc.Path);
                    var valid = IsValid(esi.TargetPath);
                    //process name
                    esi.ProcessName = Path.GetFileNameWithoutExtension(esi.TargetPath);
                    esi.OriginProcessName = esi.ProcessName;
                    // 判断可执行文件是否有效
                    if (!valid || esi.ProcessName == null)
                        return null;

                    #region 填充相关信息

                    esi.Arguments = sc.Arguments;
                    var inc = sc.Icon;
                    esi.IconPath = GetRealPath(inc.IconPath);
                    esi.IconIndex = inc.IconIndex;
                    // Icon fallback order: the shortcut's own icon file, then the target file or
                    // directory, then the shortcut file itself.
                    if (esi.IconPath == null || !File.Exists(esi.IconPath))//不存在
                    {
                        if (File.Exists(esi.TargetPath) || Directory.Exists(esi.TargetPath))
                            esi.IconPath = esi.TargetPath;
                        else
                            esi.IconPath = esi.ShortCutPath;
                    }
                    //获取应用名称
                    if (_desktop != null)
                    {
                        var ptr = IntPtr.Zero;
                        uint attribs = 0;
                        uint dwEaten = 0;
                        // The shortcut path is parsed into an item ID list relative to the desktop
                        // folder, and the shell is asked for that item's name, which replaces the
                        // file-name default.
                        _desktop.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, linkFileName, out dwEaten, out ptr, ref attribs);//获取pidl指针，指向shortcut
                        esi.DisplayName = ShellAPI.GetNameByIShell(_desktop, ptr);
                    }
                    #endregion 一些图标信息
                }
                else
                {
                    //不是lnk快捷方式
                    return null;
                }

                return esi;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Create Has an Exception {ex.Message}");
            }
            return null;
        }

        #region get item value
        [JsonIgnore]
        public string Name { get; set; }

        [JsonIgnore]
        public string ShortCutPath { get; set; }

        [JsonIgnore]
        public string Arguments { get; set; }

        [JsonIgnore]
        public string IconPath { get; set; }

        [JsonIgnore]
        public int IconIndex { get; set; }

        /// <summary>
        /// Compares DisplayName, ignoring case, against an English name and a second localized
        /// form; any other UI language gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsExplorer
        {
            get
            {
                return string.Compare(DisplayName, "File Explorer", true) == 0 || string.Compare(DisplayName, "エクスプローラー", true) == 0;
            }
        }

        [JsonIgnore]
        public bool IsDocument
        {
            get
            {
                return string.Compare(DisplayName, "Documents", true) == 0 || string.Compare(DisplayName, "ドキュメント", true) == 0;
            }
        }

        [JsonIgnore]
        public bool IsPictures
        {
            get
            {
                return string.Compare(DisplayName, "Pictures", true) == 0 || string.Compare(DisplayName, "ピクチャ", true) == 0;
            }
        }
        #endregion

        public static bool Init()
        {
            if (_desktop == null)
            {
                _desktop = ShellAPI.GetDesktopFolder(out _deskTopPtr);
            }
            return _desktop != null;
        }

        /// <summary>
        /// Expands environment variables, then retries a missing "Program Files (x86)" path under
        /// "Program Files", then turns backslashes into forward slashes. Example: a missing
        /// "C:\Program Files (x86)\Foo\foo.exe" with an existing "C:\Program Files\Foo\foo.exe"
        /// yields "C:/Program Files/Foo/foo.exe". A null path makes the expansion throw, which is
        /// logged, and the empty string is returned.
        /// </summary>
        static string GetRealPath(string path)
        {
            string realPath = string.Empty;
            try
            {
                realPath = Environment.ExpandEnvironmentVariables(path);
                if (!File.Exists(realPath) && realPath.IndexOf("Program Files (x86)") != -1)
                {
                    string program = realPath.Replace("Program Files (x86)", "Program Files");
                    if (File.Exists(program))
                    {
                        realPath = program;
                    }
                }
                realPath = realPath.Replace('\\', '/');
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"GetRealPath Has an Exception {ex.Message}, path:{path}");
            }

            return realPath;
        }

        public static void Uninit()
        {
            if (_desktop != null)
            {
                Marshal.ReleaseComObject(_desktop);
            }

            _desktop = null;
        }
    }
}
