using System;
using SBXMLCore;

namespace SBOfficeXMLCore
{
	/// <summary>
	/// Base of the package XML models: an element that remembers whether it changed since it was
	/// loaded or written.
	/// </summary>
	public abstract class TElOfficeOpenXMLElement : TElXMLCustomElement
	{
		protected bool FModified;

		protected virtual bool GetIsModified()
		{
			return FModified;
		}

		protected virtual void SetIsModified(bool Value)
		{
			FModified = Value;
		}

		public override void Clear()
		{
			base.Clear();
			FModified = false;
		}

		public bool IsModified
		{
			get { return GetIsModified(); }
			set { SetIsModified(value); }
		}
	}
}
