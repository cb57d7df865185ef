using System;
using System.Collections.Generic;
using System.IO;
using SBUtils;

namespace SBZipEntities
{
	/// <summary>The extra fields of a ZIP record, in their order, with the kinds the archive uses at hand.</summary>
	public class TElZipEntityExtensionsList : TSBDisposableBase
	{
		protected List<TElZipEntityExtension> FList = new List<TElZipEntityExtension>();

		/// <summary>Reads the fields of Size bytes from Index; a field running past the end is kept as raw bytes.</summary>
		public void LoadFromBuffer(byte[] Buffer, int Index, int Size)
		{
			Clear();
			int P = Index, End = Index + Size;
			while (P + 4 <= End)
			{
				uint Type = __Global.GetUInt16(Buffer, P);
				int Len = (int)__Global.GetUInt16(Buffer, P + 2);
				P += 4;
				if (P + Len > End)
					Len = End - P;
				TElZipEntityExtension Ext = TElZipEntityExtension.CreateExtension(Type);
				try
				{
					Ext.LoadData(Buffer, P, Len);
				}
				catch (SBZipUtils.EElZipError)
				{
					Ext = new TElZipEntityExtension(Type);
					Ext.LoadData(Buffer, P, Len);
				}
				FList.Add(Ext);
				P += Len;
			}
		}

		public byte[] SaveToBuffer()
		{
			MemoryStream M = new MemoryStream();
			foreach (TElZipEntityExtension Ext in FList)
			{
				byte[] D = Ext.SaveData() ?? new byte[0];
				__Global.PutUInt16(M, Ext.ExtensionType);
				__Global.PutUInt16(M, (uint)D.Length);
				__Global.PutBytes(M, D);
			}
			return M.ToArray();
		}

		public void Assign(TElZipEntityExtensionsList Source)
		{
			Clear();
			foreach (TElZipEntityExtension Ext in Source.FList)
			{
				TElZipEntityExtension Copy = TElZipEntityExtension.CreateExtension(Ext.ExtensionType);
				Copy.Assign(Ext);
				FList.Add(Copy);
			}
		}

		public void Clear()
		{
			FList.Clear();
		}

		/// <summary>The Index-th field of the type, or null.</summary>
		public TElZipEntityExtension ExtensionByType(uint ExtensionType, int Index)
		{
			foreach (TElZipEntityExtension Ext in FList)
				if (Ext.ExtensionType == ExtensionType && Index-- == 0)
					return Ext;
			return null;
		}

		/// <summary>Adds a field of the type; a kind that stands once comes back as it is when present.</summary>
		public TElZipEntityExtension AddExtension(uint ExtensionType)
		{
			TElZipEntityExtension Ext = ExtensionType == 0x0015 ? null : ExtensionByType(ExtensionType, 0);
			if (Ext == null)
			{
				Ext = TElZipEntityExtension.CreateExtension(ExtensionType);
				FList.Add(Ext);
			}
			return Ext;
		}

		public void RemoveExtension(int Index)
		{
			FList.RemoveAt(Index);
		}

		/// <summary>Removes the Index-th field of the type, or all of them for Index -1.</summary>
		public void RemoveExtensionByType(uint ExtensionType, int Index)
		{
			for (int i = 0, n = 0; i < FList.Count; i++)
				if (FList[i].ExtensionType == ExtensionType && (Index < 0 || n++ == Index))
					FList.RemoveAt(i--);
		}

		public int ExtensionCount { get { return FList.Count; } }

		public TElZipEntityExtension this[int Index] { get { return FList[Index]; } }

		public TElZipEntityZip64Extension Zip64Info { get { return ExtensionByType(0x0001, 0) as TElZipEntityZip64Extension; } }

		public TElZipEntityNTFSExtension NTFS { get { return ExtensionByType(0x000A, 0) as TElZipEntityNTFSExtension; } }

		public TElZipEntityCertificateStoreExtension CertificateStore { get { return ExtensionByType(0x0014, 0) as TElZipEntityCertificateStoreExtension; } }

		public TElZipEntitySignatureExtension CentralDirectorySignature { get { return ExtensionByType(0x0016, 0) as TElZipEntitySignatureExtension; } }

		public TElZipEntityStrongEncryptionHeaderExtension StrongEncryptionHeader { get { return ExtensionByType(0x0017, 0) as TElZipEntityStrongEncryptionHeaderExtension; } }

		public TElZipEntityExtendedTimestampExtension ExtendedTimestamp { get { return ExtensionByType(0x5455, 0) as TElZipEntityExtendedTimestampExtension; } }

		public TElZipEntityUnix1Extension Unix1 { get { return ExtensionByType(0x5855, 0) as TElZipEntityUnix1Extension; } }

		public TElZipEntityUnix2Extension Unix2 { get { return ExtensionByType(0x7855, 0) as TElZipEntityUnix2Extension; } }

		public TElZipEntityUIDAndGIDExtension UIDAndGID { get { return ExtensionByType(0x7875, 0) as TElZipEntityUIDAndGIDExtension; } }

		public TElZipEntityWinZipAesExtension WinZipAesInfo { get { return ExtensionByType(0x9901, 0) as TElZipEntityWinZipAesExtension; } }

		/// <summary>The file signatures (0x0015) the record carries.</summary>
		public int SignatureCount
		{
			get
			{
				int Result = 0;
				while (ExtensionByType(0x0015, Result) != null)
					Result++;
				return Result;
			}
		}

		public TElZipEntitySignatureExtension get_Signatures(int Index)
		{
			return ExtensionByType(0x0015, Index) as TElZipEntitySignatureExtension;
		}
	}
}
