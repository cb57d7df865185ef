/*
 * Models one name constraint: a base general name that the object creates and owns, plus Minimum
 * and Maximum values stored as given, with no range check.
 */
using System;
using System.Runtime.InteropServices;
namespace SBX509Ext
{
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElNameConstraint : System.MarshalByRefObject
	{
		protected internal TElGeneralName FBase;
		protected internal int FMinimum;
		protected internal int FMaximum;
		
		/// <summary>
		/// Releases the base name of the constraint.
		/// </summary>
		public void Dispose()
		{
			if (FBase != null)
				FBase.Dispose();
		}

		public TElNameConstraint() : base()
		{
			FBase = new TElGeneralName();
		}
		
		public TElGeneralName Base
		{ get { return FBase; } }
		
		public int Minimum
		{
			get { return FMinimum; }
			set { FMinimum = (int) value; }
		}
		
		public int Maximum
		{
			get { return FMaximum; }
			set { FMaximum = (int) value; }
		}
	}
}
