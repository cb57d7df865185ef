/*
 * Models the key values carried in XML signature KeyInfo data. A base item holds the ownership
 * flag and an optional provider manager. HMAC and symmetric holders each wrap one key-material
 * object, while RSA and DSA items read and write ds:KeyValue elements. Every class has a nested
 * MetaClass singleton, returned by the virtual GetMetaClass, whose @new overloads build another
 * instance of the same concrete class. The RSA and DSA items keep the key twice: as raw byte
 * arrays, which LoadFromXML fills and SaveToXML writes, and as a key-material object that
 * LoadFromXML loads when enough components are present. Update copies the other way, from the
 * key-material object into the arrays, so it has to run after the key material changes and before
 * SaveToXML if the output is to show that change.
 */
using System;
using System.Linq;

namespace SBXMLSec
{
	/// <summary>
	/// Root of the key-value items here; it records only ownership, a disposed flag and an optional
	/// provider manager, while derived classes add key storage and, for RSA and DSA, the XML
	/// reading and writing overrides.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoData : TElXMLKeyInfoItem, System.IDisposable
	{
		/// <summary>
		/// Set from the constructor argument and changeable later through OwnResources.
		/// </summary>
		protected bool FOwnResources;

		/// <summary>
		/// Set by Dispose; every overriding Dispose tests it first, so its key material is released
		/// on the first call only.
		/// </summary>
		protected bool FDisposed;

		/// <summary>
		/// Null after the one-argument constructor; otherwise whatever manager was passed in, which
		/// may itself be null.
		/// </summary>
		protected SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		/// <summary>
		/// Leaves the provider manager null; derived classes that take this path create their key
		/// material without a provider.
		/// </summary>
		public TElXMLKeyInfoData(bool AOwnResources) : base()
		{
			this.FOwnResources = AOwnResources;
			this.FCryptoProviderManager = null;
		}

		/// <summary>
		/// Only Manager is stored here; Prov is not kept by this class, and derived classes that
		/// hold key material pass both values on to that key material's constructor.
		/// </summary>
		public TElXMLKeyInfoData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base()
		{
			this.FOwnResources = AOwnResources;
			this.FCryptoProviderManager = Manager;
		}

		/// <summary>
		/// Only raises FDisposed; overrides call it before freeing their own key objects.
		/// </summary>
		public virtual void Dispose()
		{
			this.FDisposed = true;
		}

		public virtual TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoData.MetaClass.instance;
		}

		/// <summary>
		/// <para>Tells the component if it is responsible for freeing the private interior objects (when <see langword="true"/>), or if this is done by the creator himself (when <see langword="false"/>).</para>
		/// </summary>
		public bool OwnResources
		{
			get
			{
				return FOwnResources;
			}
			set
			{
				FOwnResources = value;
			}
		}

		#region MetaClass class

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// Created once when the type is initialised; the constructor is protected internal, so
			/// only code in this assembly or a derived MetaClass can make more instances.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();

			public static MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public virtual Type ActualType { get { return typeof(TElXMLKeyInfoData); } }

