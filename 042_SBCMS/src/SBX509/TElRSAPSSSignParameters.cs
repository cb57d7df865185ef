/*
 * Adds RSA-PSS signing settings, kept as plain integers, to the RSA key parameters. The
 * constructor sets fixed defaults, and Assign copies the settings only from another PSS object.
 */
namespace SBX509
{
	public class TElRSAPSSSignParameters : TElRSAEncryptionParameters
	{
		internal int FSaltSize;
		internal int FHashAlgorithm;
		internal int FTrailerField;
		internal int FMGF;
		internal int FMGFHashAlgorithm;

		/// <summary>
		/// The hash and the mask-generation hash start with the same constant. The setters accept
		/// any value without checks.
		/// </summary>
		public TElRSAPSSSignParameters()
		{
			FSaltSize = 20;
			FHashAlgorithm = 0x7101;
			FTrailerField = 1;
			FMGF = 0x201;
			FMGFHashAlgorithm = 0x7101;
		}

		/// <summary>
		/// The base copies the key arrays. The five settings are copied only when Source is also a
		/// PSS object; otherwise they keep their current values.
		/// </summary>
		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);
			if (Source is TElRSAPSSSignParameters)
			{
				FSaltSize = ((TElRSAPSSSignParameters)Source).FSaltSize;
				FHashAlgorithm = ((TElRSAPSSSignParameters)Source).FHashAlgorithm;
				FTrailerField = ((TElRSAPSSSignParameters)Source).FTrailerField;
				FMGF = ((TElRSAPSSSignParameters)Source).FMGF;
				FMGFHashAlgorithm = ((TElRSAPSSSignParameters)Source).FMGFHashAlgorithm;
			}			
		}

		public int HashAlgorithm
		{
			get {
				return FHashAlgorithm;
			}
			set {
				FHashAlgorithm = value;
			}
		}

		public int SaltSize
		{
			get {
				return FSaltSize;
			}
			set {
				FSaltSize = value;
			}
		}

		public int TrailerField
		{
			get {
				return FTrailerField;
			}
			set {
				FTrailerField = value;
			}
		}

		public int MGF { get {
			return FMGF;
		} set {
			FMGF = value;
		} }

		public int MGFHashAlgorithm { get {
			return FMGFHashAlgorithm;
		} set {
			FMGFHashAlgorithm = value;
		} }
	}
}
