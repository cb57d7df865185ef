/*
 * Holds X.509 extension data classes. A Netscape server name is a Netscape string type with
 * nothing of its own. A distribution point holds two general-name lists, a name and a CRL issuer,
 * created with the object and exposed by reference, along with settable reason flags and an
 * Included mask.
 */
namespace SBX509Ext {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public partial class TElNetscapeServerName : TElNetscapeString {
        public TElNetscapeServerName() {
        }
    }
    /// <summary>
    /// The two name lists live as long as the object and can only be filled, not replaced.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElDistributionPoint : System.MarshalByRefObject {
        protected internal TElGeneralNames FName;
        protected internal TElGeneralNames FCRLIssuer;
        protected internal int FReasonFlags;
        protected internal short FIncluded;
        public TElDistributionPoint() {
            FName = new TElGeneralNames();
            FCRLIssuer = new TElGeneralNames();
            // The defaults of 1919 for the reason flags and 7 for Included are set here and are
            // overwritten through the properties.
            FReasonFlags = 1919;
            FIncluded = 7;
        }
        public TElGeneralNames Name {
            get {
                return FName;
            }
        }
        public int ReasonFlags {
            get {
                return FReasonFlags;
            }
            set {
                FReasonFlags = value;
            }
        }
        public TElGeneralNames CRLIssuer {
            get {
                return FCRLIssuer;
            }
        }
        public short Included {
            get {
                return FIncluded;
            }
            set {
                FIncluded = value;
            }
        }
    }
}