			public virtual object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoData(AOwnResources, Manager, Prov);
			}

			public virtual object @new(bool AOwnResources)
			{
				return new TElXMLKeyInfoData(AOwnResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// <para>The TElXMLKeyInfoHMACData class represents the &lt;HMACKeyValue&gt; element – HMAC key which the sender uses to protect the integrity of the data.</para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoHMACData : TElXMLKeyInfoData
	{
		/// <summary>
		/// <para>The class implements the key as specified in the RFC 2104.</para>
		/// </summary>
		protected SBHashFunction.TElHMACKeyMaterial FKey;

		/// <summary>
		/// The null is cast to TElCustomCryptoProvider so that overload resolution selects the
		/// key-material constructor taking a provider, giving a key built with no explicit
		/// provider.
		/// </summary>
		public TElXMLKeyInfoHMACData(bool OwnResources) : base(OwnResources)
		{
			this.FKey = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
		}

		public TElXMLKeyInfoHMACData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			// Builds the key material from the same manager and provider that were handed to the
			// base constructor.
			this.FKey = new SBHashFunction.TElHMACKeyMaterial(Manager, Prov);
		}

		/// <summary>
		/// Guarded by FDisposed so the key is freed only once; base.Dispose sets the flag before
		/// the key is released.
		/// </summary>
		public override void Dispose()
		{
			if (!FDisposed)
			{
				base.Dispose();
				// FKey goes through an object-typed local because a ref argument must match the
				// parameter type exactly; whatever FreeAndNil leaves in the local is cast back
				// into the field.
				object tmpKey = FKey;
				SBUtils.__Global.FreeAndNil(ref tmpKey);
				FKey = (SBHashFunction.TElHMACKeyMaterial)tmpKey;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoHMACData.MetaClass.instance;
		}

		/// <summary>
		/// <para>Identifies an HMAC key.</para>
		/// </summary>
		public SBHashFunction.TElHMACKeyMaterial Key
		{
			get
			{
				return FKey;
			}
			// Replaces the reference without disposing the previous key material; Dispose later
			// frees whichever object FKey holds at that moment.
			set
			{
				FKey = value;
			}
		}

		#region MetaClass class

		/// <summary>
		/// The new modifier hides the base MetaClass, so TElXMLKeyInfoHMACData.MetaClass names this
		/// subtype, while it still derives from the base factory and overrides its virtual members.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			/// <summary>
			/// Hides the base singleton field; GetMetaClass returns this instance typed as the base
			/// MetaClass.
			/// </summary>
			internal static readonly new MetaClass instance = new MetaClass();

			public static new MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public override Type ActualType { get { return typeof(TElXMLKeyInfoHMACData); } }

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoHMACData(AOwnResources, Manager, Prov);
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoHMACData(OwnResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds one symmetric key-material object and otherwise follows the HMAC holder: the same
	/// constructors, guarded disposal, settable Key and nested factory, with a different key type.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoSymmetricData : TElXMLKeyInfoData
	{
		/// <summary>
		/// <para>The TElXMLKeyInfoSymmetricData class represents the key of the symmetric cryptography algorithm.</para>
		/// <para>The class descends from the TElXMLKeyInfoData keyinfo data item class. The class represents the Components of the key of a symmetric algorithm encrypted with a public key.</para>
		/// </summary>
		protected SBSymmetricCrypto.TElSymmetricKeyMaterial FKey;

		public TElXMLKeyInfoSymmetricData(bool OwnResources) : base(OwnResources)
		{
			// The cast picks the provider-taking key-material constructor for the null argument,
			// as in the HMAC holder.
			this.FKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
		}

		public TElXMLKeyInfoSymmetricData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			this.FKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial(Manager, Prov);
		}

		/// <summary>
		/// Releases FKey only on the first call, after base.Dispose has set FDisposed.
		/// </summary>
		public override void Dispose()
		{
			if (!FDisposed)
			{
				base.Dispose();
				// Routed through an object local because FreeAndNil takes an object by reference;
				// the result is cast back into the typed field.
				object tmpKey = FKey;
				SBUtils.__Global.FreeAndNil(ref tmpKey);
				FKey = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmpKey;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoSymmetricData.MetaClass.instance;
		}

		/// <summary>
		/// <para>Identifies a symmetric encryption key.</para>
		/// </summary>
		public SBSymmetricCrypto.TElSymmetricKeyMaterial Key
		{
			get
			{
				return FKey;
			}
			// Assigning a new key does not free the old one; Dispose frees only the current FKey.
			set
			{
				FKey = value;
			}
		}

		#region MetaClass class

		/// <summary>
		/// Hides the base factory so this nested name refers to the symmetric type while keeping
		/// the virtual overrides.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			internal static readonly new MetaClass instance = new MetaClass();

			public static new MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public override Type ActualType { get { return typeof(TElXMLKeyInfoSymmetricData); } }

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoSymmetricData(AOwnResources, Manager, Prov);
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoSymmetricData(OwnResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// <para>The TElXMLKeyInfoAsymmetricData class defines the behaviour of the asymmetric algorithm keyinfo data items.</para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoAsymmetricData : TElXMLKeyInfoData
	{
		/// <summary>
		/// Returns the asymmetric singleton; the RSA and DSA classes override this again with their
		/// own.
		/// </summary>
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoAsymmetricData.MetaClass.instance;
		}
		/// <summary>
		/// <para>Initializes the class instance, storing the ownership mode passed.</para>
		/// <para>Ownership specifies whether the class instance is automatically freed when it is no longer referenced.</para>
		/// </summary>
		public TElXMLKeyInfoAsymmetricData(bool AOwnResources) : base(AOwnResources)
		{
		}

		/// <summary>
		/// <para>Initializes the class instance, storing the ownership mode passed together with the pointer to the crypto provider manager.</para>
		/// </summary>
		/// <param name="Manager">
		/// <para>A pointer to crypto provider manager which has to be used by the newly created class instance.</para>
		/// </param>
		public TElXMLKeyInfoAsymmetricData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
		}

		#region MetaClass class

		/// <summary>
		/// Base for the RSA and DSA factories, which derive from it rather than from the root
		/// MetaClass, so an asymmetric factory reference can still build either of them.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			internal static readonly new MetaClass instance = new MetaClass();

			public static new MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public override Type ActualType { get { return typeof(TElXMLKeyInfoAsymmetricData); } }

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoAsymmetricData(AOwnResources, Manager, Prov);
			}

			public override object @new(bool AOwnResources)
			{
				return new TElXMLKeyInfoAsymmetricData(AOwnResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// <para>The TElXMLKeyInfoRSAData class represents the &lt;RSAKeyValue&gt; element – an RSA public key.</para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoRSAData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Key object that LoadFromXML loads and Update reads from; SaveToXML never reads it.
		/// </summary>
		protected internal SBPublicKeyCrypto.TElRSAKeyMaterial FRSAKeyMaterial;

		/// <summary>
		/// Raw exponent bytes decoded from, or written to, the Exponent element; Update refreshes
		/// them from FRSAKeyMaterial.
		/// </summary>
		protected internal byte[] FExponent;

		/// <summary>
		/// Raw modulus bytes kept beside FExponent; together they are the only input SaveToXML
		/// uses.
		/// </summary>
		protected internal byte[] FModulus;

		/// <summary>
		/// Both arrays are reset before any check, so no values from an earlier load survive a
		/// failed call; the method then reads Modulus and Exponent under RSAKeyValue and loads them
		/// into FRSAKeyMaterial.
		/// </summary>
		protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element)
		{
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);

			if (Element == null)
				throw new SBXMLDefs.EElXMLError("No XML element available.");

			// Throws unless Element is a DOM element named KeyValue that has either the signature
			// namespace URI or the prefix ds; a ds:KeyValue bound to some other URI passes on the
			// prefix alone, while an unprefixed KeyValue in no namespace is rejected.
			if (!((Element is SBXMLCore.TElXMLDOMElement) && Element.LocalName == "KeyValue") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
				throw new SBXMLDefs.EElXMLError("Invalid XML element.");

			// A missing RSAKeyValue child is reported with its name in the message.
			SBXMLCore.TElXMLDOMElement RSAKeyValue = __Global.FindChildElementSig(Element as SBXMLCore.TElXMLDOMElement, "RSAKeyValue");
			if (RSAKeyValue == null)
				throw new SBXMLDefs.EElXMLError(String.Format("XML element '{0}' not found.", "RSAKeyValue"));

			// Each child must be a signature-namespace Modulus or Exponent element, a text node or
			// a comment; any other name, any element outside the namespace and any other node type
			// throws. A repeated Modulus or Exponent overwrites the earlier value.
			for (SBXMLCore.TElXMLDOMNode child = RSAKeyValue.FirstChild; child != null; child = child.NextSibling)
			{
				// XML signature namespace?
				if (child.NodeType == SBXMLCore.TXMLNodeType.ntElement && (child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || child.Prefix == "ds"))
				{
					if (child.LocalName == "Modulus")
						FModulus = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(child as SBXMLCore.TElXMLDOMElement));
					else
						if (child.LocalName == "Exponent")
						FExponent = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(child as SBXMLCore.TElXMLDOMElement));
					else
						throw new SBXMLDefs.EElXMLError("Invalid XML element.");
				}
				else
					if (child.NodeType != SBXMLCore.TXMLNodeType.ntText && child.NodeType != SBXMLCore.TXMLNodeType.ntComment)
					throw new SBXMLDefs.EElXMLError("Invalid XML element.");
			}

			// Both components must be present and non-empty, so a KeyValue carrying only a Modulus
			// is rejected here.
			if (FModulus == null || FModulus.Length <= 0 || FExponent == null || FExponent.Length <= 0)
				throw new SBXMLDefs.EElXMLError("Invalid XML element.");

			byte[] PubKey = null;
			int I = 0;

			SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref PubKey, ref I, false);
			SBUtils.__Global.SetLength(ref PubKey, I);

			// The second call encodes into the sized buffer, and its false result becomes a
			// public-key error rather than an XML error.
			if (!SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref PubKey, ref I, false))
				throw new SBPublicKeyCrypto.EElPublicKeyCryptoError("Invalid public key.");

			FRSAKeyMaterial.PEMEncode = false;
			FRSAKeyMaterial.LoadPublic(PubKey, 0, I);
		}

		/// <summary>
		/// Builds KeyValue, RSAKeyValue, Modulus and Exponent from FModulus and FExponent, not from
		/// FRSAKeyMaterial; this method itself appends Result nowhere in Document and leaves
		/// placement to the caller.
		/// </summary>
		protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(null)] SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLError("No XML document available.");

			// Unlike the DSA writer, no emptiness check follows, so both Modulus and Exponent
			// elements are always emitted.
			string Modulus = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FModulus));
			string Exponent = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FExponent));

			SBXMLCore.TElXMLDOMNode Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");

			SBXMLCore.TElXMLDOMElement Container, Element;

			Container = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "RSAKeyValue");
			// The Push of Result here is matched by the Pop below, which runs before Container is
			// appended to Result.
			if (Formatter != null)
				Formatter.Push(Result as SBXMLCore.TElXMLDOMElement);

			Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Modulus");
			// With a formatter the element, parent and text go to AppendElementWithText; without
			// one, the text is added and the element appended directly.
			if (Formatter != null)
				Formatter.AppendElementWithText(Container, Element, Modulus, 1);
			else
			{
				__Global.AddTextToXMLElement(Modulus, Element);
				Container.AppendChild(Element);
			}

			Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Exponent");
			if (Formatter != null)
				Formatter.AppendElementWithText(Container, Element, Exponent, 1);
			else
			{
				__Global.AddTextToXMLElement(Exponent, Element);
				Container.AppendChild(Element);
			}

			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement((Result as SBXMLCore.TElXMLDOMElement), Container);
			}
			else
				Result.AppendChild(Container);

			return Result;
		}

		/// <summary>
		/// Creates key material with no provider; the arrays stay null until LoadFromXML or Update
		/// assigns them.
		/// </summary>
		public TElXMLKeyInfoRSAData(bool OwnResources) : base(OwnResources)
		{
			FRSAKeyMaterial = new SBPublicKeyCrypto.TElRSAKeyMaterial();
		}

		public TElXMLKeyInfoRSAData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FRSAKeyMaterial = new SBPublicKeyCrypto.TElRSAKeyMaterial(Manager, Prov);
		}

		/// <summary>
		/// Frees the RSA key material on the first call only, using the same object-local pattern
		/// as the other holders.
		/// </summary>
		public override void Dispose()
		{
			if (!FDisposed)
			{
				base.Dispose();
				object tmpRSAKeyMaterial = FRSAKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmpRSAKeyMaterial);
				FRSAKeyMaterial = (SBPublicKeyCrypto.TElRSAKeyMaterial)tmpRSAKeyMaterial;
			}
		}

		/// <summary>
		/// <para>Updates RSA key material in XML Element. Use this method to update the RSA key value and the element's internal type.</para>
		/// </summary>
		/// <remarks>
		/// 	<para>The RSA key must have public exponent and modulus for key update to succeed.</para>
		/// </remarks>
		public void Update()
		{
			// Copies the public modulus and exponent out of FRSAKeyMaterial; if either read
			// throws, both arrays are reset and the exception rethrown, so this call never leaves
			// one new and one old value.
			try
			{
				FModulus = SBUtils.__Global.Copy(FRSAKeyMaterial.PublicModulus);
				FExponent = SBUtils.__Global.Copy(FRSAKeyMaterial.PublicExponent);
			}
			catch
			{
				SBUtils.__Global.SetLength(ref FModulus, 0);
				SBUtils.__Global.SetLength(ref FExponent, 0);
				throw;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoRSAData.MetaClass.instance;
		}

		/// <summary>
		/// <para>The cached RSA key as a TElRSAKeyMaterial object.</para>
		/// </summary>
		public SBPublicKeyCrypto.TElRSAKeyMaterial RSAKeyMaterial
		{
			// Returns the live object, not a copy; changes made through it reach the arrays, and
			// therefore the XML, only after Update.
			get
			{
				return FRSAKeyMaterial;
			}
		}

		/// <summary>
		/// <para> Returns the RSA exponent.</para>
		/// </summary>
		public byte[] Exponent
		{
			// Returns the stored array itself, so writing into it changes what SaveToXML emits.
			get
			{
				return FExponent;
			}
		}

		/// <summary>
		/// <para>Returns the RSA modulus.</para>
		/// </summary>
		public byte[] Modulus
		{
			// Also the stored array rather than a copy.
			get
			{
				return FModulus;
			}
		}

		#region MetaClass class

		/// <summary>
		/// Derives from the asymmetric factory, so a TElXMLKeyInfoAsymmetricData.MetaClass
		/// reference can still create RSA items.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly new MetaClass instance = new MetaClass();

			public static new MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public override Type ActualType { get { return typeof(TElXMLKeyInfoRSAData); } }

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoRSAData(AOwnResources, Manager, Prov);
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoRSAData(OwnResources);
			}
		}
		#endregion
	}

	/// <summary>
	/// <para>Represents the &lt;DSAKeyValue&gt; element – a DSA public key.</para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLKeyInfoDSAData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Imported into by LoadFromXML only when P, Q, G and Y are all present, and read by
		/// Update.
		/// </summary>
		protected internal SBPublicKeyCrypto.TElDSAKeyMaterial FDSAKeyMaterial;

		/// <summary>
		/// Seed, PgenCounter and J only travel between the XML and these arrays; none of them is
		/// passed to FDSAKeyMaterial.
		/// </summary>
		protected internal byte[] FSeed;

		protected internal byte[] FPgenCounter;

		protected internal byte[] FG;

		protected internal byte[] FY;

		protected internal byte[] FP;

		protected internal byte[] FQ;

		/// <summary>
		/// Cleared by Update because the key material supplies no value for it.
		/// </summary>
		protected internal byte[] FJ;

		/// <summary>
		/// All seven arrays are reset first, then filled from the DSAKeyValue child of a
		/// ds:KeyValue element; Y is mandatory, and P, Q and G reach the key material only as a
		/// complete set.
		/// </summary>
		protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element)
		{
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);

			if (Element == null)
				throw new SBXMLDefs.EElXMLError("No XML element available.");

			// Same acceptance rule as the RSA reader: an element named KeyValue with the signature
			// namespace URI or the ds prefix.
			if (!((Element is SBXMLCore.TElXMLDOMElement) && Element.LocalName == "KeyValue") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
				throw new SBXMLDefs.EElXMLError("Invalid XML element.");

			SBXMLCore.TElXMLDOMElement DSAKeyValue = __Global.FindChildElementSig(Element as SBXMLCore.TElXMLDOMElement, "DSAKeyValue");
			if (DSAKeyValue == null)
				throw new SBXMLDefs.EElXMLError(String.Format("XML element '{0}' not found.", "DSAKeyValue"));

			// Allowed children are the seven named components, text nodes and comments; anything
			// else throws, and a repeated name overwrites the earlier array.
			for (SBXMLCore.TElXMLDOMNode child = DSAKeyValue.FirstChild; child != null; child = child.NextSibling)
			{
				// XML signature namespace?
				if (child.NodeType == SBXMLCore.TXMLNodeType.ntElement && (child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || child.Prefix == "ds"))
				{
					byte[] Buffer;
					// The text is decoded before the name is checked, so an unknown element's
					// content is still decoded before the throw below.
					Buffer = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(child as SBXMLCore.TElXMLDOMElement));

					if (child.LocalName == "P")
						FP = Buffer;
					else
						if (child.LocalName == "Q")
						FQ = Buffer;
					else
							if (child.LocalName == "G")
						FG = Buffer;
					else
								if (child.LocalName == "Y")
						FY = Buffer;
					else
									if (child.LocalName == "J")
						FJ = Buffer;
					else
										if (child.LocalName == "Seed")
						FSeed = Buffer;
					else
											if (child.LocalName == "PgenCounter")
						FPgenCounter = Buffer;
					else
						throw new SBXMLDefs.EElXMLError("Invalid XML element.");
				}
				else
					if (child.NodeType != SBXMLCore.TXMLNodeType.ntText && child.NodeType != SBXMLCore.TXMLNodeType.ntComment)
					throw new SBXMLDefs.EElXMLError("Invalid XML element.");
			}

			// Y alone decides validity: a DSAKeyValue holding only Y returns normally with FP, FQ
			// and FG empty and FDSAKeyMaterial untouched, while one with P, Q and G but no Y
			// throws.
			if (FY == null || FY.Length <= 0)
				throw new SBXMLDefs.EElXMLError("Invalid XML element.");
			else if (FP == null || FP.Length <= 0 || FQ == null || FQ.Length <= 0 || FG == null || FG.Length <= 0)
				return;

			// Only P, Q, G and Y reach the key material, each passed whole from offset 0.
			FDSAKeyMaterial.ImportPublicKey(
				FP, 0, FP.Length,
				FQ, 0, FQ.Length,
				FG, 0, FG.Length,
				FY, 0, FY.Length);
		}


		/// <summary>
		/// Writes the components in the order P, Q, G, Y, J, Seed, PgenCounter, skipping any whose
		/// Base64 text is null or empty; like the RSA writer it reads the arrays, not
		/// FDSAKeyMaterial.
		/// </summary>
		protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(null)] SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLError("No XML document available.");

			// All seven strings are computed up front; the checks below decide which of them
			// become elements.
			string P = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FP));
			string Q = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FQ));
			string G = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FG));
			string Y = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FY));
			string J = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FJ));
			string Seed = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FSeed));
			string PgenCounter = __Global.ConvertToBase64String(__Global.ToCryptoBinary(FPgenCounter));

			SBXMLCore.TElXMLDOMNode Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");

			SBXMLCore.TElXMLDOMElement Container, Element;

			Container = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DSAKeyValue");
			// Pushed before any component is added and popped only after the last one, before
			// Container is appended to Result.
			if (Formatter != null)
				Formatter.Push(Result as SBXMLCore.TElXMLDOMElement);

			// The same null-or-empty test guards each of the seven components, so the DSAKeyValue
			// keeps only the components that yield text.
			if (P != null && P.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "P");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, P, 1);
				else
				{
					__Global.AddTextToXMLElement(P, Element);
					Container.AppendChild(Element);
				}
			}

			if (Q != null && Q.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Q");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, Q, 1);
				else
				{
					__Global.AddTextToXMLElement(Q, Element);
					Container.AppendChild(Element);
				}
			}

			if (G != null && G.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "G");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, G, 1);
				else
				{
					__Global.AddTextToXMLElement(G, Element);
					Container.AppendChild(Element);
				}
			}

			if (Y != null && Y.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Y");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, Y, 1);
				else
				{
					__Global.AddTextToXMLElement(Y, Element);
					Container.AppendChild(Element);
				}
			}

			if (J != null && J.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "J");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, J, 1);
				else
				{
					__Global.AddTextToXMLElement(J, Element);
					Container.AppendChild(Element);
				}
			}

			if (Seed != null && Seed.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Seed");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, Seed, 1);
				else
				{
					__Global.AddTextToXMLElement(Seed, Element);
					Container.AppendChild(Element);
				}
			}

			if (PgenCounter != null && PgenCounter.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PgenCounter");
				if (Formatter != null)
					Formatter.AppendElementWithText(Container, Element, PgenCounter, 1);
				else
				{
					__Global.AddTextToXMLElement(PgenCounter, Element);
					Container.AppendChild(Element);
				}
			}

			// With a formatter, Pop ends the scope opened by Push and Container is appended
			// through the formatter; otherwise it is appended directly.
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement((Result as SBXMLCore.TElXMLDOMElement), Container);
			}
			else
				Result.AppendChild(Container);

			return Result;
		}

		/// <summary>
		/// Creates DSA key material with no provider; all seven arrays stay null until a load or
		/// Update.
		/// </summary>
		public TElXMLKeyInfoDSAData(bool OwnResources) : base(OwnResources)
		{
			FDSAKeyMaterial = new SBPublicKeyCrypto.TElDSAKeyMaterial();
		}

		public TElXMLKeyInfoDSAData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FDSAKeyMaterial = new SBPublicKeyCrypto.TElDSAKeyMaterial(Manager, Prov);
		}

		/// <summary>
		/// Frees the DSA key material on the first call only, after base.Dispose has set FDisposed.
		/// </summary>
		public override void Dispose()
		{
			if (!FDisposed)
			{
				base.Dispose();
				object tmpDSAKeyMaterial = FDSAKeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tmpDSAKeyMaterial);
				FDSAKeyMaterial = (SBPublicKeyCrypto.TElDSAKeyMaterial)tmpDSAKeyMaterial;
			}
		}

		/// <summary>
		/// <para>Updates DSA key material in XML element. Use this method to update the DSA key value and the element's internal type.</para>
		/// </summary>
		/// <remarks>
		/// 	<para>The DSA key must have P, Q and Y components for update to succeed.</para>
		/// </remarks>
		public void Update()
		{
			// J, Seed and PgenCounter are emptied first because FDSAKeyMaterial supplies only P,
			// Q, G and Y; without this, values from earlier loaded XML would be saved beside a
			// different key.
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);

			// If any of the four copies throws, all four arrays are reset and the exception
			// rethrown; the three extra arrays stay empty either way.
			try
			{
				FP = SBUtils.__Global.Copy(FDSAKeyMaterial.P);
				FQ = SBUtils.__Global.Copy(FDSAKeyMaterial.Q);
				FG = SBUtils.__Global.Copy(FDSAKeyMaterial.G);
				FY = SBUtils.__Global.Copy(FDSAKeyMaterial.Y);
			}
			catch
			{
				SBUtils.__Global.SetLength(ref FP, 0);
				SBUtils.__Global.SetLength(ref FQ, 0);
				SBUtils.__Global.SetLength(ref FG, 0);
				SBUtils.__Global.SetLength(ref FY, 0);
				throw;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoDSAData.MetaClass.instance;
		}

		/// <summary>
		/// <para>The cached DSA key as a TElDSAKeyMaterial object.</para>
		/// </summary>
		public SBPublicKeyCrypto.TElDSAKeyMaterial DSAKeyMaterial
		{
			// Returns the live key object; edits to it show up in P, Q, G and Y only after Update.
			get
			{
				return FDSAKeyMaterial;
			}
		}

		/// <summary>
		/// <para>Returns the DSA prime, which is a prime number of L bits</para>
		/// </summary>
		public byte[] P
		{
			// Returns the stored array, not a copy; the other component getters below do the same.
			get
			{
				return FP;
			}
		}

		/// <summary>
		/// <para>Returns the DSA subprime, which is a prime number of 160 bits</para>
		/// </summary>
		public byte[] Q
		{
			get
			{
				return FQ;
			}
		}

		/// <summary>
		/// <para>Returns the DSA base, which is the result of the computation  g = h^((p-1)/q) mod p, where g is less than p and  is greater than 1</para>
		/// </summary>
		public byte[] G
		{
			get
			{
				return FG;
			}
		}

		/// <summary>
		/// <para>Returns the DSA public key representing the result of the computation  y = g^x mod p, where x is the private key</para>
		/// </summary>
		public byte[] Y
		{
			get
			{
				return FY;
			}
		}

		/// <summary>
		/// <para>Returns the DSA cofactor, which is the result of the expression (p-1)/q</para>
		/// </summary>
		public byte[] J
		{
			get
			{
				return FJ;
			}
		}

		/// <summary>
		/// <para>Returns the DSA seed, which is used to generate the DSA values p and q according to the DSA standard.</para>
		/// </summary>
		public byte[] Seed
		{
			get
			{
				return FSeed;
			}
		}

		/// <summary>
		/// <para>Returns a unique non-negative integer that, with PgenSeed, is used to generate DSA values p and q according to the DSA standard.</para>
		/// </summary>
		public byte[] PgenCounter
		{
			get
			{
				return FPgenCounter;
			}
		}

		#region MetaClass class

		/// <summary>
		/// Derives from the asymmetric factory, so an asymmetric MetaClass reference can create DSA
		/// items as well.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly new MetaClass instance = new MetaClass();

			public static new MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base()
			{
			}

			public override Type ActualType { get { return typeof(TElXMLKeyInfoDSAData); } }

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoDSAData(AOwnResources, Manager, Prov);
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoDSAData(OwnResources);
			}
		}
		#endregion
	}
}
