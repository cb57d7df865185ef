/*
 * Holds CMS content as an ordered list of ASN.1 data sources and presents them as one logical byte
 * range. The constructors fill the list from the content parts of signed data or the encrypted
 * parts of signed-and-enveloped data, and each Init overload replaces the list with a single
 * stream or buffer source. Size adds up the source sizes, and Read maps a logical offset onto the
 * sources that cover it, carrying on into the next source when one runs out.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;

namespace SBCMS
{
	/// <summary>
	/// Encapsulates CMS content data.
	/// </summary>
	[StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElCMSContent : SBUtils.TSBDisposableBase
	{
		// Private declarations
		protected internal ArrayList FSources;

		/// <summary>
		/// Total logical length is the sum of every source's Size; with no sources the loop body
		/// never runs and the result is 0.
		/// </summary>
		protected internal long GetSize()
		{
			long Result = 0;
			int i;
			SBASN1Tree.TElASN1DataSource Source;
			{
				int stop3 = FSources.Count - 1;
				i = 0;
				if (i <= stop3)
				{
					do
					{
						Source = FSources[i] as SBASN1Tree.TElASN1DataSource;
						Result += (long)Source.Size;
						i++;
					}
					while (i != stop3 + 1);
				}
			}
			return Result;
		}

		protected internal SBASN1Tree.TElASN1DataSource GetSource(int Index)
		{
			return (SBASN1Tree.TElASN1DataSource)FSources[Index];
		}

		protected internal int GetSourceCount()
		{
			return FSources.Count;
		}

		/// <summary>
		/// Clear runs before the list itself is released, so the sources are only dropped from the
		/// list; nothing here disposes them.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (FDisposed)
				return;
			try
			{
				if (Disposing)
				{
					Clear();
					// FreeAndNil takes a ref object, so the field goes through an object-typed
					// local and is then assigned back from it.
					object SourcesObj = this.FSources;
					SBUtils.__Global.FreeAndNil(ref SourcesObj);
					this.FSources = SourcesObj as ArrayList;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}
		// Constructors and destructors
		public TElCMSContent()
		{
			FSources = new ArrayList();
		}

		/// <summary>
		/// Each content part fills a fresh data source through Clone, so the list holds its own
		/// source objects in the same order as the parts.
		/// </summary>
		public TElCMSContent(SBPKCS7.TElPKCS7SignedData Data)
		{
			FSources = new ArrayList();
			int i;
			SBASN1Tree.TElASN1DataSource Src;
			{
				int stop4 = Data.ContentPartCount - 1;
				i = 0;
				if (i <= stop4)
				{
					do
					{
						Src = new SBASN1Tree.TElASN1DataSource();
						Data.get_ContentParts(i).Clone(Src);
						FSources.Add(Src);
						i++;
					}
					while (i != stop4 + 1);
				}
			}
		}

		/// <summary>
		/// The content of a signed-and-enveloped message as it stands: its encrypted parts.
		/// </summary>
		public TElCMSContent(SBPKCS7.TElPKCS7SignedAndEnvelopedData Data)
		{
			FSources = new ArrayList();
			for (int i = 0; i < Data.EncryptedContent.EncryptedContentPartCount; i++)
			{
				SBASN1Tree.TElASN1DataSource Src = new SBASN1Tree.TElASN1DataSource();
				Data.EncryptedContent[i].Clone(Src);
				FSources.Add(Src);
			}
		}

		// Public methods
		public void Clear()
		{
			// avoid stream being freed
			FSources.Clear();
		}

		/// <summary>
		/// Adds a stream source to content.
		/// </summary>
		public void Init(Stream Stream, long Offset, long Size)
		{
			// Clear runs first, so after Init the content has exactly one source, not one appended
			// to the earlier ones.
			Clear();
			SBASN1Tree.TElASN1DataSource Src = new SBASN1Tree.TElASN1DataSource();
			Src.Init(Stream, Offset, Size);
			FSources.Add(Src);
		}

		/// <summary>
		/// Adds a memory source to content.
		/// </summary>
		public void Init(byte[] Buffer, int StartIndex, int Size)
		{
			Clear();
			SBASN1Tree.TElASN1DataSource Src = new SBASN1Tree.TElASN1DataSource();
			Src.Init(Buffer, StartIndex, Size);
			FSources.Add(Src);
		}

		/// <summary>
		/// Reads from content data from the specified location.
		/// </summary>
		public int Read(ref byte[] Buffer, int StartIndex, int Size, long Offset)
		{
			// Offset is a position in the whole logical content, not within one source; CurOffs
			// tracks where the current source begins in that range.
			int i;
			SBASN1Tree.TElASN1DataSource Src;

			long CurOffs = 0;
			int CurIndex = StartIndex;
			int Result = 0;

			{
				int stop5 = FSources.Count - 1;
				i = 0;
				if (i <= stop5)
				{
					do
					{
						if (Size == 0)
							break;

						Src = FSources[i] as SBASN1Tree.TElASN1DataSource;

						// Sources that end at or before Offset are skipped. With sizes 10 and 20
						// and Offset 15, the first is skipped (15 < 10 fails), and the second is
						// read from its local position 15 - 10 = 5.
						if (Offset < CurOffs + Src.Size)
						{
							int Len = Src.Read(Buffer, CurIndex, Size, Offset - CurOffs);
							CurIndex += Len;
							// Offset moves forward by the bytes read, so if a source returns fewer
							// bytes than asked, the next source is read from its own position
							// Offset - CurOffs = 0. With Offset 8 and Size 5, the first source
							// gives 2 bytes and the second is read at 0 for the remaining 3.
							Offset += Len;

							Result += Len;
							Size -= Len;
						}

						// CurOffs advances past every source, read or skipped, so it always equals
						// the start of the next source.
						CurOffs += Src.Size;

						i++;
					}
					while (i != stop5 + 1);
				}
			}
			return Result;
		}

		public long Size
		{
			get
			{
				return GetSize();
			}
		}
	}
}
