using System;
using System.Threading;
using SBUtils;

namespace SBThreading
{
	public delegate void TThreadMethod();

	/// <summary>
	/// A worker thread as Pascal's TThread: Execute runs on a background thread, started at once
	/// or on Resume when created suspended; Terminate asks Execute to stop (it polls Terminated).
	/// </summary>
	public partial class TElThread : TSBDisposableBase
	{
		static readonly object G_SyncLock = new object();

		readonly Thread FThread;
		volatile bool FTerminated;
		volatile bool FFinished;
		volatile bool FExecuted;
		bool FStarted;
		protected int FReturnValue;

		public TElThread(bool CreateSuspended) : base()
		{
			FThread = new Thread(Run);
			FThread.IsBackground = true;
			if (!CreateSuspended)
				Resume();
		}

		/// <summary>
		/// The thread's work; descendants override it.
		/// </summary>
		protected virtual void Execute()
		{
		}

		void Run()
		{
			FExecuted = true;
			try
			{
				Execute();
			}
			catch (Exception E)
			{
				FatalException = E;
			}
			finally
			{
				FFinished = true;
				if (FreeOnTerminate)
					Dispose();
			}
		}

		/// <summary>
		/// Starts a thread created suspended; later calls do nothing.
		/// </summary>
		public void Resume()
		{
			lock (FThread)
			{
				if (FStarted)
					return;
				FStarted = true;
			}
			FThread.Start();
		}

		public void Terminate()
		{
			FTerminated = true;
		}

		public bool Terminated
		{
			get { return FTerminated; }
		}

		/// <summary>Whether Execute has begun.</summary>
		public bool Executed
		{
			get { return FExecuted; }
		}

		public bool Finished
		{
			get { return FFinished; }
		}

		public ThreadPriority Priority
		{
			get { return FThread.Priority; }
			set { FThread.Priority = value; }
		}

		/// <summary>
		/// When set, the thread disposes itself after Execute ends.
		/// </summary>
		public bool FreeOnTerminate { get; set; }

		/// <summary>
		/// The exception that ended Execute, if any.
		/// </summary>
		public Exception FatalException { get; private set; }

		/// <summary>
		/// Waits until Execute has ended; returns ReturnValue.
		/// </summary>
		public int WaitFor()
		{
			if (FStarted && Thread.CurrentThread != FThread)
				FThread.Join();
			return FReturnValue;
		}

		/// <summary>
		/// Runs Method serialized with every other Synchronize call (there is no main message
		/// loop to hand it to).
		/// </summary>
		protected void Synchronize(TThreadMethod Method)
		{
			lock (G_SyncLock)
				Method();
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		/// <summary>
		/// The class reference of TElThread: creates threads of the actual class.
		/// </summary>
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElThread); }
			}

			public virtual object @new(bool CreateSuspended)
			{
				return new TElThread(CreateSuspended);
			}
		}
	}
}
