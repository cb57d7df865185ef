/*
 * Defines tar header error codes and a file header that pairs a base header with an optional UStar
 * extension, along with the entry's header offset and size. CalculateCheckSum serializes both
 * parts and sums their bytes, counting the checksum field itself as spaces. Assign and AssignTo
 * copy one header into another.
 */
using SBUtils;
using SBStrUtils;

namespace SBTarEntities
{
	public class __Global
	{
		public const int TAR_ERROR_HEADERSIZE_CORRUPTED = 1;
		public const int TAR_ERROR_HEADER_CORRUPTED = 2;
		public const int TAR_ERROR_USTARSIZE_CORRUPTED = 3;
		public const int TAR_ERROR_CHECKSUM_CORRUPTED = 4;
	}
	public class Unit : __Global
	{

	}

	/// <summary>
	/// This class represents a header for a file that is a part of an TAR archive. 
	/// </summary>
	public class TElTarFileHeader : TSBDisposableBase
	{
		protected TElBaseTarHeader FBase;
		protected bool FHasUStar;
		protected TElUStarTarHeader FUStar;
		protected long FLocalHeaderOffset;
		protected long FFileSize;

		public TElTarFileHeader()
		{
			FBase = new TElBaseTarHeader();
			FHasUStar = false;
			FUStar = null;
			FLocalHeaderOffset = 0;
			FFileSize = 0;
		}

		/// <summary>
		/// Frees the base header, and the UStar header when one exists, before base cleanup.
		/// </summary>
		public override void Destroy()
		{
			object obj = FBase;
			SBUtils.__Global.FreeAndNil(ref obj);
			FBase = (TElBaseTarHeader)obj;
			if (FUStar != null)
			{
				obj = FUStar;
				SBUtils.__Global.FreeAndNil(ref obj);
				FUStar = (TElUStarTarHeader)obj;
			}
			
			base.Destroy();
		}

		/// <summary>
		/// Copies the base header contents, the UStar flag, the UStar contents (creating a target
		/// UStar if needed) and the file size. LocalHeaderOffset is not copied, and when the source
		/// has no UStar the target keeps its own.
		/// </summary>
		public void Assign(TElTarFileHeader Source)
		{
			if (!(Source is TElTarFileHeader))
			{
				throw new SBTarUtils.EElTarError("Invalid type cast");
			}

			FBase.Assign(Source.FBase);
			FHasUStar = Source.FHasUStar;
			if (Source.FUStar != null)
			{
				if (FUStar == null)
				{
					FUStar = new TElUStarTarHeader();
				}

				FUStar.Assign(Source.FUStar);
			}

			FFileSize = Source.FFileSize;
		}

		/// <summary>
		/// Copies this header into Dest through Dest.Assign, so the same fields are left untouched.
		/// </summary>
		public void AssignTo(TElTarFileHeader Dest)
		{
			if (!(Dest is TElTarFileHeader))
			{
				throw new SBTarUtils.EElTarError("Invalid type cast");
			}

			Dest.Assign(this);
		}

		/// <summary>
		/// Sums every byte of the serialized base header but counts bytes 148 to 155, the checksum
		/// field, as eight space bytes, so the stored checksum does not affect the result. The
		/// buffer must hold at least 156 bytes. For example, if the other bytes sum to 1000, the
		/// result is 1000 + 8 × 32 = 1256.
		/// </summary>
		public long CalculateCheckSum()
		{
			int index;
			byte[] buffer;
			long sum = 0;
			buffer = FBase.SaveToBuffer();
			index = 0;
			for (; index <= 147; index++)
			{
				sum += buffer[index];
			}

			for (index = 148; index <= 155; index++)
			{
				sum += SBUtils.__Global.BytesOfString(" ")[0];
			}

			for (index = 156; index <= (buffer == null ? 0 : buffer.Length) - 1; index++)
			{
				sum += buffer[index];
			}

			// UStar bytes are added only when HasUStar is true, and FUStar must then be non-null.
			if (FHasUStar)
			{
				buffer = FUStar.SaveToBuffer();
				if (buffer != null)
				{
					index = 0;
					for (; index < buffer.Length; index++)
					{
						sum += buffer[index];
					}
				}
			}

			return sum;
		}

		public TElBaseTarHeader Base
		{
			get
			{
				return FBase;
			}
			// Replaces the base header without freeing the previous one.
			set
			{
				FBase = value;
			}
		}

		public bool HasUStar
		{
			get
			{
				return FHasUStar;
			}
			set
			{
				FHasUStar = value;
			}
		}

		public TElUStarTarHeader UStar
		{
			get
			{
				return FUStar;
			}
			set
			{
				FUStar = value;
			}
		}

		public long LocalHeaderOffset
		{
			get
			{
				return FLocalHeaderOffset;
			}
			set
			{
				FLocalHeaderOffset = value;
			}
		}

		public long FileSize
		{
			get
			{
				return FFileSize;
			}
			set
			{
				FFileSize = value;
			}
		}
	}
}
