/*
 * Declares a decryption callback that can replace key data through its ref parameter.
 */
namespace SBXMLEnc
{
	public delegate bool TSBXMLDecryptKeyDataEvent(object Sender, SBXMLCore.TElXMLDOMElement EncryptedData, TElXMLDecryptor Decryptor, int PrevResult, ref SBXMLSec.TElXMLKeyInfoData KeyData);
}
