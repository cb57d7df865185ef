using System;
using System.Runtime.InteropServices;
using SBX509Ext;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBCryptoProv;
using SBPublicKeyCrypto;

namespace SBX509
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDHEncryptionParameters : TElEncryptionParameters
	{
		private const byte SB_ASN1_INTEGER = 2;

		internal byte[] FP;
		internal byte[] FQ;
		internal byte[] FG;
		internal byte[] FY;
		internal byte[] FX;

		private static int GetBufferLength(byte[] Buffer)
		{
			return (Buffer == null) ? 0 : Buffer.Length;
		}

		protected internal override void LoadPublicKey(TElASN1ConstrainedTag Tag)
		{
			if ((Tag.Count == 1) && Tag.GetField(0).CheckType(SB_ASN1_INTEGER, false))
				this.FY = ((TElASN1SimpleTag)(Tag.GetField(0))).Content;
			else
				throw new EElCertificateException("Invalid certificate data");
		}

		public override void Assign(TElEncryptionParameters Source)
		{
			base.Assign(Source);

			if(Source is TElDHEncryptionParameters)
			{
				SBUtils.__Global.SetLength(ref this.FP, GetBufferLength(((TElDHEncryptionParameters)Source).FP));
				if (GetBufferLength(FP) > 0)
				{
					SBUtils.__Global.Move(((TElDHEncryptionParameters)Source).FP, 0, this.FP, 0, GetBufferLength(FP));
				}
				
				SBUtils.__Global.SetLength(ref this.FQ, GetBufferLength(((TElDHEncryptionParameters)Source).FQ));
				if (GetBufferLength(FQ) > 0)
				{
					SBUtils.__Global.Move(((TElDHEncryptionParameters)Source).FQ, 0, this.FQ, 0, GetBufferLength(FQ));
				}
				
				SBUtils.__Global.SetLength(ref this.FG, GetBufferLength(((TElDHEncryptionParameters)Source).FG));
				if (GetBufferLength(FG) > 0)
				{
					SBUtils.__Global.Move(((TElDHEncryptionParameters)Source).FG, 0, this.FG, 0, GetBufferLength(FG));
				}

				SBUtils.__Global.SetLength(ref this.FY, GetBufferLength(((TElDHEncryptionParameters)Source).FY));
				if (GetBufferLength(FY) > 0)
				{
					SBUtils.__Global.Move(((TElDHEncryptionParameters)Source).FY, 0, this.FY, 0, GetBufferLength(FY));
				}

				SBUtils.__Global.SetLength(ref this.FX, GetBufferLength(((TElDHEncryptionParameters)Source).FX));
				if (GetBufferLength(FX) > 0)
				{
					SBUtils.__Global.Move(((TElDHEncryptionParameters)Source).FX, 0, this.FX, 0, GetBufferLength(FX));
				}
			}
		}

		public TElDHEncryptionParameters() : base()
		{
		}

        /// <summary>
        /// Returns or sets value of P parameter of DH key algorithm
        /// </summary>
        /// <remarks>
        /// <para>
        /// PublicKeyAlgorithm = alDH.
        /// </para>
        /// </remarks>
        public byte[] P
        {
            get
            {

                return this.FP;
                

            }
            set
            {

                this.FP = value;


            }
        }
        /// <summary>
        /// Returns or sets value of Q parameter of DH key algorithm 
        /// </summary>
        /// <remarks>
        /// <para>
        /// PublicKeyAlgorithm = alDH.
        /// </para>
        /// </remarks>
        public byte[] Q
        {
            get
            {

                return this.FQ;


            }
            set
            {

                this.FQ = value;


            }
        }
        /// <summary>
        /// Returns or sets value of G parameter of DH key algorithm 
        /// </summary>
        /// <remarks>
        /// PublicKeyAlgorithm = alDH.
        /// </remarks>
        public byte[] G
        {
            get
            {

                return this.FG;


            }
            set
            {

                this.FG = value;


            }
        }
        /// <summary>
        /// Returns or sets value of Y parameter of DH key algorithm 
        /// </summary>
        /// <remarks>
        /// <para>
        /// PublicKeyAlgorithm = alDH.
        /// </para>
        /// </remarks>
        public byte[] Y
        {
            get
            {

                return this.FY;


            }
            set
            {

                this.FY = value;


            }
        }
        /// <summary>
        /// Returns or sets value of X parameter of DH key algorithm 
        /// </summary>
        /// <remarks>
        /// <para>
        /// PublicKeyAlgorithm = alDH.
        /// </para>
        /// </remarks>
        public byte[] X
        {
            get
            {

                return this.FX;


            }
            set
            {

                this.FX = value;


            }
        }
	}
}
