using System.Collections;
using SBUtils;

namespace SBHID
{
	/// <summary>
	/// The devices an enumeration found; the list owns them.
	/// </summary>
	public class TElHIDDeviceInfoList : TSBDisposableBase
	{
		protected ArrayList FList = new ArrayList();

		public int Add(TElHIDDeviceInfo Info) { return FList.Add(Info); }

		public void Delete(int Index)
		{
			(FList[Index] as TElHIDDeviceInfo).Free();
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			while (FList.Count > 0)
				Delete(FList.Count - 1);
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public int Count { get { return FList.Count; } }

		public object this[int Index] { get { return FList[Index]; } }
	}
}
