/*
 * Owns a SignerCore built from either file names or streams. Sign opens the system certificate
 * picker over the current user's personal store and passes the single chosen certificate to the
 * core. If nothing is chosen, Sign returns false without reaching the core.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.QualifiedSignature.Classes;

public class SignerProcess : IDisposable
{
	private bool isDisposed;

	/// <summary>
	/// Set in both constructors, so it is non-null after construction. Disposing this object
	/// disposes it.
	/// </summary>
	public readonly SignerCore signerCore;

	public SignerProcess(Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Nieznany)
	{
		signerCore = new SignerCore(parameters, fileNameToSign, fileNameSigned, contentType);
	}

	public SignerProcess(Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany)
	{
		signerCore = new SignerCore(parameters, streamToSign, streamSigned, attachmentFileName, contentType);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// This guard makes repeated Dispose calls harmless, so the core is disposed at most once.
		if (isDisposed)
		{
			return;
		}
		if (disposing)
		{
			signerCore.Dispose();
		}
		isDisposed = true;
	}

	private X509Certificate2 SelectCertificate()
	{
		using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
		// Read-only access is enough because the store is only listed for selection.
		store.Open(OpenFlags.ReadOnly);
		X509Certificate2Collection x509Certificate2Collection = X509Certificate2UI.SelectFromCollection(store.Certificates, "Wybór podpisu kwalifikowanego", "Wybierz certyfikat aby podpisać nim plik/dokument", X509SelectionFlag.SingleSelection);
		// Because the picker allows a single selection, a cancelled or empty choice gives zero
		// items and null.
		if (x509Certificate2Collection.Count == 1)
		{
			return x509Certificate2Collection[0];
		}
		return null;
	}

	public bool Sign()
	{
		X509Certificate2 x509Certificate = SelectCertificate();
		if (x509Certificate == null)
		{
			// No certificate means the user cancelled, reported as false rather than as an error.
			return false;
		}
		return signerCore.Sign(x509Certificate);
	}
}
