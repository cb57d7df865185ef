/*
 * Watches the current user's and the all-users Start Menu folders and runs a StartMenuScanner scan
 * whenever a file or folder in them is created, changed or deleted. Initialize creates the watcher
 * map, the scanner and the gate event, starts one background scan, and then registers the
 * watchers. Every scan goes through DoHandleRequest, where a ManualResetEventSlim acts as a gate:
 * a running scan resets it and sets it again when done. A caller that arrives during a scan waits
 * until that scan ends, or until ten seconds pass, before scanning itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using StartMenuScanner.Entry;

namespace DataCollection
{
    public class DirectoryMonitor : IDisposable
    {
        private ManualResetEventSlim _stopEvent;
        private const int CHECK_INTERVAL_MS = 10 * 1000;

        private Dictionary<string, FileSystemWatcher> _dirWatcherMap;
        public StartMenuScanner.Entry.StartMenuScanner scanner;
        public static DirectoryMonitor Instance { get; } = new DirectoryMonitor();

        public DirectoryMonitor()
        {
        }

        public void Initialize()
        {
            _dirWatcherMap = new Dictionary<string, FileSystemWatcher>();
            scanner = new StartMenuScanner.Entry.StartMenuScanner();
            // Created in the signalled state, so the first DoHandleRequest passes its wait at
            // once.
            _stopEvent = new ManualResetEventSlim(true);
            // The task reads scanner and _stopEvent, so both must be assigned before it starts.
            new Task(DoHandleRequest).Start();
            UpdateDirWatcherMap();
        }

        public void UpdateDirWatcherMap()
        {
            try
            {
                // Watchers are registered only while the map is empty, so repeated calls add no
                // duplicates. If registering the first path throws, the second path is skipped.
                if (!_dirWatcherMap.Any())
                {
                    string userStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    string publicStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
                    RegisterDirectoryWatcher(userStartMenu);
                    RegisterDirectoryWatcher(publicStartMenu);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, $"UpdateDirWatcherMap Has An Exception: {e.Message}");
            }
        }

        private void RegisterDirectoryWatcher(string originPath, bool includeSubdirectories = true)
        {
            var watcher = new FileSystemWatcher(Environment.ExpandEnvironmentVariables(originPath));
            watcher.IncludeSubdirectories = includeSubdirectories;
            watcher.EnableRaisingEvents = true;
            watcher.Created += OnDirectoryChanged;
            watcher.Changed += OnDirectoryChanged;
            watcher.Deleted += OnDirectoryChanged;
            // The map is keyed by the path as given, before environment variables are expanded.
            _dirWatcherMap.Add(originPath, watcher);
        }

        private void OnDirectoryChanged(object sender, FileSystemEventArgs e)
        {
            Logger.Log(Logger.Level.Info, $"OnDirectoryChanged type: {e.ChangeType}, path:{e.FullPath}");
            // The scan runs synchronously on the thread that raised the watcher event.
            DoHandleRequest();
        }

        private void DoHandleRequest()
        {
            // The wait returns at once when the event is set. After the 10 s timeout the scan goes
            // ahead even if another scan is still running.
            _stopEvent.Wait(CHECK_INTERVAL_MS);
            try
            {
                _stopEvent.Reset();
                scanner.Scan();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Info, $"DoHandleRequest Has An Exception:{e.Message}");
            }
            finally
            {
                _stopEvent.Set();
            }
        }

        public void Dispose()
        {
            foreach (var key in _dirWatcherMap.Values)
            {
                key.Dispose();
            }
            _dirWatcherMap.Clear();
        }
    }
}
