/*
 * Keeps a list of TElLDAPMessage objects that it owns. Add and Remove change the list without
 * freeing anything, and Count and the Messages indexer read it. Destroy frees each message still
 * in the list and then the list itself.
 */
using System;
using System.Collections;

using SBLDAPSCore;
using SBUtils;
namespace SBLDAPSClient
{
	public class TElLDAPResponse : TSBDisposableBase
	{
		private ArrayList FMessages;

		private TElLDAPMessage GetMessage(int Index)
		{
			return FMessages[Index] as TElLDAPMessage;
		}

		private int GetMessagesCount()
		{
			return FMessages.Count;
		}

		public TElLDAPResponse()
			: base()
		{
			FMessages = new ArrayList();
		}

		public override void Destroy()
		{
			object el;
			int i;
			for (i = 0; i <= FMessages.Count - 1; i++)
			{
				el = FMessages[i] as TElLDAPMessage;
				SBUtils.__Global.FreeAndNil(ref el);
			}

			object list = FMessages;
			SBUtils.__Global.FreeAndNil(ref list);
			FMessages = list as ArrayList;
			base.Destroy();
		}

		public void Add(ref TElLDAPMessage Msg)
		{
			FMessages.Add(Msg);
		}

		/// <summary>
		/// Drops only the first matching entry and does not free it; a Msg that is not in the list
		/// is ignored.
		/// </summary>
		public void Remove(ref TElLDAPMessage Msg)
		{
			FMessages.Remove(Msg);
		}

		[System.Runtime.CompilerServices.IndexerName("Messages")]
		public TElLDAPMessage this[int Index]
		{
			get { return GetMessage(Index); }
		}

		public int Count { get { return GetMessagesCount(); } }
	}
}
