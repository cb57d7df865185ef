namespace SBCMC
{
	public class __Global
	{
		/// <summary>The control attributes of RFC 5272 this unit knows, looked up by their OID.</summary>
		internal static readonly TElControlAttribute.MetaClass[] ControlAttributeClasses = new TElControlAttribute.MetaClass[] {
			TElAddExtensionsAttribute.MetaClass.Instance,
			TElAuthenticatedDataAttribute.MetaClass.Instance,
			TElBatchRequestsAttribute.MetaClass.Instance,
			TElBatchResponsesAttribute.MetaClass.Instance,
			TElCMCStatusInfoAttribute.MetaClass.Instance,
			TElCMCStatusInfoV2Attribute.MetaClass.Instance,
			TElConfirmCertAcceptanceAttribute.MetaClass.Instance,
			TElControlProcessedAttribute.MetaClass.Instance,
			TElDataReturnAttribute.MetaClass.Instance,
			TElDecryptedPopAttribute.MetaClass.Instance,
			TElEncryptedPopAttribute.MetaClass.Instance,
			TElGetCRLAttribute.MetaClass.Instance,
			TElGetCertificateAttribute.MetaClass.Instance,
			TElIdentificationAttribute.MetaClass.Instance,
			TElIdentityProofAttribute.MetaClass.Instance,
			TElIdentityProofV2Attribute.MetaClass.Instance,
			TElLraPopWitnessAttribute.MetaClass.Instance,
			TElPopLinkRandomAttribute.MetaClass.Instance,
			TElPopLinkWitnessAttribute.MetaClass.Instance,
			TElPopLinkWitnessV2Attribute.MetaClass.Instance,
			TElPublicationInformationAttribute.MetaClass.Instance,
			TElPublishTrustAnchorsAttribute.MetaClass.Instance,
			TElQueryPendingAttribute.MetaClass.Instance,
			TElRecipientNonceAttribute.MetaClass.Instance,
			TElRegistrationInformationAttribute.MetaClass.Instance,
			TElResponseInformationAttribute.MetaClass.Instance,
			TElRevocationRequestAttribute.MetaClass.Instance,
			TElSenderNonceAttribute.MetaClass.Instance,
			TElTransactionIdentifierAttribute.MetaClass.Instance,
		};

		/// <summary>A new control attribute of the class whose OID is given, or null for an unknown OID.</summary>
		public static TElControlAttribute CreateAttributeByOID(byte[] OID)
		{
			foreach (TElControlAttribute.MetaClass Cls in ControlAttributeClasses)
			{
				TElControlAttribute Attr = (TElControlAttribute)Cls.@new();
				if (SBUtils.__Global.CompareContent(Attr.OID, OID))
					return Attr;
				Attr.Free();
			}
			return null;
		}
			/// <summary>
		/// ReasonFlags (RFC 5280, 4.2.1.13) as a whole DER BIT STRING: named bit i of the list is
		/// bit (1 shl i) of Flags; trailing zero bits are left out.
		/// </summary>
		public static byte[] WriteReasonFlags(int Flags)
		{
			int Bits = 0;
			for (int i = 0; i < 16; i++)
				if ((Flags & (1 << i)) != 0)
					Bits = i + 1;
			byte[] Content = new byte[1 + (Bits + 7) / 8];
			Content[0] = (byte)((8 - Bits % 8) % 8);
			for (int i = 0; i < Bits; i++)
				if ((Flags & (1 << i)) != 0)
					Content[1 + i / 8] |= (byte)(0x80 >> (i % 8));
			return SBASN1.__Global.WritePrimitive(SBASN1.__Global.SB_ASN1_BITSTRING, Content);
		}

		/// <summary>The flags of a ReasonFlags BIT STRING's content (unused-bits octet first).</summary>
		public static int ReadReasonFlags(byte[] Content)
		{
			int Flags = 0;
			for (int i = 0; (Content != null) && (i < (Content.Length - 1) * 8) && (i < 16); i++)
				if ((Content[1 + i / 8] & (0x80 >> (i % 8))) != 0)
					Flags |= 1 << i;
			return Flags;
		}
	}
}
