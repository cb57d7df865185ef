/*
 * Declares an internal certificate subclass that adds no behaviour of its own. It comes with a
 * singleton metaclass that reports the subclass as its actual type and creates new instances, with
 * or without an owner component.
 */
namespace SBMessages {
using System;
using SBASN1;
using SBASN1Tree;
using System.ComponentModel;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal class TElFakedX509Certificate: SBX509.TElX509Certificate
{
	public override SBX509.TElX509Certificate.MetaClass GetMetaClass()
	{
		return SBMessages.TElFakedX509Certificate.MetaClass.instance;
	}
	public TElFakedX509Certificate(System.ComponentModel.Component Owner) : base(Owner)
	{
	}
	public TElFakedX509Certificate()
	{
	}
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class MetaClass: SBX509.TElX509Certificate.MetaClass
	{
		/// <summary>
		/// Built once by the static constructor, so Instance and GetMetaClass always return this
		/// same object.
		/// </summary>
		internal static readonly MetaClass instance;
		protected internal MetaClass()
		{
		}
		public static MetaClass Instance
		{
			get
			{
				return SBMessages.TElFakedX509Certificate.MetaClass.instance;
			}
		}
		static MetaClass()
		{
			instance = new SBMessages.TElFakedX509Certificate.MetaClass();
		}
		public override Type ActualType
		{
			get
			{
				return typeof(SBMessages.TElFakedX509Certificate);
			}
		}
		
		public object @new()
		{
			return new SBMessages.TElFakedX509Certificate();
		}
		
		public object @new(System.ComponentModel.Component Owner)
		{
			return new SBMessages.TElFakedX509Certificate(Owner);
		}
	}
}
}
