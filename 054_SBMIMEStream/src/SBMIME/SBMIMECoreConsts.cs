namespace SBMIME
{
    #region EBodyPos

	/// <summary>
	/// Body position.
	/// </summary>
	public enum TElBodyPos
    {
		/// <summary>
		/// Whether something goes before or after the body.
		/// </summary>
		bpBegin,
		bpEnd
    } 
	#endregion

	
	/// <summary>
	/// Transfer encodings for body data.
	/// </summary>
	internal enum TElDataEnc {
	  de7Bit,
	  de8Bit,
	  deBase64,
	  deQuotedPrintable
	};

	/// <summary>
	/// Header encoding
	/// </summary>
	public enum TElHeaderEncoding
	{
	  /// <summary>
	  /// heAutoDetect leaves the choice to the encoder; the others force one encoding.
	  /// </summary>
	  heAutoDetect,
	  he8bit,
	  heBase64,
	  heQuotedPrintable
	};

	/// <summary>
	/// Tokens found by lexer.
	/// </summary>
	public enum TElLexToken
	{
		ltChar,
		ltCRLF,
		ltTabOrSpace,
		ltSpecials,
		/// <summary>
		/// Marks the end of input, not a character.
		/// </summary>
		ltEos
	};

	/// <summary>
	/// Assemble state.
	/// </summary>
	public enum TElOnAssembleState
	{
		/// <summary>
		/// Stages reported while a message is assembled; the Before/After pairs come around each
		/// section, and the Item values are reported for each field.
		/// </summary>
		astBefore,
		astAfter,
		astHeaderBefore,
		astHeaderAfter,
		astAddressFieldBefore,
		astAddressFieldItem,
		astAddressFieldAfter,
		astHeaderFieldsBefore,
		astHeaderFieldItem,
		astHeaderFieldsAfter,
		astBodyBefore,
		astBodyAfter,
		astBodyAfterFirstBoundary,
		astBodyPartBefore,
		astBodyPartAfter,
		/// <summary>
		/// The names the part handlers use: before a part is written, at each of its header fields
		/// (Item is the field's index), after the part.
		/// </summary>
		asStarted = astBefore,
		asAfterFields = astHeaderFieldItem,
		asAfterPart = astAfter
	};
}
