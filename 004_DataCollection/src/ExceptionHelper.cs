/*
 * A singleton that subscribes a handler to the app domain's UnhandledException event when
 * Initialize is called. A failure while subscribing is logged and not passed to the caller.
 */
using Logging;
using System;

namespace DataCollection
{
    public class ExceptionHelper
    {
        public static ExceptionHelper Instance { get; } = new ExceptionHelper();

        private ExceptionHelper()
        { }

        public void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                // Each call adds one more subscription, so calling Initialize twice attaches the
                // handler twice.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, $"Initialize has exception: {e.Message}");
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
    }
}
