/*
 * Abstract base for key encryptors attached to an agile encryption handler: subclasses encrypt and
 * decrypt the document key and convert to and from an XML key encryptor, while the base keeps the
 * handler and two user-info flags, both false after construction.
 */
using System.Security.Cryptography;
using System.Xml.Schema;

using SBUtils;
using SBOfficeXMLCore;

namespace SBOfficeSecurity
{
public abstract class TElOfficeOpenXMLKeyEncryptor : TSBDisposableBase 
{
	protected internal TElOfficeOpenXMLAgileEncryptionHandler FHandler;
	protected internal bool FUserInfoValid;
	protected internal bool FUserInfoChecked;
	protected internal abstract void EncryptEncryptionKey(byte[] Key);
	
	protected internal abstract byte[] DecryptEncryptionKey();
	
	protected internal abstract TElOfficeXMLKeyEncryptor CreateXMLKeyEncryptor();
	
	protected internal abstract void LoadFromXMLKeyEncryptor(TElOfficeXMLKeyEncryptor KeyEncryptor);
	
	public TElOfficeOpenXMLKeyEncryptor() : this((TElOfficeOpenXMLAgileEncryptionHandler)null) {}
	

	public TElOfficeOpenXMLKeyEncryptor(TElOfficeOpenXMLAgileEncryptionHandler Handler) : base()
	{
		this.FHandler = Handler;
		FUserInfoValid = false;
		FUserInfoChecked = false;
	}
	
	public override void Destroy ()
	{
		// Drops the handler reference before the base teardown runs.
		FHandler = null;
		base.Destroy();
	}
}

} //namespace
