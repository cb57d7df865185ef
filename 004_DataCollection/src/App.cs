using DataCollection.DataHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shell;
using DataCollection;
using DataCollection.Rpc;
using Evritra.VantageService.Utilities.SerializeUtil;
using Logging;
using Microsoft.Shell;

namespace DataCollection
{
    public static class  Program
    {
        private const string Unique = "F67F5D27-B800-4727-8141-5591EE6591E8";

        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
                SingleInstance<App>.Cleanup();
            }
        }
    }

    public class App : Application, ISingleInstanceApp
    {
        public App()
        {
            Logger.Setup(new Logger.Configuration()
            {
                LogIdentifier = Constants.LOGGER_SETUP_NAME,
                FileNameEnding = null,
                FileSizeRollOverKb = 5 * 1024,
                IsEnabled = true
            });
            Logger.Log(Logger.LogSeverity.Info, "DataProvider start begin");
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Info, "OnStartup begin");
            try
            {
                Initialize();
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"OnStartup has exception: {ex.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "OnStartup end");
        }

        private static void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                ExceptionHelper.Instance.Initialize();
                DisplaySizeProxyHelper.Instance.Initialize();
                PowerSuspendProxyHelper.Instance.Initialize();
                AlsProxyHelper.Instance.Initialize();
                CameraProxyHelper.Instance.Initialize();
                SecondDisplayProxyHelper.Instance.Initialize();
                MovieFlagProxyHelper.Instance.Initialize();
                RpcHelper.Instance.Initialize();
                DirectoryMonitor.Instance.Initialize();
                DisplaySizeProxyHelper.Instance.WatchData();
                PowerSuspendProxyHelper.Instance.WatchData();
                AlsProxyHelper.Instance.WatchData();
                CameraProxyHelper.Instance.WatchData();
                SecondDisplayProxyHelper.Instance.WatchData();
                MovieFlagProxyHelper.Instance.WatchData();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Initialize has exception: {e.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        private static void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                RpcHelper.Instance.Finialize();
                DisplaySizeProxyHelper.Instance.UnWatchData();
                PowerSuspendProxyHelper.Instance.UnWatchData();
                AlsProxyHelper.Instance.UnWatchData();
                CameraProxyHelper.Instance.UnWatchData();
                SecondDisplayProxyHelper.Instance.UnWatchData();
                MovieFlagProxyHelper.Instance.UnWatchData();
                DisplaySizeProxyHelper.Instance.Finialize();
                PowerSuspendProxyHelper.Instance.Finialize();
                AlsProxyHelper.Instance.Finialize();
                CameraProxyHelper.Instance.Finialize();
                SecondDisplayProxyHelper.Instance.Finialize();
                MovieFlagProxyHelper.Instance.Finialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Finialize has exception: {e.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Logger.Log(Logger.LogSeverity.Info, "SignalExternalCommandLineArgs begin");
            try
            {
                RpcHelper.Instance.Finialize();
                RpcHelper.Instance.Initialize();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, $"SignalExternalCommandLineArgs has exception: {e.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "SignalExternalCommandLineArgs end");
            return true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Log(Logger.LogSeverity.Info, "OnExit begin");
            try
            {
                base.OnExit(e);
                Finialize();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, $"OnExit has exception: {ex.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "OnExit end");
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.OnStartup);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            DataCollection.App app = new DataCollection.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
