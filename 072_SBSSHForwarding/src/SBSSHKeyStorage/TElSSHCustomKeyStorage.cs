using System;
using System.IO;

namespace SBSSHKeyStorage
{
	/// <summary>
	/// The base of the SSH key storages: a list of keys that a client signs with or a server
	/// checks against. Keys go in and out as public-key lines ("ssh-rsa AAAA... comment").
	/// </summary>
	public partial class TElSSHCustomKeyStorage : System.ComponentModel.Component, System.IDisposable
	{
		protected bool Disposed_;

		/// <summary>The lock that storages hold while their key list changes.</summary>
		protected SBSharedResource.TElSharedResource FSharedResource = new SBSharedResource.TElSharedResource();

		public TElSSHCustomKeyStorage() : base()
		{
		}

		public TElSSHCustomKeyStorage(System.ComponentModel.Component AOwner) : this()
		{
		}

		public new virtual void Dispose()
		{
			base.Dispose();
		}

		public virtual void Destroy() => Dispose();

		protected internal virtual int GetCount() => 0;

		protected internal virtual TElSSHKey GetKeys(int Index) => null;

		public virtual void Add(TElSSHKey Key)
		{
		}

		public virtual void Remove(int Index)
		{
		}

		public virtual void Clear()
		{
		}

		/// <summary>
		/// The index of the stored key with the same public key as Key, or -1.
		/// </summary>
		public virtual int IndexOf(TElSSHKey Key)
		{
			string A = null, B = null;
			int CA = 0, CB = 0;
			Key.SavePublicKeyToBlob(ref A, null, 0, ref CA);
			byte[] KeyBlob = new byte[CA];
			Key.SavePublicKeyToBlob(ref A, KeyBlob, 0, ref CA);
			for (int i = 0; i < Count; i++)
			{
				TElSSHKey K = GetKeys(i);
				CB = 0;
				K.SavePublicKeyToBlob(ref B, null, 0, ref CB);
				byte[] Blob = new byte[CB];
				K.SavePublicKeyToBlob(ref B, Blob, 0, ref CB);
				if (SBUtils.__Global.CompareContent(Blob, KeyBlob))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Adds the public keys of the lines of F (at most Count, 0 for all); returns 0 or the
		/// error of the first line that is no key.
		/// </summary>
		public virtual int LoadPublic(Stream F, int Count = 0)
		{
			var Reader = new StreamReader(F);
			string Line;
			int Loaded = 0;
			while ((Line = Reader.ReadLine()) != null && (Count == 0 || Loaded < Count))
			{
				if (Line.Trim().Length == 0 || Line.TrimStart().StartsWith("#"))
					continue;
				var Key = new TElSSHKey();
				byte[] B = SBUtils.__Global.BytesOfString(Line.Trim());
				int R = Key.LoadPublicKey(B, B.Length);
				if (R != 0)
					return R;
				Add(Key);
				Loaded++;
			}
			return 0;
		}

		public virtual int LoadPublic(string Filename)
		{
			using (var F = new FileStream(Filename, FileMode.Open, FileAccess.Read))
				return LoadPublic(F);
		}

		public virtual int SavePublic(Stream F)
		{
			for (int i = 0; i < Count; i++)
			{
				int R = GetKeys(i).SavePublicKey(F);
				if (R != 0)
					return R;
			}
			return 0;
		}

		public virtual int SavePublic(string Filename)
		{
			using (var F = new FileStream(Filename, FileMode.Create))
				return SavePublic(F);
		}

		public int Count => GetCount();

		[System.Runtime.CompilerServices.SpecialName]
		public TElSSHKey get_Keys(int Index) => GetKeys(Index);
	}
}
