/*
 * Holds one certificate policy entry: the policy identifier bytes, a CPS URI string and a user
 * notice object that the constructor creates.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBASN1;
using SBUtils;
using SBASN1Tree;

namespace SBX509Ext
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElSinglePolicyInformation : MarshalByRefObject
	{
		protected internal byte[] FPolicyIdentifier;

		protected internal string FCPSURI;

		protected internal TElUserNotice FUserNotice;

		/// <summary>
		/// The policy information holds no resource of its own to release.
		/// </summary>
		public void Dispose()
		{
		}

		public TElSinglePolicyInformation() : base()
		{
			FUserNotice = new TElUserNotice();
		}

		public byte[] PolicyIdentifier
		{
			get
			{
				return FPolicyIdentifier;
			}
			set
			{
				FPolicyIdentifier = value;
			}
		}

		public string CPSURI
		{
			get
			{
				return FCPSURI;
			}
			set
			{
				FCPSURI = value;
			}
		}

		/// <summary>
		/// Has no setter, so callers edit the notice object created in the constructor.
		/// </summary>
		public TElUserNotice UserNotice
		{
			get
			{
				return FUserNotice;
			}
		}
	}

	
}
