using System;
using SBDC;
using SBStringList;

namespace SBDCServer
{
	/// <summary>
	///   Base class for DC Operation handlers.
	/// </summary>
	public class TElDCOperationHandler : SBUtils.TSBDisposableBase {

		protected internal TElStringList FAcceptedOperationIDs;

		/// <summary>
		/// The base handler supports nothing; subclasses override both Process and
		/// IsOperationSupported.
		/// </summary>
		protected internal virtual TElDCBaseMessage Process(TElDCOperationRequestMessage Msg)
		{
			throw(new EElDCServerError("Unsupported operation"));
		}
	
		protected internal virtual bool IsOperationSupported(TSBDCOperation Operation, String OperationID)
		{
			return false;
		}
	
		public TElDCOperationHandler() : base()
		{
			// An empty list means no extra IDs are configured. How that is read depends on the
			// subclass's IsOperationSupported.
			FAcceptedOperationIDs = new TElStringList();
		}

		/// <summary>
		///   Performs destructor for the TElDCOperationHandler class.
		/// </summary>
		public override void Destroy()
		{
			object obj = FAcceptedOperationIDs;
			SBUtils.__Global.FreeAndNil(ref obj);
			FAcceptedOperationIDs = (TElStringList)obj;
			base.Destroy();
		}

		/// <summary>
		///   List of additional DC Operation IDs accepted by the
		///   operation handler.
		/// </summary>
		public TElStringList AcceptedOperationIDs
		{
			get
			{
				return FAcceptedOperationIDs;
			}
		}

	} // class TElDCOperationHandler
}
