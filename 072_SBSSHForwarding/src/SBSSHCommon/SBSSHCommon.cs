/*
 * Defines SSH exception types, a tunnel subclass, an in-memory key store and a public key
 * attribute list. Every type's static constructor forces the class constructor of Unit to run
 * first. The key store owns copies of the keys it is given, frees them on Remove and Clear, and
 * frees them all before releasing its list on Dispose. The attribute list keeps TPubKeyAttr
 * records in an ArrayList. Its Names indexer and the Values and Mandatory accessor pairs read and
 * write the fields of the record at a given position.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SBSSHCommon
{
	public partial class EElSSHException : System.Exception
	{
		/// <summary>
		/// Running Unit's class constructor here means whatever Unit sets up is ready before this
		/// exception type is first used.
		/// </summary>
		static EElSSHException()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		/// <summary>
		/// Passing null leaves Exception to supply its default Message text.
		/// </summary>
		public EElSSHException()
			: base(null)
		{
		}

		public EElSSHException(System.String message)
			: base(message)
		{
		}

		public EElSSHException(System.String message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public partial class TElAuthenticationAgentSSHTunnel : TElCustomSSHTunnel
	{
		static TElAuthenticationAgentSSHTunnel()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		/// <summary>
		/// Only hands the owner to the base tunnel; this class adds no state of its own.
		/// </summary>
		public TElAuthenticationAgentSSHTunnel(System.ComponentModel.Component AOwner)
			: base(AOwner)
		{
		}

		public TElAuthenticationAgentSSHTunnel()
		{
		}
	}

	public partial class EElSSHSilentException : System.Exception
	{
		static EElSSHSilentException()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		public EElSSHSilentException()
			: base(null)
		{
		}

		public EElSSHSilentException(System.String message)
			: base(message)
		{
		}

		public EElSSHSilentException(System.String message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

namespace SBSSHKeyStorage
{
	public partial class TElSSHMemoryKeyStorage : TElSSHCustomKeyStorage
	{
		/// <summary>
		/// Holds TElSSHKey copies made by Add; the storage owns them and frees each one when it
		/// leaves the list.
		/// </summary>
		internal ArrayList FList;

		protected internal override int GetCount() => FList.Count;

		/// <summary>
		/// Indexes at or past Count return null instead of throwing; with two keys stored,
		/// GetKeys(2) gives null.
		/// </summary>
		protected internal override TElSSHKey GetKeys(int Index)
		{
			if (Index < FList.Count)
				return FList[Index] as TElSSHKey;
			else
				return null;
		}

		static TElSSHMemoryKeyStorage()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		public TElSSHMemoryKeyStorage(System.ComponentModel.Component AOwner)
			: base(AOwner)
		{
			FList = new ArrayList();
		}

		/// <summary>
		/// Chains to the owner constructor with null, so FList is still created.
		/// </summary>
		public TElSSHMemoryKeyStorage()
			: this(null)
		{
		}

		/// <summary>
		/// Clear must run while FList still exists so each key is freed before the list itself. The
		/// Disposed_ flag makes a second call do nothing.
		/// </summary>
		public override void Dispose()
		{
			if (!Disposed_)
			{
				Clear();
				SecureBlackbox.System.TObjectHelper.Free(FList);
				base.Dispose();
				Disposed_ = true;
			}
		}

		/// <summary>
		/// Stores a fresh copy filled by Key.Copy, so the caller keeps ownership of the key it
		/// passed. A null key is silently ignored.
		/// </summary>
		public override void Add(TElSSHKey Key)
		{
			SBUtils.__Global.CheckLicenseKey();
			if (Key != null)
			{
				var key = new TElSSHKey();
				Key.Copy(ref key);
				FList.Add(key);
			}
		}

		/// <summary>
		/// An index at or past Count is ignored. The entry is taken out of the list before it is
		/// freed, so the list never holds a freed key.
		/// </summary>
		public override void Remove(int Index)
		{
			SBUtils.__Global.CheckLicenseKey();
			if (Index < FList.Count)
			{
				var key = FList[Index] as TElSSHKey;
				FList.RemoveAt(Index);
				key?.Free();
			}
		}

		/// <summary>
		/// Takes entries from the front until none remain, freeing each one; with three keys the
		/// loop runs three times.
		/// </summary>
		public override void Clear()
		{
			SBUtils.__Global.CheckLicenseKey();
			while (FList.Count > 0)
			{
				var key = FList[0] as TElSSHKey;
				FList.RemoveAt(0);
				key?.Free();
			}
		}
	}
}

namespace SBSSHPubKeyCommon
{
	public class EElSSHPublicKeyError : System.Exception
	{
		static EElSSHPublicKeyError()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		public EElSSHPublicKeyError()
			: base(null)
		{
		}

		public EElSSHPublicKeyError(System.String message)
			: base(message)
		{
		}

		public EElSSHPublicKeyError(System.String message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// SSH2 public key attribute list.
	/// </summary>
	public partial class TElSSHPublicKeyAttributes : System.IDisposable
	{
		/// <summary>
		/// Position i in this list is the record that Names[i], get_Values(i) and get_Mandatory(i)
		/// all refer to. Entries stay in the order they were added.
		/// </summary>
		protected internal System.Collections.ArrayList FAttrs;
		protected internal bool Disposed_;

		/// <summary>
		/// Each getter and setter casts the entry at i, so an index outside the list throws from
		/// ArrayList.
		/// </summary>
		protected internal System.String GetAttrName(int i) => (FAttrs[i] as TPubKeyAttr).FName;

		protected internal System.String GetAttrValue(int i) => (FAttrs[i] as TPubKeyAttr).FValue;

		protected internal bool GetAttrMandatory(int i) => (FAttrs[i] as TPubKeyAttr).FMandatory;

		protected internal int GetCount() => FAttrs.Count;

		protected internal void SetAttrName(int i, [System.Runtime.InteropServices.In] System.String v) => (FAttrs[i] as TPubKeyAttr).FName = v;

		protected internal void SetAttrValue(int i, [System.Runtime.InteropServices.In] System.String v) => (FAttrs[i] as TPubKeyAttr).FValue = v;

		protected internal void SetAttrMandatory(int i, bool v) => (FAttrs[i] as TPubKeyAttr).FMandatory = v;

		static TElSSHPublicKeyAttributes()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

		public TElSSHPublicKeyAttributes()
			: base()
		{
			FAttrs = new ArrayList();
		}

		/// <summary>
		/// Frees the list container and sets Disposed_ so that repeat calls do nothing.
		/// </summary>
		public virtual void Dispose()
		{
			if (!Disposed_)
			{
				SecureBlackbox.System.TObjectHelper.Free(FAttrs);
				Disposed_ = true;
			}
		}

		/// <summary>
		/// The record is added before its fields are set; the list holds the same reference, so the
		/// stored entry still ends up with all three values.
		/// </summary>
		public void Add([System.Runtime.InteropServices.In] System.String AName, [System.Runtime.InteropServices.In] System.String AValue, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool AMandatory)
		{
			var attr = new TPubKeyAttr();
			FAttrs.Add(attr);
			attr.FName = AName;
			attr.FValue = AValue;
			attr.FMandatory = AMandatory;
		}

		/// <summary>
		/// Later entries shift down by one; removing index 0 from three attributes makes the former
		/// index 1 become index 0.
		/// </summary>
		public void Remove(int Index)
		{
			FAttrs.RemoveAt(Index);
		}

		public void Clear()
		{
			FAttrs.Clear();
		}

		[System.ComponentModel.Browsable(false)]
		public int Count { get => GetCount(); }


		/// <summary>
		/// Exposed under the name Names, so this[i] reads or replaces the name of the attribute at
		/// i.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.Runtime.CompilerServices.IndexerName("Names")]
		public System.String this[int i] { get => GetAttrName(i); [param: System.Runtime.InteropServices.In] set => SetAttrName(i, value); }


		/// <summary>
		/// Marked SpecialName to pair with set_Values as an indexed Values accessor; from C# both
		/// are called as plain methods.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public System.String get_Values(int i) => GetAttrValue(i);

		[System.Runtime.CompilerServices.SpecialName]
		public void set_Values(int i, [System.Runtime.InteropServices.In] System.String v) => SetAttrValue(i, v);


		/// <summary>
		/// Same pattern as Values, reading or setting the mandatory flag of the record at i.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool get_Mandatory(int i) => GetAttrMandatory(i);

		[System.Runtime.CompilerServices.SpecialName]
		public void set_Mandatory(int i, bool v) => SetAttrMandatory(i, v);

		/// <summary>
		/// This and the class-information helpers below pass the instance straight to TObjectHelper
		/// and add no logic of their own.
		/// </summary>
		public void Free() => SecureBlackbox.System.TObjectHelper.Free(this);

		[return: SecureBlackbox.System.TAliasType(typeof(SecureBlackbox.System.TClass))]
		public SecureBlackbox.System.TClassReference ClassType() => SecureBlackbox.System.TObjectHelper.ClassType((object)this);
		public static System.String ClassName(TElSSHPublicKeyAttributes Self) => SecureBlackbox.System.TObjectHelper.ClassName(Self);

		public static System.Boolean ClassNameIs(TElSSHPublicKeyAttributes Self, [System.Runtime.InteropServices.In] System.String Name) => SecureBlackbox.System.TObjectHelper.ClassNameIs(Self, Name);

		[return: SecureBlackbox.System.TAliasType(typeof(SecureBlackbox.System.TClass))]
		public static SecureBlackbox.System.TClassReference ClassParent(TElSSHPublicKeyAttributes Self) => SecureBlackbox.System.TObjectHelper.ClassParent(Self);

		public static System.Type ClassInfo(TElSSHPublicKeyAttributes Self) => SecureBlackbox.System.TObjectHelper.ClassInfo(Self);

		public static System.Boolean InheritsFrom(TElSSHPublicKeyAttributes Self, SecureBlackbox.System.TClassReference AClass) => SecureBlackbox.System.TObjectHelper.InheritsFrom(Self, AClass);

		public static System.Reflection.MemberInfo MethodAddress(TElSSHPublicKeyAttributes Self, [System.Runtime.InteropServices.In] System.String AName) => SecureBlackbox.System.TObjectHelper.MethodAddress(Self, AName);

		public static System.String MethodName(TElSSHPublicKeyAttributes Self, System.Reflection.MemberInfo ACode) => SecureBlackbox.System.TObjectHelper.MethodName(Self, ACode);

		public System.Object FieldAddress([System.Runtime.InteropServices.In] System.String AName) => SecureBlackbox.System.TObjectHelper.FieldAddress(this, AName);

		public void Dispatch(ref System.Object Message) => SecureBlackbox.System.TObjectHelper.Dispatch(this, ref Message);
	}

	internal partial class TPubKeyAttr
	{
		/// <summary>
		/// One attribute's name, value and mandatory flag. Add fills all three; before that they
		/// are null, null and false.
		/// </summary>
		protected internal System.String FName;
		protected internal System.String FValue;
		protected internal bool FMandatory;

		public void Free() => SecureBlackbox.System.TObjectHelper.Free(this);

		[return: SecureBlackbox.System.TAliasType(typeof(SecureBlackbox.System.TClass))]
		public SecureBlackbox.System.TClassReference ClassType() => SecureBlackbox.System.TObjectHelper.ClassType(this);
		public static System.String ClassName(TPubKeyAttr Self) => SecureBlackbox.System.TObjectHelper.ClassName(Self);

		public static System.Boolean ClassNameIs(TPubKeyAttr Self, [System.Runtime.InteropServices.In] System.String Name) => SecureBlackbox.System.TObjectHelper.ClassNameIs(Self, Name);

		[return: SecureBlackbox.System.TAliasType(typeof(SecureBlackbox.System.TClass))]
		public static SecureBlackbox.System.TClassReference ClassParent(TPubKeyAttr Self) => SecureBlackbox.System.TObjectHelper.ClassParent(Self);

		public static Type ClassInfo(TPubKeyAttr Self) => SecureBlackbox.System.TObjectHelper.ClassInfo(Self);

		public static System.Boolean InheritsFrom(TPubKeyAttr Self, SecureBlackbox.System.TClassReference AClass) => SecureBlackbox.System.TObjectHelper.InheritsFrom(Self, AClass);

		public static System.Reflection.MemberInfo MethodAddress(TPubKeyAttr Self, [System.Runtime.InteropServices.In] System.String AName) => SecureBlackbox.System.TObjectHelper.MethodAddress(Self, AName);

		public static System.String MethodName(TPubKeyAttr Self, System.Reflection.MemberInfo ACode) => SecureBlackbox.System.TObjectHelper.MethodName(Self, ACode);

		public System.Object FieldAddress([System.Runtime.InteropServices.In] System.String AName) => SecureBlackbox.System.TObjectHelper.FieldAddress(this, AName);

		public void Dispatch(ref System.Object Message) => SecureBlackbox.System.TObjectHelper.Dispatch(this, ref Message);

		/// <summary>
		/// As in the other types, this makes Unit's class constructor run before TPubKeyAttr is
		/// first used.
		/// </summary>
		static TPubKeyAttr()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
		}

	}
}
