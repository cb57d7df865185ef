/*
 * Provides the runtime descriptor for the S/MIME message verifier: its static constructor creates
 * the shared Instance and then runs the verifier's static constructor, while the CreateInstance
 * overrides return a fresh verifier, either owned by the given component or standalone.
 */
namespace SBSMIMESignatures
{
	public partial class TElSMIMEMessageVerifier : SBMessages.TElMessageVerifier
	{
		[System.CLSCompliantAttribute(false)]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public partial class MetaTElSMIMEMessageVerifier : SBMessages.TElMessageVerifier.MetaTElMessageVerifier
		{
			public MetaTElSMIMEMessageVerifier() : base()
			{
				this.FInstanceTypeHandle = typeof(TElSMIMEMessageVerifier).TypeHandle;
				// The parent is the base message verifier's shared descriptor, not a new one.
				this.FClassParent = SBMessages.TElMessageVerifier.MetaTElMessageVerifier.Instance;
			}
			static MetaTElSMIMEMessageVerifier()
			{
				Instance = new TElSMIMEMessageVerifier.MetaTElSMIMEMessageVerifier();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageVerifier).TypeHandle);
			}
			/// <summary>
			/// The owner is handed straight to the verifier's owning constructor.
			/// </summary>
			public override object CreateInstance(System.ComponentModel.Component AOwner) => new TElSMIMEMessageVerifier(AOwner);
			public override object CreateInstance() => new TElSMIMEMessageVerifier();
		}
	}
}
