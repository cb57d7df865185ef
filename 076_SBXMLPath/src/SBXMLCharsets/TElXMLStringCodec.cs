/*
 * Keeps text in a growable char array so the XML codec can read and write strings in memory rather
 * than through a stream. fSize is the count of valid characters and fBuffer.Length is the
 * capacity. Write appends at fSize, NextChar reads forward from fPosition, and the stream-style
 * overrides report fPosition and fSize as position, size and end. The nested MetaClass holds one
 * shared instance, built in its static constructor, whose @new methods create codecs.
 */
using System.IO;
using System;
using SBXMLDefs;


namespace SBXMLCharsets
{
	
	public class TElXMLStringCodec : TElXMLCodec
	{
		
		protected char[] fBuffer;
		
		protected int fSize;
		
		protected int fPosition;
		
		protected void SetData(string Value)
		{
			this.fSize = (Value != null) ? (Value.Length) : (0);
			this.fBuffer = (Value != null) ? (Value.ToCharArray()) : (new char[0]);
		}
		
		protected string GetData()
		{
			string Result = default(string);
			if (this.fSize > 0)
			{
				// Only the first fSize characters count, so spare capacity left by Write is never
				// returned; an empty buffer gives null, not an empty string.
				Result = new string(this.fBuffer, 0, this.fSize);
			}
			return Result;
		}
		
		protected override string GetCharsetName()
		{
			// A non-empty custom name is used as is; a null or empty one falls back to UTF-16.
			return (FCustomName != null) ? ((FCustomName.Length > 0) ? (FCustomName) : ("UTF-16")) : ("UTF-16");
		}

		
		protected override bool GetSEOF()
		{
			return this.fPosition >= this.fSize;
		}

		
		protected override long GetSPos()
		{
			return this.fPosition;
		}

		
		protected override void SetSPos(long aPos)
		{
			this.fPosition = (int)(aPos);
		}

		
		protected override long GetSSize()
		{
			return this.fSize;
		}
		
		protected override void SetSSize(long Value)
		{
			this.fSize = (int)(Value);
		}
		
		public TElXMLStringCodec()
			: this(null)
		{
			
		}
		
		public TElXMLStringCodec(Stream aStream)
			: base(aStream)
		{
			this.fPosition = 0;
			this.fSize = 0;
			SBUtils.__Global.SetLength(ref this.fBuffer, 0);
			SetCharsetName("utf-16");
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref this.fBuffer);
			base.Destroy();
		}
		
		public override char NextChar()
		{
			if (this.fPosition >= this.fSize)
			{
				// There is no end sentinel: reading at or past fSize throws instead of returning a
				// character.
				throw new EElXMLEncodingError(725023, "TElXMLStringCodec: unexpected end of file");
			}
			char Result = this.fBuffer[this.fPosition];
			this.fPosition++;
			return Result;
		}


		/// <summary>
		/// Appends to the buffer, which grows by about a quarter when full.
		/// </summary>
		public override void Write(char c)
		{
			if (this.fSize >= this.fBuffer.Length)
			{
				// Capacity becomes fSize + fSize/4 + 16, so an empty buffer grows to 16, then 36,
				// then 61.
				Array.Resize(ref this.fBuffer, this.fSize + (this.fSize >> 2) + 16);
			}
			this.fBuffer[this.fSize] = c;
			this.fSize++;
		}
		
		public override void WriteStartup()
		{
		}
		
		public new string Data
		{
			get
			{
				return GetData();
			}
			set
			{
				SetData(value);
			}
		}
		
		public override TElXMLCodec.MetaClass GetMetaClass()
		{
			return TElXMLStringCodec.MetaClass.fInstance;
		}
		
		public new class MetaClass : TElXMLCodec.MetaClass
		{
			
			internal readonly static TElXMLStringCodec.MetaClass fInstance;
			
			public MetaClass()
			{

			}
			
			public new static TElXMLStringCodec.MetaClass Instance
			{
				get { return fInstance; }
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(SBXMLCharsets.TElXMLStringCodec);
				}
			}
			
			static MetaClass()
			{
				fInstance = new TElXMLStringCodec.MetaClass();
			}
			
			public object @new()
			{
				return new SBXMLCharsets.TElXMLStringCodec(null);
			}
			
			public override object @new(Stream aStream)
			{
				return new SBXMLCharsets.TElXMLStringCodec(aStream);
			}
		}
	}
}
