/*
 * Ties the Rabbit stream-cipher algorithm ID 28705 to the generic symmetric cipher base, which
 * does all of the actual work through a crypto provider. Each constructor forwards to the base
 * constructor with the same parameter shape. The mode-and-provider constructor is the exception:
 * it lets the base run first and then overwrites the FAlgID the base assigned. A nested MetaClass
 * singleton, returned by GetMetaClass, builds this class through the same four constructor shapes.
 * Code that holds only a metaclass reference therefore gets a Rabbit object.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;
using SBSymmetricCrypto;

namespace SBSymmetricCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElRabbitSymmetricCrypto : TElSymmetricCrypto
	{
		public TElRabbitSymmetricCrypto ()
			: base(28705 /* SB_ALGORITHM_STRMCNR_RABBIT */, TSBSymmetricCryptoMode.cmDefault, null)
		{ }

		public TElRabbitSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) 
			: base(AlgID, Mode, CryptoProvider)
		{ }

		public TElRabbitSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) 
			: base(AlgOID, Mode, CryptoProvider)
		{ }

		public TElRabbitSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) 
			: base(Mode, CryptoProvider)
		{
			// By this point the base constructor has already run its stream-cipher check and set
			// FAlgID and an empty FAlgOID. Replacing FAlgID here makes later provider lookups take
			// the numeric-ID branch with Rabbit's ID.
			FAlgID = 28705 /* SB_ALGORITHM_STRMCNR_RABBIT */;
		}

		#region MetaClass
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
		
			internal static readonly new MetaClass instance;

			
			protected internal MetaClass() {}
			
			public new static MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}


			
			static MetaClass()
			{
				instance = new MetaClass();
			}

			public override object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRabbitSymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, 
				[DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRabbitSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			public override object @new(int AlgID, 
				[DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, 
				[DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRabbitSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			public override object @new()
			{
				return new TElRabbitSymmetricCrypto();
			}
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElRabbitSymmetricCrypto);
				}
			}
		}
		#endregion

		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
	}
}
