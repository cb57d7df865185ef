/*
 * Declares metadata enums for key use, root element kind and contact type, and a delegate whose
 * ref Stop parameter a handler can set when offered an entity descriptor.
 */
namespace SBXMLSAMLMetadata
{
	public enum TSBSAMLKeyUse
	{
		skuNone,
		skuEncryption,
		skuSigning
	}

	public enum TSBSAMLMetaRootElementType
	{
		mretUnknown,
		mretSingleEntity,
		mretMultipleEntities
	}

	public enum TSBSAMLContactType
	{
		sctTechnical,
		sctSupport,
		sctAdministrative,
		sctBilling,
		sctOther
	}

	public delegate void TSBSAMLChooseMetadataDescriptorEvent(object Sender, TElSAMLEntityDescriptorElement Descriptor, ref bool Stop);
}
