/*
 * Builds the text of a PDF content stream for a signature widget's appearance by filling
 * caller-supplied format templates with transformation matrices, a background drawing and encoded
 * caption text. Width and height are first swapped for quarter-turn rotations, and font sizes and
 * scale factors come either from fixed defaults on a 70-unit reference box or from the widget
 * properties. A vertical cursor then walks down from the top to place the title, timestamp, signer
 * section and algorithm section. Output is the begin template, then the optional default text,
 * then each custom text entry, then the end template.
 */
using System;

using SBTypes;
using SBUtils;
using SBStrUtils;


namespace SBPDF
{
	public partial class TElPDFDocument : TSBControlBase
	{
		/// <summary>
		/// TemplateBegin receives seven arguments (offset X/Y, background content, stretch X/Y,
		/// background width/height), TemplateMainText twelve (six matrix/text pairs) and
		/// TemplateCustomText three (font resource, matrix, text).
		/// </summary>
		private String DoGenerateAppearance(TElPDFSignature Sig, String TemplateBegin, String TemplateEnd, String TemplateMainText, String TemplateCustomText,
			int WidgetHeight, int WidgetWidth, int EncodingCount, uint[] EncodingDiff)
		{
			String result = default(String);
			String FormattedDate = default(String);
			String SignerName = default(String);
			String SignerDetails = default(String);
			String AlgorithmDetails = default(String);
			String TransfMatrixTitle = default(String);
			String TransfMatrixTimestamp = default(String);
			String TransfMatrixSignerCaption = default(String);
			String TransfMatrixSignerName = default(String);
			String TransfMatrixAlgorithmDetails = default(String);
			String TransfMatrixAlgorithmCaption = default(String);
			String DefaultContent = default(String);
			String EscapedCustom = default(String);
			String SigT = null;
			String SigName = null;
			String SigReason = null;
			String SigLocation = null;

			try
			{
				int PW, PH, CutIndex, CurrLine, LineBreakIndex;
				Double TitleSize, TimestampSize, SectionTitleSize, SectionTextSize;
				Double TransfStretchX, TransfStretchY, BGWidth, BGHeight;
				Double TransfOffsetX, TransfOffsetY;
				TElPDFSignatureWidgetText CustomText;
				System.Globalization.NumberFormatInfo numberFormat;
                DateTime signingTime;

				// A Rotate of 90 or 270 gives a remainder of 90, so the page-space width and
				// height are swapped and the layout below works in the rotated frame.
				if ((Sig.WidgetProps.Rotate % 180) == 90)
				{
					PH = WidgetWidth;
					PW = WidgetHeight;
				}
				else
				{
					PH = WidgetHeight;
					PW = WidgetWidth;
				}

				// With AutoText off, the three texts come straight from the widget: the header
				// becomes the title, SignerInfo the signer detail lines and AlgorithmInfo the
				// algorithm detail text.
				if (!Sig.WidgetProps.AutoText)
				{
					SigName = Sig.WidgetProps.Header;
					SigReason = Sig.WidgetProps.SignerInfo;
					SigLocation = Sig.WidgetProps.AlgorithmInfo;					
				}
				else
				{
					// Placeholder texts are used when there is no handler or the handler reports
					// that it could not supply the signature information.
					if ((Sig.Handler == null) || (!Sig.Handler.GetSignatureInfo(ref SigName, ref SigReason, ref SigLocation)))
					{
						SigName = "UNKNOWN SIGNER";
						SigReason = "Not available";
						SigLocation = "Unknown";
					}	
				}
				
				if (Sig.WidgetProps.AutoFontSize)
				{
					TitleSize = 8.77;
					TimestampSize = 4.89;
					SectionTitleSize = 7;
					SectionTextSize = 5;

					if (Sig.WidgetProps.AutoSize)
					{
						TransfStretchX = 1;
						TransfStretchY = 1;
					}
					else
					{
						// The fixed layout is drawn for a 67 by 70 box and scaled to the widget;
						// for example, PW = 134 gives a horizontal stretch of 2.0.
						TransfStretchX = (double)(1 * PW) / 67;
						TransfStretchY = (double)(1 * PH) / 70;
					}
					
					if (Sig.WidgetProps.AutoStretchBackground)
					{
						TransfOffsetX = TransfStretchX;
						TransfOffsetY = TransfStretchY;

					}
					else
					{
						TransfOffsetX = (double)(Sig.WidgetProps.StretchX) / 70;
						TransfOffsetY = (double)(Sig.WidgetProps.StretchY) / 70;
					}

					BGWidth = (double)(66);
					BGHeight = (double)(66);

					// CurrLine is the right edge used to place the timestamp, and CutIndex is the
					// vertical cursor that moves down from the top edge.
					CurrLine = 70;
					CutIndex = 70;
				}
				else
				{
					TitleSize = Sig.WidgetProps.TitleFontSize;
					TimestampSize = Sig.WidgetProps.TimestampFontSize;
					SectionTitleSize = Sig.WidgetProps.SectionTitleFontSize;
					SectionTextSize = Sig.WidgetProps.SectionTextFontSize;

					TransfStretchX = 1;
					TransfStretchY = 1;

					if (Sig.WidgetProps.AutoStretchBackground)
					{
						TransfOffsetX = (double)(1 * PW) / 70;
						TransfOffsetY = (double)(1 * PH) / 70;
					}
					else
					{
						TransfOffsetX = (double)(Sig.WidgetProps.StretchX) / 70;
						TransfOffsetY = (double)(Sig.WidgetProps.StretchY) / 70;
					}

					BGWidth = (double)(66 * PW) / 70;
					BGHeight = (double)(66 * PH) / 70;

					// For example, a 140 by 140 widget gives CurrLine = floor(68 * 140 / 70) = 136
					// and CutIndex = floor(66 * 140 / 70) = 132.
					CurrLine = (int)(Math.Floor((double)(68) * PW / 70));
					CutIndex = (int)(Math.Floor((double)(66) * PH / 70));
				}

				// With the default sizes: 70 - ceil(8.77) - 1 = 60, so the title baseline sits at
				// (1, 60).
				CutIndex = CutIndex - (int)(Math.Ceiling(TitleSize)) - 1;
				TransfMatrixTitle = __Global.FormatTransformationMatrix(TitleSize, TitleSize,	1, CutIndex);

				if (Sig.WidgetProps.ShowTimestamp)
				{
					if (!SBUtils.__Global.IsEmptyDateTime(Sig.WidgetProps.SigningTime))
						signingTime = Sig.WidgetProps.SigningTime;
					else
						signingTime = Sig.SigningTime;

					if (String.IsNullOrEmpty(Sig.WidgetProps.DateCaptionFormat))
						FormattedDate = FormatDateTime(signingTime);
					else
						FormattedDate = signingTime.ToString(Sig.WidgetProps.DateCaptionFormat);

					// The timestamp is right-aligned by an estimate of ten glyph widths; with the
					// defaults it lands at x = 70 - 48.9 = 21.1 and y = 60 - 4.89 - 1.1 = 54.01.
					TransfMatrixTimestamp = __Global.FormatTransformationMatrix(
						TimestampSize, TimestampSize,
						CurrLine - 10 * TimestampSize,
						CutIndex - TimestampSize - 1.1);
				}
				else
				{
					FormattedDate = "";
					// A zero matrix still fills the template slot, so the template shape stays the
					// same when the timestamp is hidden.
					TransfMatrixTimestamp = "0 0 0 0 0 0";
				}

				// With the defaults: 60 - 9 - 7 - 1 = 43 for the signer caption; the signer text
				// then starts at 41, indented by its own font size.
				CutIndex = CutIndex - (int)(Math.Ceiling(TitleSize)) - (int)(Math.Ceiling(SectionTitleSize)) - 1;
				TransfMatrixSignerCaption = __Global.FormatTransformationMatrix(
					SectionTitleSize, SectionTitleSize,	1, CutIndex);

				CutIndex -= 2;
				TransfMatrixSignerName = __Global.FormatTransformationMatrix(
					SectionTextSize, SectionTextSize, SectionTextSize, CutIndex);

				SignerDetails = "";
				// CurrLine is reused here as a counter of emitted signer detail lines.
				CurrLine = 0;
				// SigReason is split on CRLF; each line has its parentheses escaped for a PDF
				// literal string, is encoded and is shown with Tj.
				while (SigReason != null && SigReason.Length > 0)
				{
					LineBreakIndex = SBStrUtils.__Global.StringIndexOf(SigReason, "\r\n");
					if (LineBreakIndex >= 0)
					{
						SigT = SBStrUtils.__Global.StringSubstring(SigReason, 0, LineBreakIndex - 0);
						SigReason = SBStrUtils.__Global.StringSubstring(SigReason, LineBreakIndex + 2, SigReason.Length - LineBreakIndex - 0);
					}
					else
					{
						SigT = SigReason;
						SigReason = "";
					}
					SigT = SigT.Replace("(", "\\(");
					SigT = SigT.Replace(")", "\\)");
					SignerDetails += EncodeWidgetString(SigT, Sig.WidgetProps, EncodingCount, EncodingDiff) + "Tj\r\n";
					CurrLine++;
					// At most four lines are emitted; T* (move to next line) is written only
					// between lines, never after the last one.
					if ((CurrLine == 4) || (String.IsNullOrEmpty(SigReason)))
						break;

					SignerDetails += "T*\r\n";
				}

				// Background choices: nothing, a custom content stream or, if that stream is
				// empty, the image resource SBBgImg scaled to 66 units, and otherwise a built-in
				// vector drawing clipped to a 66-unit square.
				switch (Sig.WidgetProps.BackgroundStyle)
				{
					case TSBPDFWidgetBackgroundStyle.pbsNoBackground:
						{
							DefaultContent = "";
							break;
						}
					case TSBPDFWidgetBackgroundStyle.pbsCustom:
						{
							if (!String.IsNullOrEmpty(Sig.WidgetProps.CustomBackgroundContentStream))
								DefaultContent = Sig.WidgetProps.CustomBackgroundContentStream;
							else
								DefaultContent = "q 66 0 0 66 0 0 cm /SBBgImg Do Q\r\n";
							break;
						}
					default:
						{
							DefaultContent =
								"q\r\n1.5 1 66.001 66.001 re\r\nW* n\r\nq\r\n0.6666718 0 0 0.6666718 1.4997559 0.3330841 cm\r\n0.83 0.9 0.9 rg\r\n0 i\r\n48.0 1.0 m\r\n96.0 48.0 l\r\n48.0 96.0 l\r\n1.0 48.0 l\r\n48.0 1.0 l\r\n55.0 16.0 m\r\n87.0 48.0 l\r\n55.0 80.0 l\r\n24.0 48.0 l\r\n55.0 16.0 l\r\nh\r\nf*\r\n55.0 26.0 m\r\n77.0 48.0 l\r\n55.0 70.0 l\r\n47.0 62.0 l\r\n61.5 48.0 l\r\n47.0 34.0 l\r\n55.0 26.0 l\r\nh\r\nf\r\nQ\r\nQ\r\n\r\n";
							break;
						}
				}

				AlgorithmDetails = Sig.WidgetProps.AlgorithmCaption;
				SignerName = Sig.WidgetProps.SignerCaption;
				// Parentheses delimit PDF literal strings, so they are escaped in every caption
				// before encoding.
				AlgorithmDetails = AlgorithmDetails.Replace("(", "\\(");
				AlgorithmDetails = AlgorithmDetails.Replace(")", "\\)");
				SignerName = SignerName.Replace("(", "\\(");
				SignerName = SignerName.Replace(")", "\\)");
				if (SigName != null)
					SigName = SigName.Replace("(", "\\(").Replace(")", "\\)");

				// Room is left for five text lines below the signer section; with the defaults: 41
				// - 25 - 7 - 1 = 8 for the algorithm caption.
				CutIndex = CutIndex - (int)(5 * Math.Ceiling(SectionTextSize)) - (int)(Math.Ceiling(SectionTitleSize)) - 1;
				TransfMatrixAlgorithmCaption = __Global.FormatTransformationMatrix(
					SectionTitleSize, SectionTitleSize,	1, CutIndex);

				// With the defaults: 8 - 5 - 2 = 1, so the algorithm details sit near the bottom
				// edge.
				CutIndex = CutIndex - (int)(Math.Ceiling(SectionTextSize)) - 2;
				TransfMatrixAlgorithmDetails = __Global.FormatTransformationMatrix(
					SectionTextSize, SectionTextSize, SectionTextSize, CutIndex);

				// An explicit NumberFormatInfo makes doubles print with a '.' separator whatever
				// the current culture, as PDF numeric operands need.
				numberFormat = new System.Globalization.NumberFormatInfo();
				numberFormat.NumberDecimalSeparator = ".";
				numberFormat.NumberDecimalDigits = 2;

				result = String.Format(numberFormat, TemplateBegin,
					TransfOffsetX, TransfOffsetY, DefaultContent, TransfStretchX, TransfStretchY, BGWidth, BGHeight);

				if (!Sig.WidgetProps.HideDefaultText)
					result += String.Format(numberFormat, TemplateMainText,
						TransfMatrixTitle, EncodeWidgetString(SigName, Sig.WidgetProps, EncodingCount, EncodingDiff),
						TransfMatrixTimestamp, EncodeWidgetString(FormattedDate, Sig.WidgetProps, EncodingCount, EncodingDiff),
						TransfMatrixSignerCaption, EncodeWidgetString(SignerName, Sig.WidgetProps, EncodingCount, EncodingDiff), TransfMatrixSignerName, SignerDetails,
						TransfMatrixAlgorithmCaption, EncodeWidgetString(AlgorithmDetails, Sig.WidgetProps, EncodingCount, EncodingDiff),
						TransfMatrixAlgorithmDetails, EncodeWidgetString(SigLocation, Sig.WidgetProps, EncodingCount, EncodingDiff));

				// Custom entries are appended in list order; raw CustomData operators come before
				// that entry's text.
				int configs_final = Sig.WidgetProps.CustomText.Count - 1;
				for (CurrLine = 0; CurrLine <= configs_final; ++CurrLine) 
				{
					CustomText = Sig.WidgetProps.CustomText[CurrLine];

					if (!String.IsNullOrEmpty(CustomText.CustomData))
						result += CustomText.CustomData;

					if (!String.IsNullOrEmpty(CustomText.Text))
					{

						// Custom text is escaped here before encoding, while FontResourceName and
						// the matrix are passed unchanged.
						EscapedCustom = CustomText.Text.Replace("(", "\\(");
						EscapedCustom = EscapedCustom.Replace(")", "\\)");

						result += String.Format(numberFormat, TemplateCustomText,
							CustomText.FontResourceName,
							__Global.FormatTransformationMatrix(CustomText.FontSizeX, CustomText.FontSizeY, CustomText.X, CustomText.Y),
							EncodeWidgetString(EscapedCustom, Sig.WidgetProps, EncodingCount, EncodingDiff));
					}
				}

				result += TemplateEnd;
			}
			finally
			{
				// The finally block runs even if formatting throws; result is not among the
				// released locals and is returned afterwards.
				SBUtils.__Global.ReleaseString(ref SigName);
				SBUtils.__Global.ReleaseString(ref FormattedDate);
				SBUtils.__Global.ReleaseString(ref SigReason);
				SBUtils.__Global.ReleaseString(ref SignerDetails);
				SBUtils.__Global.ReleaseString(ref SigLocation);
				SBUtils.__Global.ReleaseString(ref DefaultContent);
				SBUtils.__Global.ReleaseString(ref SignerName);
				SBUtils.__Global.ReleaseString(ref AlgorithmDetails);
				SBUtils.__Global.ReleaseString(ref TransfMatrixTitle);
				SBUtils.__Global.ReleaseString(ref TransfMatrixTimestamp);
				SBUtils.__Global.ReleaseString(ref TransfMatrixSignerCaption);
				SBUtils.__Global.ReleaseString(ref TransfMatrixSignerName);
				SBUtils.__Global.ReleaseString(ref TransfMatrixAlgorithmCaption);
				SBUtils.__Global.ReleaseString(ref TransfMatrixAlgorithmDetails);
				SBUtils.__Global.ReleaseString(ref SigT);
				SBUtils.__Global.ReleaseString(ref EscapedCustom);
			}
			return result;
		}

	}
}
