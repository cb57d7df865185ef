/*
 * Models a SAML 2.0 ManageNameIDResponse, which only sets the element name and otherwise uses the
 * base status-response behavior.
 */
namespace SBXMLSAMLProtocol {
    //
    //Used to make <ManageNameIDResponse> message.
    //
    public class TElSAMLManageNameIDResponseElement : TElSAMLStatusResponseType {
        public TElSAMLManageNameIDResponseElement() {
            FElementName = "ManageNameIDResponse";
        }
        
        public override void  Destroy() {
            base.Destroy();
        }
    }
}
