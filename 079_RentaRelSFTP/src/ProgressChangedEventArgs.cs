/*
 * Event data for transfer progress: the amount done against the total, with a Cancel flag that
 * handlers may set.
 */
using System;

namespace RentaRel.SFTP
{
	public sealed class ProgressChangedEventArgs : EventArgs
	{
		public ProgressChangedEventArgs(long total, long current)
		{
			Total = total;
			Current = current;
			Cancel = false;
		}

		public long Total { get; }
		public long Current { get; }
		public bool Cancel { get; set; }
	}
}
