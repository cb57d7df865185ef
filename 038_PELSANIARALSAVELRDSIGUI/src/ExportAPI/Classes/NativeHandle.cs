/*
 * Wraps a raw window handle so that native callers' windows can own WinForms dialogs.
 */
using System;
using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.ExportAPI.Classes;

internal class NativeHandle : IWin32Window
{
	public nint Handle { get; private set; }

	public NativeHandle(nint handle)
	{
		Handle = handle;
	}

	public NativeHandle(int handle)
	{
		Handle = new IntPtr(handle);
	}
}
