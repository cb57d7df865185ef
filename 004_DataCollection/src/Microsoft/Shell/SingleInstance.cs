using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// An application that a second launch hands its command line to.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Keeps one instance per user: the first holds a named mutex and serves a pipe; a later launch
    /// sends its arguments over the pipe to the first and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _singleInstanceMutex;
        private static CancellationTokenSource _stop;

        public static IList<string> CommandLineArgs { get; private set; }

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            CommandLineArgs = Environment.GetCommandLineArgs();
            string name = uniqueName + Environment.UserName;
            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                _stop = new CancellationTokenSource();
                Task.Run(() => Serve(name, _stop.Token));
            }
            else
            {
                SignalFirstInstance(name, CommandLineArgs);
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            _stop?.Cancel();
            _singleInstanceMutex?.Close();
            _singleInstanceMutex = null;
        }

        private static void SignalFirstInstance(string name, IList<string> args)
        {
            using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
            {
                pipe.Connect(5000);
                using (var writer = new StreamWriter(pipe))
                {
                    writer.Write(string.Join("\n", args));
                }
            }
        }

        private static async Task Serve(string name, CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                using (var pipe = new NamedPipeServerStream(name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
                        var args = new StreamReader(pipe).ReadToEnd().Split('\n').ToList();
                        var app = Application.Current as TApplication;
                        app?.Dispatcher.Invoke(() => app.SignalExternalCommandLineArgs(args));
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Window messages.
    /// </summary>
    public enum WM
    {
        NULL = 0x0000,
        CLOSE = 0x0010,
        COPYDATA = 0x004A
    }
}
