using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.UI.Properties;
using Microsoft.Win32;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Classes;

/// <summary>
/// Adds display icons, a usage rank read from the registry and a sort key to the API certificate
/// data.
/// </summary>
internal class CertificateInfo : API.Classes.CertificateInfo
{
	[Display(Name = "Stan")]
	public Image StatusIcon => GetStatusIcon();

	[Display(Name = "Klucz prywatny")]
	public Image PrivateKeyIcon => GetPrivateIcon();

	[Display(AutoGenerateField = false)]
	[Browsable(false)]
	public string Order => GetOrder();

	[Browsable(false)]
	[Display(AutoGenerateField = false)]
	public uint Rank { get; private set; }

	public CertificateInfo(X509Certificate2 certificate, RegistryKey settingKey)
		: base(certificate)
	{
		Rank = GetRanking(settingKey, certificate);
	}

	/// <summary>
	/// Counts are kept per certificate serial number under the CertificateRanking subkey; with no
	/// setting key, or no stored value, the rank is 0.
	/// </summary>
	public static uint GetRanking(RegistryKey settingKey, X509Certificate2 certificate)
	{
		uint result;
		if (settingKey != null)
		{
			using RegistryKey registryKey = settingKey.CreateSubKey("CertificateRanking", writable: true);
			result = Convert.ToUInt32(registryKey.GetValue(certificate.SerialNumber, (object)0));
		}
		else
		{
			result = 0u;
		}
		return result;
	}

	/// <summary>
	/// Increments the stored use count by one; the value is read back as an int, so it is expected
	/// to have been written by this method.
	/// </summary>
	public static void UpdateRanking(RegistryKey settingKey, X509Certificate2 certificate)
	{
		if (settingKey != null)
		{
			using RegistryKey registryKey = settingKey.CreateSubKey("CertificateRanking", writable: true);
			registryKey.SetValue(certificate.SerialNumber, (int)registryKey.GetValue(certificate.SerialNumber, (object)0) + 1);
		}
	}

	/// <summary>
	/// Checks run from most to least serious: not ForSigning first, then ExpireSoon, then
	/// Expired (037's flags), so only the first matching state decides the icon.
	/// </summary>
	private Image GetStatusIcon()
	{
		try
		{
			if (!base.Flags.HasFlag(CertificateFlags.ForSigning))
			{
				return Resources.certificate_business_remove;
			}
			if (base.Flags.HasFlag(CertificateFlags.ExpireSoon))
			{
				return Resources.certificate_business_warning;
			}
			if (base.Flags.HasFlag(CertificateFlags.Expired))
			{
				return Resources.certificate_business_time;
			}
			return Resources.certificate_business_ok;
		}
		catch (Exception)
		{
			return Resources.certificate_business_error;
		}
	}

	private Image GetPrivateIcon()
	{
		if (!base.Certificate.HasPrivateKey)
		{
			return Resources.key_error;
		}
		return Resources.key_ok;
	}

	/// <summary>
	/// Sort key for ascending string order: signing certificates ("A") before others ("B"),
	/// then higher rank first because uint.MaxValue - Rank shrinks as Rank grows (rank 5 gives
	/// FFFFFFFA, rank 0 gives FFFFFFFF), then holder name, then later expiry first. The hex parts
	/// are not zero-padded, so string order matches numeric order only when they have the same
	/// length.
	/// </summary>
	private string GetOrder()
	{
		return (base.Flags.HasFlag(CertificateFlags.ForSigning) ? "A" : "B") + (uint.MaxValue - Rank).ToString("X") + base.ForWho.ToUpper() + (long.MaxValue - base.ValidTo.ToBinary()).ToString("X");
	}
}
