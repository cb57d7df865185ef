/*
 * Builds the appearance objects for a visible signature widget and holds a few helpers for new
 * signature fields. The appearance is a chain of form XObjects: the widget's AP/N stream draws
 * FRM, and FRM draws the layers n0 to n3. n2 carries the real content, which is rotated, given
 * fonts and images, and filled from generated or custom bytes. n1 and n3 are blank status layers
 * that exist only when visual status is on. The helpers build a blank form stream, reset a
 * widget's AP to empty, pick an unused "SignatureN" field name, and give a form its default
 * appearance string and font resources when they are missing.
 */
using System;

using SBUtils;
using SBStringList;
using SBPDFCore;

namespace SBPDF
{
	public partial class TElPDFDocument
	{
		/// <summary>
		/// Builds a new AP for the widget dictionary V, sized WidgetWidth by WidgetHeight.
		/// EncodingCount and FirstChar are passed by ref because AppendEncString may rewrite them
		/// while gathering the widget's text characters. EncodingDiff receives the gathered codes,
		/// which are mapped to encoding slots from 128 upward. On any other path EncodingCount
		/// keeps the caller's value, and that value is still passed to DoGenerateAppearance.
		/// </summary>
		private void AddSimpleWidgetContent(TElPDFSignature Sig, TElPDFDictionary V, int WidgetWidth, int WidgetHeight, ref int EncodingCount, 
			uint[] EncodingDiff, ref int FirstChar)
		{
			TElPDFDictionary ap = null, ap_dict = null;
            TElPDFStream ap_stream = null, fs2_stream = null, t1 = null, t2 = null, s1 = null;
			int ap_num = 0, ap_gen = 0;
            TElPDFArray matrix = null, bbox = null, pdfproc = null;
			int i = 0;
			TElPDFDictionary res = null, resfont = null;
            TElPDFCustomFont cfont = null;
            TElPDFSimpleFont sfont = null;
            TElPDFEncoding enc = null;
            TElPDFImage image1 = null;
            bool fontWasInDict = false;
			string signerName = null, signerKeyAlgorithm = null, signatureId = null;

			ap = new TElPDFDictionary(FPDFFile);
			ap.Render = true;
			try
			{
				// Any old AP entry is dropped first so that the new dictionary is the only AP
				// entry on V.
				if (V.GetItemByName("AP") != null)
				{
					V.RemoveItemByName("AP");
				}
				V.Add(SBUtils.__Global.BytesOfString("AP"), ap);

				// ap_num and ap_gen are reused for every indirect object here, so each
				// CreateReference must come right after its own CreateIndirectObject, before the
				// pair is overwritten.
				ap_stream = SBPDFCore.__Global.CreateStream(FPDFFile);
				CreateIndirectObject(ap_stream, ref ap_num, ref ap_gen);
				ap.Add(SBUtils.__Global.BytesOfString("N"), CreateReference(ap_num, ap_gen));

				SBPDFCore.__Global.AddNameObjectToDictionary(ap_stream.Dict, "Subtype", "Form");
				// Identity matrix [1 0 0 1 0 0], so the form draws in the widget's own
				// coordinates.
				matrix = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				ap_stream.Dict.Add(SBUtils.__Global.BytesOfString("Matrix"), matrix);

				SBPDFCore.__Global.AddNameObjectToDictionary(ap_stream.Dict, "Type", "XObject");
				// BBox [0 0 WidgetWidth WidgetHeight] covers the whole widget rectangle.
				bbox = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetWidth);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetHeight);
				ap_stream.Dict.Add(SBUtils.__Global.BytesOfString("BBox"), bbox);

				SBPDFCore.__Global.AddIntObjectToDictionary(ap_stream.Dict, "FormType", 1);
				ap_dict = new TElPDFDictionary(FPDFFile);
				ap_dict.Render = true;
				ap_stream.Dict.Add(SBUtils.__Global.BytesOfString("Resources"), ap_dict);

				res = new TElPDFDictionary(FPDFFile);
				// The second form is registered under the name FRM in the outer form's XObject
				// resources, which the outer content stream then calls.
				fs2_stream = SBPDFCore.__Global.CreateStream(FPDFFile);
				CreateIndirectObject(fs2_stream, ref ap_num, ref ap_gen);
				res.Add(SBUtils.__Global.BytesOfString("FRM"), CreateReference(ap_num, ap_gen));
				res.Render = true;
				ap_dict.Add(SBUtils.__Global.BytesOfString("XObject"), res);

