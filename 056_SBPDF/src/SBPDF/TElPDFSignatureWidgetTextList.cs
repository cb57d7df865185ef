using System.Collections;
using SBUtils;

namespace SBPDF
{
	/// <summary>
	/// The custom text lines of a signature appearance; the list owns them.
	/// </summary>
	public class TElPDFSignatureWidgetTextList : TSBDisposableBase
	{
		protected ArrayList FList = new ArrayList();

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		/// <summary>
		/// Adds an empty line and returns its index.
		/// </summary>
		public int Add()
		{
			return FList.Add(new TElPDFSignatureWidgetText());
		}

		/// <summary>
		/// Adds Text at X, Y in the given font size (horizontal and vertical).
		/// </summary>
		public int Add(string Text, double X, double Y, double FontSize)
		{
			int i = Add();
			TElPDFSignatureWidgetText t = this[i];
			t.Text = Text;
			t.X = X;
			t.Y = Y;
			t.FontSizeX = FontSize;
			t.FontSizeY = FontSize;
			return i;
		}

		public int Add(TElPDFSignatureWidgetText Text)
		{
			return FList.Add(Text);
		}

		public void Remove(int Index)
		{
			this[Index].Dispose();
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			foreach (TElPDFSignatureWidgetText t in FList)
				t.Dispose();
			FList.Clear();
		}

		public TElPDFSignatureWidgetText this[int Index]
		{
			get { return (TElPDFSignatureWidgetText)FList[Index]; }
		}

		public int Count
		{
			get { return FList.Count; }
		}
	}
}
