/*
 * Abstract base for U2F devices, where subclasses close the device, check a key handle against an
 * application ID, and register or authenticate users from client-data JSON with retry counts and
 * intervals.
 */
using System.ComponentModel;
using SBUtils;

namespace SBU2FClient {
	[ToolboxItem(false)]
	public abstract class TElU2FDevice : TSBDisposableBase  {
		protected internal abstract void Close();
		
		protected internal abstract bool RecognizesKey(byte[] KeyHandle, string ApplicationID);
		
		protected internal abstract byte[] RegisterUser(string JSONClientData, string ApplicationID, int RetryIterations, int RetryInterval);
		
		protected internal abstract byte[] AuthenticateUser(string JSONClientData, string ApplicationID, byte[] KeyHandle, int RetryIterations, int RetryInterval);
	}
}