				pdfproc = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddNameObjectToArray(pdfproc, "PDF");
				ap_dict.Add(SBUtils.__Global.BytesOfString("ProcSet"), pdfproc);

				// The outer stream does nothing except draw FRM once, with an identity transform
				// inside a q/Q save and restore.
				ap_stream.Stream = SBUtils.__Global.BytesOfString("q 1 0 0 1 0 0 cm /FRM Do Q\r\n");
				
				SBPDFCore.__Global.AddNameObjectToDictionary(fs2_stream.Dict, "Subtype", "Form");
				matrix = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				fs2_stream.Dict.Add(SBUtils.__Global.BytesOfString("Matrix"), matrix);
				SBPDFCore.__Global.AddNameObjectToDictionary(fs2_stream.Dict, "Type", "XObject");

				bbox = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetWidth);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetHeight);
				fs2_stream.Dict.Add(SBUtils.__Global.BytesOfString("BBox"), bbox);

				SBPDFCore.__Global.AddIntObjectToDictionary(fs2_stream.Dict, "FormType", 1);
				
				// ap_dict now points to a new resources dictionary for FRM; the first one stays
				// attached to the outer stream.
				ap_dict = new TElPDFDictionary(FPDFFile);
				ap_dict.Render = true;
				fs2_stream.Dict.Add(SBUtils.__Global.BytesOfString("Resources"), ap_dict);

				res = new TElPDFDictionary(FPDFFile);
				// Layer n0 is always a blank form whose content is only a marker comment.
				t1 = CreateBlankStream();
				CreateIndirectObject(t1, ref ap_num, ref ap_gen);
				res.Add(SBUtils.__Global.BytesOfString("n0"), CreateReference(ap_num, ap_gen));
				// When visual status is on, t2 is used twice, for n1 and then n3; each use gets
				// its own indirect object before the variable is replaced.
				if (Sig.WidgetProps.ShowVisualStatus)
				{
					t2 = CreateBlankStream();
					CreateIndirectObject(t2, ref ap_num, ref ap_gen);
					res.Add(SBUtils.__Global.BytesOfString("n1"), CreateReference(ap_num, ap_gen));
					t2.Stream = SBUtils.__Global.BytesOfString("% DSBlank\r\n\r\n");
				}
				// s1 becomes layer n2, the stream that holds the visible signature content.
				s1 = SBPDFCore.__Global.CreateStream(FPDFFile);
				CreateIndirectObject(s1, ref ap_num, ref ap_gen);
				res.Add(SBUtils.__Global.BytesOfString("n2"), CreateReference(ap_num, ap_gen));
				if (Sig.WidgetProps.ShowVisualStatus)
				{
					t2 = CreateBlankStream();
					CreateIndirectObject(t2, ref ap_num, ref ap_gen);
					res.Add(SBUtils.__Global.BytesOfString("n3"), CreateReference(ap_num, ap_gen));
					t2.Stream = SBUtils.__Global.BytesOfString("% DSUnknown\r\n\r\n");
				}
				res.Render = true;

				ap_dict.Add(SBUtils.__Global.BytesOfString("XObject"), res);

				pdfproc = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddNameObjectToArray(pdfproc, "PDF");
				ap_dict.Add(SBUtils.__Global.BytesOfString("ProcSet"), pdfproc);

                string visMatrix;
				
				if (Sig.WidgetProps.ShowVisualStatus)
				{
					// A null or empty custom matrix falls through to the default quarter scale,
					// because null?.Length > 0 is false.
					if (Sig.WidgetProps.CustomVisualStatusMatrix?.Length > 0)
                        visMatrix = Sig.WidgetProps.CustomVisualStatusMatrix;
                    else
                        visMatrix = "0.25 0 0 0.25 0 0";

					// Layers are drawn in the order n0, n1, n2, n3, and only n1 and n3 get
					// visMatrix. With the default "0.25 0 0 0.25 0 0", the 100 by 100 blank box
					// becomes 25 by 25 at the origin.
					fs2_stream.Stream = SBUtils.__Global.BytesOfString("q 1 0 0 1 0 0 cm /n0 Do Q\r\nq " + visMatrix + " cm /n1 Do Q\r\nq 1 0 0 1 0 0 cm /n2 Do Q\r\nq " + visMatrix + 
						" cm /n3 Do Q\r\n\r\n");
				}
				else
				{
					fs2_stream.Stream = SBUtils.__Global.BytesOfString("q 1 0 0 1 0 0 cm /n0 Do Q\r\nq 1 0 0 1 0 0 cm /n2 Do Q\r\n\r\n");
				}

				t1.Stream = SBUtils.__Global.BytesOfString("% DSBlank\r\n\r\n");

				// s1's matrix maps its rotated content space back onto the widget, using x' = a·x
				// + c·y + e and y' = b·x + d·y + f.
				SBPDFCore.__Global.AddNameObjectToDictionary(s1.Dict, "Subtype", "Form");
				matrix = new TElPDFArray(FPDFFile);
				// For 90 the matrix is [0 -1 1 0 0 H]. Inner point (0,0) goes to (0,H), and the
				// far corner (H,W) goes to (W,0), so the swapped box fills the widget. A Rotate
				// value other than 90, 180 or 270 gets the identity matrix.
				if (Sig.WidgetProps.Rotate == 90)
				{
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, -1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, WidgetHeight);
				}
				else if (Sig.WidgetProps.Rotate == 180)
				{
					SBPDFCore.__Global.AddRealObjectToArray(matrix, -1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, -1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, WidgetWidth);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, WidgetHeight);
				}
				else if (Sig.WidgetProps.Rotate == 270)
				{
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, -1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, WidgetWidth);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				}
				else
				{
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
					SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
				}
				s1.Dict.Add(SBUtils.__Global.BytesOfString("Matrix"), matrix);

				SBPDFCore.__Global.AddNameObjectToDictionary(s1.Dict, "Type", "XObject");
				bbox = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 1);
				SBPDFCore.__Global.AddRealObjectToArray(bbox, 1);
				// For 90 and 270 the content space is swapped, and the BBox is inset one unit on
				// each side. For example, W=200, H=50 and Rotate=90 give [1 1 49 199].
				if (Sig.WidgetProps.Rotate % 180 == 90)
				{
					SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetHeight - 1);
					SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetWidth - 1);
				}
				else
				{
					SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetWidth - 1);
					SBPDFCore.__Global.AddRealObjectToArray(bbox, WidgetHeight - 1);
				}
				s1.Dict.Add(SBUtils.__Global.BytesOfString("BBox"), bbox);

				SBPDFCore.__Global.AddIntObjectToDictionary(s1.Dict, "FormType", 1);
				ap_dict = new TElPDFDictionary(FPDFFile);
				ap_dict.Render = true;
				s1.Dict.Add(SBUtils.__Global.BytesOfString("Resources"), ap_dict);

				// Object numbers on all font objects and fonts are cleared so that the loops below
				// call AddToDocument for each of them and write them into this document.
				for (i = 0; i <= Sig.WidgetProps.FFontObjectList.Count - 1; i++)
				{
					(Sig.WidgetProps.FFontObjectList[i] as TElPDFCustomFontObject).FObjNum = 0;
				}
				for (i = 0; i <= Sig.WidgetProps.FFontList.Count - 1; i++)
				{
					(Sig.WidgetProps.FFontList[i] as TElPDFCustomFont).FObjNum = 0;
				}
				// A default Helvetica simple font is added when no font is set, so FFontList[0]
				// exists for everything below.
				if (Sig.WidgetProps.FFontList.Count == 0)
				{
					sfont = new TElPDFSimpleFont();
					sfont.BaseFont = "Helvetica";
					Sig.WidgetProps.AddFont(sfont);
				}
				// Auto encoding applies only when the first font is a simple font with no encoding
				// yet; in every other case the AutoAdjustEncoding flag is turned off.
				if (Sig.WidgetProps.AutoAdjustEncoding && (Sig.WidgetProps.FFontList[0] as TElPDFCustomFont) is TElPDFSimpleFont 
				&& (Sig.WidgetProps.FFontList[0] as TElPDFSimpleFont).EncodingObject == null)
				{
					// The count is reset so that AppendEncString collects codes only from the
					// captions and texts below.
					EncodingCount = 0;
					AppendEncString(Sig.WidgetProps.SignerCaption, ref EncodingCount, EncodingDiff, ref FirstChar);
					AppendEncString(Sig.WidgetProps.AlgorithmCaption, ref EncodingCount, EncodingDiff, ref FirstChar);
					// With AutoText off, the configured header, signer and algorithm texts are
					// used, with CRLF removed from SignerInfo. Otherwise the texts come from the
					// handler's signature info, but only when the handler exists and returns true.
					if (Sig.WidgetProps.AutoText == false)
					{
						AppendEncString(Sig.WidgetProps.Header, ref EncodingCount, EncodingDiff, ref FirstChar);
						AppendEncString(SBStrUtils.__Global.StringReplace(Sig.WidgetProps.SignerInfo, "\r\n", ""), ref EncodingCount, EncodingDiff, ref FirstChar);
						AppendEncString(Sig.WidgetProps.AlgorithmInfo, ref EncodingCount, EncodingDiff, ref FirstChar);
					}
					else if (Sig.Handler != null && Sig.Handler.GetSignatureInfo(ref signerName, ref signatureId, ref signerKeyAlgorithm))
					{
						AppendEncString(signerName, ref EncodingCount, EncodingDiff, ref FirstChar);
						AppendEncString(SBStrUtils.__Global.StringReplace(signatureId, "\r\n", ""), ref EncodingCount, EncodingDiff, ref FirstChar);
						AppendEncString(signerKeyAlgorithm, ref EncodingCount, EncodingDiff, ref FirstChar);
					}
					for (i = 0; i <= Sig.WidgetProps.CustomText.Count - 1; i++)
					{
						AppendEncString(Sig.WidgetProps.CustomText[i].Text, ref EncodingCount, EncodingDiff, ref FirstChar);
					}
					// When codes were collected, a WinAnsiEncoding-based encoding is attached and
					// slots 128+i are filled. For example, EncodingCount 2 fills slots 128 and
					// 129.
					if (EncodingCount > 0)
					{
						sfont = Sig.WidgetProps.FFontList[0] as TElPDFSimpleFont;
						enc = new TElPDFEncoding();
						sfont.EncodingObject = enc;
						Sig.WidgetProps.AddFontObject(enc);
						enc.BaseEncoding = "WinAnsiEncoding";
						// The glyph lookup callback runs first; any slot it leaves null or empty
						// gets "uni" plus four hex digits, so code 0x0416 becomes "uni0416".
						if (Sig.WidgetProps.FOnLookupGlyphName != null)
						{
							for (i = 0; i <= EncodingCount - 1; i++)
							{
								enc[128 + i] = Sig.WidgetProps.FOnLookupGlyphName(this, (int)EncodingDiff[i]);
							}
						}
						for (i = 0; i <= EncodingCount - 1; i++)
						{
							if (string.IsNullOrEmpty(enc[128 + i]))
							{
								enc[128 + i] = "uni" + SBUtils.__Global.IntToHex((int)EncodingDiff[i], 4);
							}
						}
						FillFontWidths(Sig, sfont, FirstChar, EncodingCount, EncodingDiff);
					}
				}
				else
				{
					Sig.WidgetProps.AutoAdjustEncoding = false;
				}
				// Font objects still without an object number, such as an encoding created above,
				// are added to the document here.
				for (i = 0; i <= Sig.WidgetProps.FFontObjectList.Count - 1; i++)
				{
					if ((Sig.WidgetProps.FFontObjectList[i] as TElPDFCustomFontObject).FObjNum == 0)
					{
						(Sig.WidgetProps.FFontObjectList[i] as TElPDFCustomFontObject).AddToDocument(this);
					}
				}
				resfont = new TElPDFDictionary(FPDFFile);
				resfont.Render = true;
				fontWasInDict = false;
				// Every font gets an object number if it lacks one. Any CID font raises the file
				// version to at least 130 through Max, so a higher version is kept.
				for (i = 0; i <= Sig.WidgetProps.FFontList.Count - 1; i++)
				{
					cfont = Sig.WidgetProps.FFontList[i] as TElPDFCustomFont;
					if (cfont.FObjNum == 0)
					{
						cfont.AddToDocument(this);
					}
					if (cfont is TElPDFCIDFont)
					{
						FPDFFile.Version = (int)SBUtils.__Global.Max((long)FPDFFile.Version, 130L);
					}
					// Only fonts with a resource name are listed in the Font resources.
					if (cfont.FResourceName?.Length > 0)
					{
						SBPDFCore.__Global.AddReferenceToDictionary(resfont, cfont.ResourceName, CreateReference(cfont.FObjNum, cfont.FGenNum));
						fontWasInDict = true;
					}
				}
				// If no font had a resource name, the first font is named T1_0, which is the name
				// the generated text blocks select.
				if (!fontWasInDict)
				{
					cfont = Sig.WidgetProps.FFontList[0] as TElPDFCustomFont;
					cfont.FResourceName = "T1_0";
					SBPDFCore.__Global.AddReferenceToDictionary(resfont, cfont.ResourceName, CreateReference(cfont.FObjNum, cfont.FGenNum));
				}
				ap_dict.Add(SBUtils.__Global.BytesOfString("Font"), resfont);

				pdfproc = new TElPDFArray(FPDFFile);
				SBPDFCore.__Global.AddNameObjectToArray(pdfproc, "PDF");
				SBPDFCore.__Global.AddNameObjectToArray(pdfproc, "Text");
				ap_dict.Add(SBUtils.__Global.BytesOfString("ProcSet"), pdfproc);

				// The image XObject dictionary is built only when there are images or an image
				// background. The background is listed as SBBgImg. Every image is added to the
				// document, but only images with a resource name are listed.
				if (Sig.WidgetProps.FImageList.Count > 0 || Sig.WidgetProps.BackgroundStyle == TSBPDFWidgetBackgroundStyle.sisImage)
				{
					resfont = new TElPDFDictionary(FPDFFile);
					if (Sig.WidgetProps.BackgroundStyle == TSBPDFWidgetBackgroundStyle.sisImage)
					{
                        TElPDFIndirect indRef;
                        indRef = Sig.WidgetProps.Background.AddToDocument(this);
						SBPDFCore.__Global.AddReferenceToDictionary(resfont, "SBBgImg", CreateReference(indRef.ObjNumber, indRef.GenNumber));
					}
					for (i = 0; i <= Sig.WidgetProps.FImageList.Count - 1; i++)
					{
						image1 = Sig.WidgetProps.FImageList[i] as TElPDFImage;
						image1.AddToDocument(this);
						if (image1.ResourceName?.Length > 0)
						{
							SBPDFCore.__Global.AddReferenceToDictionary(resfont, image1.ResourceName, CreateReference(image1.FObjNum, image1.FGenNum));
						}
					}
					resfont.Render = true;
					ap_dict.Add(SBUtils.__Global.BytesOfString("XObject"), resfont);
				}
				// With no custom appearance, DoGenerateAppearance fills format templates with
				// placeholders such as {0:F}. The fixed text blocks select /T1_0 at size 1 and
				// rely on their Tm matrix for scale, and the last template takes its font name as
				// {0}. Otherwise the custom bytes are used as they are.
				if (Sig.WidgetProps.CustomAppearance == null || Sig.WidgetProps.CustomAppearance.Length == 0)
				{
					s1.Stream = SBUtils.__Global.BytesOfString(
						DoGenerateAppearance(Sig, "q\r\n" + "{0:F} 0 0 {1:F} 1 1 cm\r\n" + "{2}Q\r\nq\r\n" + "{3:F} 0 0 {4:F} 1 1 cm\r\n" + 
						"1 1 {5:F} {6:F} re\r\n" + "W* n\r\nq\r\n" + "1 0 0 1 1 1 cm\r\n" + "0 0 {5:F} {6:F} re\r\n" + "W n\r\n" + "1 0 0 1 -1 -1 cm\r\n" + 
						"0 g\r\n1 i\r\n", 
						"Q\r\nQ\r\n\r\n", 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {0} Tm\r\n{1}Tj\r\nET\r\nQ\r\n" + 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {2} Tm\r\n{3}Tj\r\nET\r\nQ\r\n" + 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {4} Tm\r\n{5}Tj\r\nET\r\nQ\r\n" + 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {6} Tm\r\n0 -1.2 TD\r\n{7}ET\r\nQ\r\n" + 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {8} Tm\r\n{9}Tj\r\nET\r\nQ\r\n" + 
						"q\r\nBT\r\n/T1_0 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {10} Tm\r\n{11}Tj\r\nET\r\nQ\r\n", 
						"q\r\nBT\r\n/{0} 1 Tf\r\n0 Tc 0 Tw 0 Ts 100 Tz 0 Tr {1} Tm\r\n{2}Tj\r\nET\r\nQ\r\n", 
						WidgetHeight, WidgetWidth, EncodingCount, EncodingDiff));
				}
				else
				{
					s1.Stream = Sig.WidgetProps.CustomAppearance;
				}
				// Only the n2 content stream is compressed; the other layer streams stay as they
				// are.
				if (Sig.WidgetProps.CompressWidgetData)
				{
					SBPDFCore.__Global.CompressStream(s1, false);
				}
			}
			finally
			{
				// The signer strings returned by the handler are released even when building
				// fails.
				SBUtils.__Global.ReleaseString(ref signerName);
				SBUtils.__Global.ReleaseString(ref signerKeyAlgorithm);
				SBUtils.__Global.ReleaseString(ref signatureId);
			}
		}
		/// <summary>
		/// Returns a form XObject stream with an identity matrix, a fixed 100 by 100 BBox and
		/// resources that hold only the PDF ProcSet. The caller must register it as an indirect
		/// object and set its content.
		/// </summary>
		private TElPDFStream CreateBlankStream()
		{
            TElPDFStream result = null;
			TElPDFDictionary resources = null;
			TElPDFArray matrix = null, bbox = null, procset = null;

			result = SBPDFCore.__Global.CreateStream(FPDFFile);
			SBPDFCore.__Global.AddNameObjectToDictionary(result.Dict, "Subtype", "Form");
			matrix = new TElPDFArray(FPDFFile);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 1);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
			SBPDFCore.__Global.AddRealObjectToArray(matrix, 0);
			result.Dict.Add(SBUtils.__Global.BytesOfString("Matrix"), matrix);

			SBPDFCore.__Global.AddNameObjectToDictionary(result.Dict, "Type", "XObject");
			bbox = new TElPDFArray(FPDFFile);
			SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
			SBPDFCore.__Global.AddRealObjectToArray(bbox, 0);
			SBPDFCore.__Global.AddRealObjectToArray(bbox, 100);
			SBPDFCore.__Global.AddRealObjectToArray(bbox, 100);
			result.Dict.Add(SBUtils.__Global.BytesOfString("BBox"), bbox);

			SBPDFCore.__Global.AddIntObjectToDictionary(result.Dict, "FormType", 1);
			resources = new TElPDFDictionary(FPDFFile);
			resources.Render = true;
			result.Dict.Add(SBUtils.__Global.BytesOfString("Resources"), resources);

			procset = new TElPDFArray(FPDFFile);
			SBPDFCore.__Global.AddNameObjectToArray(procset, "PDF");
			resources.Add(SBUtils.__Global.BytesOfString("ProcSet"), procset);

			return result;
		}
		/// <summary>
		/// Replaces V's AP with an empty dictionary, removing any earlier entry first so only one
		/// AP remains.
		/// </summary>
		private void AddBlankAppearance(TElPDFDictionary V)
		{
			TElPDFDictionary ap = new TElPDFDictionary(FPDFFile);
			ap.Render = true;
            if (V.GetItemByName("AP") != null)
				V.RemoveItemByName("AP");
            V.Add(SBUtils.__Global.BytesOfString("AP"), ap);
        }
		/// <summary>
		/// Counts up from 1 and returns the first "SignatureN" not yet in FUsedSignatureNames,
		/// recording it so later calls skip it. For example, if Signature1 and Signature2 are
		/// taken, the result is Signature3. The loop stops only when a free name is found.
		/// </summary>
		private string GetNewFieldName()
		{
            string result = null;
			string fieldName = null;
			int sigNumber;


			try
			{
                sigNumber = 1;
                while (true)
				{
					fieldName = "Signature" + SBStrUtils.__Global.IntToStr(sigNumber);
					if (FUsedSignatureNames.IndexOf(fieldName) == -1)
					{
                        result = fieldName;
                        FUsedSignatureNames.Add(fieldName);
						break;
					}
					sigNumber++;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref fieldName);
			}
			return result;
		}
		/// <summary>
		/// Gives the form a default appearance string when DA is missing or empty. When FormDict
		/// has no DR entry, builds Helv and ZaDb font resources and adds them as DR to AcroForm,
		/// which is cast to a dictionary.
		/// </summary>
		private void AddFormFlags(TElPDFDictionary FormDict, TElPDFObject AcroForm)
		{
            int num = 0, num2 = 0, num3 = 0, gen = 0, gen2 = 0, gen3 = 0;
            TElPDFDictionary encdict1 = null, fontdict1 = null, fonts11 = null, fonts12 = null;
            TElPDFArray arr1 = null;
			byte[] da;


			// The default DA selects font Helv at size 0 with gray level 0; Helv is defined in the
			// DR built below.
			da = SBPDFCore.__Global.GetStringObjectFromDictionary(FormDict, "DA", false);
            if (da == null || da.Length == 0)
			{
                SBPDFCore.__Global.AddStringObjectToDictionary(FormDict, "DA", SBUtils.__Global.BytesOfString("/Helv 0 Tf 0 g "), TPDFStringEncoding.seBinary);
			}
            if (SBPDFCore.__Global.GetDictionaryObjectFromDictionary(FormDict, "DR", false) == null)
            {
                // The encoding dictionary, with an empty Differences array, becomes an indirect
                // object first. The Helv font then references it, and the DR lists it again as
                // PDFDocEncoding.
                encdict1 = new TElPDFDictionary(FPDFFile);
                SBPDFCore.__Global.AddNameObjectToDictionary(encdict1, "Type", "Encoding");
                arr1 = new TElPDFArray(FPDFFile);
                arr1.Render = true;
                encdict1.Add(SBUtils.__Global.BytesOfString("Differences"), arr1);
                encdict1.Render = true;

                CreateIndirectObject(encdict1, ref num, ref gen);
                fontdict1 = new TElPDFDictionary(FPDFFile);
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Subtype", "Type1");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Name", "Helv");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "BaseFont", "Helvetica");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Type", "Font");
				fontdict1.Add(SBUtils.__Global.BytesOfString("Encoding"), CreateReference(num, gen));
				fontdict1.Render = true;
				CreateIndirectObject(fontdict1, ref num2, ref gen2);
				// fontdict1 is replaced after each CreateIndirectObject. Its last value is the DR
				// dictionary, which has a Font map from Helv and ZaDb to the two font objects and
				// an Encoding map.
				fontdict1 = new TElPDFDictionary(FPDFFile);
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Subtype", "Type1");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Name", "ZaDb");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "BaseFont", "ZapfDingbats");
				SBPDFCore.__Global.AddNameObjectToDictionary(fontdict1, "Type", "Font");
				fontdict1.Render = true;
				CreateIndirectObject(fontdict1, ref num3, ref gen3);
				fontdict1 = new TElPDFDictionary(FPDFFile);
                fonts11 = new TElPDFDictionary(FPDFFile);
				SBPDFCore.__Global.AddReferenceToDictionary(fonts11, "Helv", CreateReference(num2, gen2));
				SBPDFCore.__Global.AddReferenceToDictionary(fonts11, "ZaDb", CreateReference(num3, gen3));
				fonts11.Render = true;
				fontdict1.Add(SBUtils.__Global.BytesOfString("Font"), fonts11);
                fonts12 = new TElPDFDictionary(FPDFFile);
				SBPDFCore.__Global.AddReferenceToDictionary(fonts12, "PDFDocEncoding", CreateReference(num, gen));
				fonts12.Render = true;
				fontdict1.Add(SBUtils.__Global.BytesOfString("Encoding"), fonts12);
				fontdict1.Render = true;
				(AcroForm as TElPDFDictionary).Add(SBUtils.__Global.BytesOfString("DR"), fontdict1);
			}
		}
	}
}
