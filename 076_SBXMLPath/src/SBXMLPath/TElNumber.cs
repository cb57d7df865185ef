/*
 * Stores an XPath number as unsigned decimal digit strings for the integer and fraction parts,
 * plus a sign flag and a NaN flag. SetReal splits a double into these fields, and GetReal and
 * GetInteger rebuild a value from them.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;



namespace SBXMLPath
{
	/// <summary>
	/// Class intended to represent the xpath Number value.
	/// </summary>
	public class TElNumber : TSBDisposableBase
	{
		
		internal string m_sInt;

		internal string m_sFraction;

		internal bool m_bIsNaN;
		
		internal bool m_bIsNegatif;
		
		public TElNumber() : 
			base()
		{
			this.m_sInt = SBXMLDefs.__Global.EmptyXMLString;
			this.m_sFraction = SBXMLDefs.__Global.EmptyXMLString;
			this.m_bIsNaN = true;
			this.m_bIsNegatif = false;
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseString(ref this.m_sInt);
			SBUtils.__Global.ReleaseString(ref this.m_sFraction);
			base.Destroy();
		}

		public bool IsNaN()
		{
			return m_bIsNaN;
		}

		public bool IsInteger()
		{
			return ((__Global.ElLength(this.m_sFraction) == 0) || (this.m_sFraction == "0")) ? (true) : (false);
		}

		public int GetInteger()
		{
			int Result;
			if (__Global.ElLength(this.m_sInt) > 0)
			{
				Result = SBStrUtils.__Global.StrToInt(this.m_sInt);
				if (this.m_bIsNegatif)
				{
					Result = -Result;
				}
			}
			else
			{
				Result = 0;
			}
			return Result;
		}

		public double GetReal()
		{
			int i;
			double Result = 0.0;
			if (__Global.ElLength(this.m_sFraction) > 0)
			{
				// The fraction digits are parsed as a whole number and then divided by ten once
				// per digit. For example, with "3", "25" and the negative flag, 25 becomes 0.25,
				// then 3.25, then -3.25.
				Result = double.Parse(this.m_sFraction, System.Globalization.CultureInfo.InvariantCulture);
				int stop1 = __Global.ElLength(this.m_sFraction) - 1;
				
				i = 0;
				if (i <= stop1)
				{
					stop1++;
					do
					{
						Result = Result / (double)10;
						i++;
					} while (i != stop1);
				}
			}
			
			if (__Global.ElLength(this.m_sInt) > 0)
			{
				Result = Result + SBStrUtils.__Global.StrToInt(this.m_sInt);
			}
			
			if (this.m_bIsNegatif)
			{
				Result = -Result;
			}
			
			return Result;
		}
		
		public void  SetReal(double Value)
		{
			this.m_bIsNaN = double.IsNaN(Value);
			this.m_bIsNegatif = Value < 0.0;
			if (this.m_bIsNegatif)
			{
				Value = Value * (-1);
			}
            // The text comes from the current culture, so the separator may be a point or a comma;
            // both are tried.
            this.m_sInt = Convert.ToString(Value);
			long pd = __Global.XElPos(".", this.m_sInt);
			if (pd < 0)
			{
				pd = __Global.XElPos(",", this.m_sInt);
			}
			if (pd >= 0)
			{
				// Everything after the separator becomes the fraction and everything before it
				// becomes the integer part.
				this.m_sFraction = __Global.XElCopy(this.m_sInt, (int)(pd + 1), (int)(__Global.ElLength(this.m_sInt) - pd - 1));
				this.m_sInt = __Global.XElCopy(this.m_sInt, 0, (int)(pd - 0));
			}
			else
			{
				this.m_sFraction = "";
			}
		}
	}
}
