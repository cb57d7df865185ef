/*
 * Writes an array of TPKCS11Attribute records in array order through the base dynamic-struct
 * writer; reading them back is not supported and throws EElPKCS11Error.
 */
using SBPKCS11Base;
using SBPKCS11Common;

namespace SBPKCS11Base
{
	public class TElAttributes : SBDynStruct.TElDynStruct
	{
		public TPKCS11Attribute[] Attribs;
		protected override void DoSerialize()
		{
			int i;
			// A null or empty Attribs gives -1, so nothing is written.
			int __end0 = (Attribs != null ? (Attribs.Length == 0 ? -1 : Attribs.Length - 1) : -1);
			i = 0;
			if (i <= __end0)
                do {
                        WriteStruct(Attribs[i]);
                        i++;
                } while (i != __end0+1);
		}
		
		protected override void DoDeserialize()
		{
			throw new EElPKCS11Error("Not implemented");
		}
		
		public TElAttributes(int Alignment, int PointerSize, int LongIntSize, TPKCS11Attribute[] Value) : base(Alignment, PointerSize, LongIntSize) {
			// Set after the base constructor runs, overriding whatever Alignment was passed.
			FAlignment = 1;
			Attribs = Value;
		}
		
		public override void Destroy()
		{
			base.Destroy();
		}
	}
}
