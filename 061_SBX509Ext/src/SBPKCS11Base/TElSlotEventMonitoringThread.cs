using System;
using System.Threading;

namespace SBPKCS11Base
{
	/// <summary>
	/// Watches a module's slots with C_WaitForSlotEvent and reports each event's slot ID. Without
	/// blocking it polls (CKF_DONT_BLOCK) every Delay milliseconds; blocking, the module's call
	/// returns only on an event or when the module is finalized. The thread ends when terminated
	/// or when the module refuses the call (its error is left in FatalException).
	/// </summary>
	public class TElSlotEventMonitoringThread : SBThreading.TElThread
	{
		const uint CKF_DONT_BLOCK = 1;
		const uint CKR_NO_EVENT = 8;

		protected internal TElPKCS11Module FModule;
		protected internal bool FSynchronizeGUI;
		protected internal bool FBlocking;
		protected internal int FDelay;
		protected internal uint FSlotID;

		public event TElSlotEventMonitoringThreadEvent OnSlotEvent;

		public TElSlotEventMonitoringThread(TElPKCS11Module Module, bool SynchronizeGUI, bool UseBlockingMode, int Delay) : base(true)
		{
			FModule = Module;
			FSynchronizeGUI = SynchronizeGUI;
			FBlocking = UseBlockingMode;
			FDelay = Delay;
		}

		protected override void Execute()
		{
			while (!Terminated)
			{
				uint SlotID = 0;
				uint rv = __Global.C_WaitForSlotEvent(FModule.HLib, FBlocking ? 0 : CKF_DONT_BLOCK, ref SlotID);
				if (Terminated)
					break;
				if (rv == 0)
				{
					FSlotID = SlotID;
					if (FSynchronizeGUI)
						Synchronize(DoSlotEvent);
					else
						DoSlotEvent();
				}
				else if ((rv == CKR_NO_EVENT) && !FBlocking)
				{
					// The pause is taken in short steps so that Terminate is seen within 50 ms.
					for (int Waited = 0; (Waited < FDelay) && !Terminated; Waited += 50)
						Thread.Sleep(Math.Min(50, FDelay - Waited));
				}
				else
					__Global.PKCS11CheckError(FModule.HLib, 67, rv);
			}
		}

		void DoSlotEvent()
		{
			TElSlotEventMonitoringThreadEvent Handler = OnSlotEvent;
			if (Handler != null)
				Handler(this, FSlotID);
		}
	}
}
