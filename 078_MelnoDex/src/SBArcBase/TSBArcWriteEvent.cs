namespace SBArcBase
{
	/// <summary>Receives Size bytes of Buffer from Index that a processing unit produced.</summary>
	public delegate void TSBArcWriteEvent(object Sender, byte[] Buffer, int Index, int Size);
}
