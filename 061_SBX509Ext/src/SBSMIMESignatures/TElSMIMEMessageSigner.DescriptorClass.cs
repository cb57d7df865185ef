/*
 * Describes the S/MIME message signer type at runtime: one shared descriptor records the signer's
 * type handle and its parent descriptor, and builds new signers either with or without an owning
 * component.
 */
namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageSigner : SBMessages.TElMessageSigner
	{
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElSMIMEMessageSigner : SBMessages.TElMessageSigner.MetaTElMessageSigner
		{
			public MetaTElSMIMEMessageSigner() : base()
			{
				this.FInstanceTypeHandle = typeof(TElSMIMEMessageSigner).TypeHandle;
				// Chains this descriptor to the shared descriptor of the base message signer.
				this.FClassParent = SBMessages.TElMessageSigner.MetaTElMessageSigner.Instance;
			}
			static MetaTElSMIMEMessageSigner()
			{
				Instance = new TElSMIMEMessageSigner.MetaTElSMIMEMessageSigner();
				// The signer's own static constructor is forced to run only after the shared
				// Instance has been assigned.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageSigner).TypeHandle);
			}
			public override object CreateInstance(System.ComponentModel.Component AOwner) => new TElSMIMEMessageSigner(AOwner);
			public override object CreateInstance() => new TElSMIMEMessageSigner();
		}
	}
}
