using System;
using System.Collections;
using SBX509;
using SBCustomCertStorage;

namespace SBSSLServer
{
	/// <summary>
	/// The certificates of a connection (the chain the server sent, the client's chain) as the
	/// connection info hands them out: the same objects, not copies.
	/// </summary>
	public class TElSSLServerCertificateList : TElCustomCertStorage
	{
		protected internal ArrayList FList = new ArrayList();

		protected override int GetCount()
		{
			return FList.Count;
		}

		protected override TElX509Certificate GetCertificates(int Index)
		{
			return Index >= 0 && Index < FList.Count ? (TElX509Certificate)FList[Index] : null;
		}

		public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true)
		{
			FList.Add(Certificate);
		}

		public override void Remove(int Index)
		{
			FList.RemoveAt(Index);
		}

		public override void Clear()
		{
			FList.Clear();
		}
	}
}
