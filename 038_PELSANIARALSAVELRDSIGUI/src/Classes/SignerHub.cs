/*
 * Sends a signing request to one of three modal signer forms, chosen by the sign type, and returns
 * true only when that form closes with OK. One overload passes file names and the other passes
 * streams with an attachment file name. Both clear the session output of the parameters first.
 * Both hand every form the same shared settings key, and both unwrap TargetInvocationException so
 * callers receive the inner error.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using PELSANIA.RALSAVEL.RD.Base;
using System.IO;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms;
using PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Classes;

public static class SignerHub
{
	/// <summary>
	/// Opened once, when the class is first used, and shared by every form and every later call.
	/// </summary>
	private static readonly RegistryKey settingKey = RALSAVELRegistry.CurrentUser.Key(ComponentCodeId.oprp, Array.Empty<string>());

	public static bool Sign(IWin32Window owner, SignType signType, Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Nieznany)
	{
		try
		{
			// Cleared before the switch, so output from an earlier call is gone even when the type
			// is unsupported and false is returned.
			parameters.ClearSessionOutput();
			switch (signType)
			{
			case SignType.PodpisKwalifikowany:
			{
				QualifiedSignature.Forms.SignerForm signerForm = new QualifiedSignature.Forms.SignerForm(settingKey, parameters, fileNameToSign, fileNameSigned, contentType);
				try
				{
					return signerForm.ShowDialog(owner) == DialogResult.OK;
				}
				finally
				{
					// Disposing in finally releases the form even if ShowDialog throws, which
					// matches the using blocks of the other two branches.
					signerForm?.Dispose();
				}
			}
			case SignType.ProfilZaufany:
			{
				using (PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms.SignerForm signerForm2 = new PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms.SignerForm(settingKey, parameters, fileNameToSign, fileNameSigned, contentType))
				{
					return signerForm2.ShowDialog(owner) == DialogResult.OK;
				}
			}
			case SignType.DaneAutoryzujace:
			{
				using (PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms.SignerForm signerForm3 = new PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms.SignerForm(settingKey, parameters, fileNameToSign, fileNameSigned, contentType))
				{
					return signerForm3.ShowDialog(owner) == DialogResult.OK;
				}
			}
			// Any other SignType value shows no dialog and returns false, with the session output
			// already cleared.
			default:
				return false;
			}
		}
		catch (TargetInvocationException ex)
		{
			// A TargetInvocationException here comes from reflection inside the forms, and its
			// inner exception is the real error. Rethrowing that inner exception lets
			// Unmanaged.ExceptionToReturnCode map the actual exception type to a code.
			if (ex.InnerException != null)
			{
				throw ex.InnerException;
			}
			// If there is no inner exception, the wrapper itself propagates unchanged.
			throw;
		}
	}

	/// <summary>
	/// The dispatch matches the file overload, but the forms read from streamToSign and write into
	/// streamSigned. The caller owns both streams.
	/// </summary>
	public static bool Sign(IWin32Window owner, SignType signType, Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany)
	{
		try
		{
			parameters.ClearSessionOutput();
			switch (signType)
			{
			case SignType.PodpisKwalifikowany:
			{
				QualifiedSignature.Forms.SignerForm signerForm = new QualifiedSignature.Forms.SignerForm(settingKey, parameters, streamToSign, streamSigned, attachmentFileName, contentType);
				try
				{
					return signerForm.ShowDialog(owner) == DialogResult.OK;
				}
				finally
				{
					signerForm?.Dispose();
				}
			}
			case SignType.ProfilZaufany:
			{
				using (PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms.SignerForm signerForm2 = new PELSANIA.RALSAVEL.RD.SIG.UI.TrustedProfile.Forms.SignerForm(settingKey, parameters, streamToSign, streamSigned, attachmentFileName, contentType))
				{
					return signerForm2.ShowDialog(owner) == DialogResult.OK;
				}
			}
			case SignType.DaneAutoryzujace:
			{
				using (PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms.SignerForm signerForm3 = new PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms.SignerForm(settingKey, parameters, streamToSign, streamSigned, attachmentFileName, contentType))
				{
					return signerForm3.ShowDialog(owner) == DialogResult.OK;
				}
			}
			default:
				return false;
			}
		}
		catch (TargetInvocationException ex)
		{
			if (ex.InnerException != null)
			{
				throw ex.InnerException;
			}
			throw;
		}
	}
}
