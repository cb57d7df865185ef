/*
 * Signs a PDF in two separate steps, with the signature value itself produced somewhere else in
 * between. The initiate step opens the PDF, adds one new signature, applies the appearance
 * settings from a Widget, and calls InitiateAsyncOperation. The state this returns is serialized
 * to an XML string and paired with a SHA-1 control hash in a ResultPreSign. The finalize step
 * loads a signed XML state with the same DC XML encoding and calls CompleteAsyncOperation on the
 * prepared PDF. No fields are shared; each public entry point sets the license itself.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using SBUtils;
using SBPDF;
using SBPDFSecurity;
using SBDC;
using System.IO;
using System.Security.Cryptography;
using Alpha.Util.Log;


namespace Alpha.FirmaDistribuida
{
    /// <summary>
    /// Stateless helper class. Every entry point creates and disposes its own document, handler and
    /// async-state objects, so calls do not share anything across invocations.
    /// </summary>
    public static class DistributeSign
    {
        /// <summary>
        /// Runs at the start of every initiate and finalize overload, so the library always has its
        /// license key before any document object is used. Any exception is passed on to the
        /// caller.
        /// </summary>
        private static void loadLic()
        {
            try
            {
                SBUtils.__Global.SetLicenseKey("YOUR_SECUREBLACKBOX_LICENSE_KEY");
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Decodes the bytes with GDI+ so the caller can read pixel dimensions. Image.FromStream
        /// needs its stream to stay open for the image's lifetime, so the MemoryStream is not
        /// disposed here. Bytes that are not a valid image make FromStream throw.
        /// </summary>
        public static Image byteArrayToImage(byte[] byteArrayIn)
        {
            var ms = new MemoryStream(byteArrayIn);
            return Image.FromStream(ms);
        }
        /// <summary>
        /// Copies the Widget's layout and text settings onto a new signature. This replaces the
        /// Invisible and SigningTime values the callers set beforehand. Every appearance setting
        /// lives inside the visible branch, so a widget with Visible false produces an invisible
        /// signature with only SigningTime and Reason set.
        /// </summary>
        private static void configurarFormatoFirma(TElPDFSignature pdfSign, Widget widget)
        {

            // Overwrites the DateTime.UtcNow the caller already assigned, with the same UTC clock
            // reading taken a moment later.
            pdfSign.SigningTime = DateTime.Now.ToUniversalTime();
            if (widget.Reason != null)
                pdfSign.Reason = widget.Reason.ReasonText;

            pdfSign.Invisible = !widget.Visible;
            if (!pdfSign.Invisible)
            {
                // AutoPos is off, so the library does not choose a position and OffsetX/OffsetY
                // are used exactly as the widget gives them on the chosen page.
                pdfSign.WidgetProps.AutoPos = false;
                pdfSign.WidgetProps.OffsetX = widget.X;
                pdfSign.WidgetProps.OffsetY = widget.Y;

                pdfSign.Page = widget.Page;

                // AutoSize is switched off right before the check, so the widget's Width and
                // Height are always applied.
                pdfSign.WidgetProps.AutoSize = false;
                if (!pdfSign.WidgetProps.AutoSize)
                {
                    pdfSign.WidgetProps.Width = widget.Width;
                    pdfSign.WidgetProps.Height = widget.Height;
                }

                pdfSign.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;
                pdfSign.WidgetProps.Rotate = widget.Rotate;

                // The image is decoded only to learn its width and height; the original bytes are
                // stored unchanged as the background data. With AutoStretchBackground off, the
                // picture keeps its own pixel size instead of filling the widget.
                if (widget.BackgroundImage != null)
                {
                    pdfSign.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;
                    var img = byteArrayToImage(widget.BackgroundImage);

                    pdfSign.WidgetProps.Background.Width = img.Width;
                    pdfSign.WidgetProps.Background.Height = img.Height;
                    pdfSign.WidgetProps.Background.Data = widget.BackgroundImage;

                    pdfSign.WidgetProps.Background.ImageType = TSBPDFImageType.pitJPEG;
                    pdfSign.WidgetProps.AutoStretchBackground = false;
                }

                // Standard Helvetica with WinAnsiEncoding covers only single-byte Windows-1252
                // text. For that reason, every string the library converts goes through
                // UTF16ToWin1252, hooked up at the end of this branch.
                TElPDFSimpleFont customFont = new TElPDFSimpleFont();
                customFont.BaseFont = "Helvetica";
                pdfSign.WidgetProps.AddFont(customFont);

                pdfSign.WidgetProps.IgnoreExistingAppearance = false;
                pdfSign.WidgetProps.AutoText = widget.AutoText;

                customFont.EncodingObject = new TElPDFEncoding();
                pdfSign.WidgetProps.AutoFontSize = false;

                pdfSign.WidgetProps.AddFontObject(customFont.EncodingObject);
                customFont.EncodingObject.BaseEncoding = "WinAnsiEncoding";

                // A null caption is turned into an empty string so the label is blanked.
                // AlgorithmInfo and Header are only assigned when non-null, so otherwise they keep
                // whatever the library already holds.
                if (widget.AlgorithmCaption != null)
                    pdfSign.WidgetProps.AlgorithmCaption = widget.AlgorithmCaption;
                else
                    pdfSign.WidgetProps.AlgorithmCaption = "";

                if (widget.AlgorithmInfo != null)
                    pdfSign.WidgetProps.AlgorithmInfo = widget.AlgorithmInfo;

                if (widget.Header != null)
                    pdfSign.WidgetProps.Header = widget.Header;

                pdfSign.WidgetProps.ShowTimestamp = widget.ShowTimestamp;
                pdfSign.WidgetProps.ShowVisualStatus = widget.ShowVisualStatus;

                if (widget.SignerCaption != null)
                    pdfSign.WidgetProps.SignerCaption = widget.SignerCaption;
                else
                    pdfSign.WidgetProps.SignerCaption = "";


                // Each entry becomes one custom text line made of caption and text joined by a
                // space, placed at its own X/Y with its own font size. For example, Caption
                // "Cargo:" and Text "Director" give "Cargo: Director". A null ListTextData makes
                // this foreach throw NullReferenceException.
                foreach (var textData in widget.ListTextData)
                {
                    pdfSign.WidgetProps.CustomText.Add(textData.Caption + " " + textData.Text, textData.X, textData.Y, textData.FontSize);
                }

                // The reason is drawn as a custom text line at its own coordinates, in addition to
                // being stored in the signature's Reason property above.
                if (widget.Reason != null)
                {
                    pdfSign.WidgetProps.CustomText.Add(widget.Reason.ReasonCaption + " " + widget.Reason.ReasonText, widget.Reason.X, widget.Reason.Y, widget.Reason.FontSize);
                }

                pdfSign.WidgetProps.ShowOnAllPages = false;
                pdfSign.WidgetProps.OnConvertStringToAnsi += UTF16ToWin1252;
            }





        }

        /// <summary>
        /// Alternate mapping of a Widget onto a signature. Compared with configurarFormatoFirma, it
        /// turns AutoPos on, forces AutoText and ShowVisualStatus off, and skips ListTextData. It
        /// also leaves AlgorithmCaption and SignerCaption unchanged when they are null. Reason is
        /// read before any null check, so a widget without a Reason throws here.
        /// </summary>
        private static void configurarFormatoFirmav1(TElPDFSignature s, Widget firmaDatos)
        {
            s.SigningTime = DateTime.Now.ToUniversalTime();
            s.Reason = firmaDatos.Reason.ReasonText;

            s.Invisible = !firmaDatos.Visible;
            if (!s.Invisible)
            {
                s.WidgetProps.AutoPos = true;
                s.WidgetProps.OffsetX = firmaDatos.X;
                s.WidgetProps.OffsetY = firmaDatos.Y;

                s.Page = firmaDatos.Page;

                s.WidgetProps.AutoSize = false;
                if (!s.WidgetProps.AutoSize)
                {
                    s.WidgetProps.Width = firmaDatos.Width;
                    s.WidgetProps.Height = firmaDatos.Height;
                }

                s.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;

                if (firmaDatos.BackgroundImage != null)
                {
                    s.WidgetProps.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsCustom;
                    var img = byteArrayToImage(firmaDatos.BackgroundImage);

                    s.WidgetProps.Background.Width = img.Width;
                    s.WidgetProps.Background.Height = img.Height;
                    s.WidgetProps.Background.Data = firmaDatos.BackgroundImage;

                    s.WidgetProps.Background.ImageType = TSBPDFImageType.pitJPEG;
                    s.WidgetProps.AutoStretchBackground = false;
                }

                TElPDFSimpleFont customFont = new TElPDFSimpleFont();
                customFont.BaseFont = "Helvetica";
                s.WidgetProps.AddFont(customFont);

                s.WidgetProps.IgnoreExistingAppearance = false;
                s.WidgetProps.AutoText = false;

                customFont.EncodingObject = new TElPDFEncoding();
                s.WidgetProps.AutoFontSize = false;

                s.WidgetProps.AddFontObject(customFont.EncodingObject);
                customFont.EncodingObject.BaseEncoding = "WinAnsiEncoding";

                if (firmaDatos.AlgorithmCaption != null)
                    s.WidgetProps.AlgorithmCaption = firmaDatos.AlgorithmCaption;
                if (firmaDatos.AlgorithmInfo != null)
                    s.WidgetProps.AlgorithmInfo = firmaDatos.AlgorithmInfo;
                if (firmaDatos.Header != null)
                    s.WidgetProps.Header = firmaDatos.Header;

                s.WidgetProps.ShowTimestamp = firmaDatos.ShowTimestamp;
                s.WidgetProps.ShowVisualStatus = false;

                if (firmaDatos.SignerCaption != null)
                    s.WidgetProps.SignerCaption = firmaDatos.SignerCaption;

                if (firmaDatos.Reason != null)
                {
                    s.WidgetProps.CustomText.Add(firmaDatos.Reason.ReasonCaption + " " + firmaDatos.Reason.ReasonText, firmaDatos.Reason.X, firmaDatos.Reason.Y, firmaDatos.Reason.FontSize);
                }

                s.WidgetProps.ShowOnAllPages = false;
                s.WidgetProps.OnConvertStringToAnsi += UTF16ToWin1252;
            }
        }

        /// <summary>
        /// Handler for OnConvertStringToAnsi. It encodes the UTF-16 string as code page 1252 bytes
        /// to match the WinAnsiEncoding font set up in the appearance methods.
        /// </summary>
        private static byte[] UTF16ToWin1252(object sender, string str)
        {
            Encoding win1252Encoding = Encoding.GetEncoding(1252);
            return win1252Encoding.GetBytes(str);
        }

        /// <summary>
        /// In-memory initiate step. The PDF is opened directly on the caller's stream, with no
        /// copy. The library's global PDF and security setup runs before any document object is
        /// created.
        /// </summary>
        public static ResultPreSign signInitiateAsyncOperation(MemoryStream pdfPreSign, Widget widget)
        {
            loadLic();
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            TElDCAsyncState asyncStateXml;

            using (TElPDFDocument docPreSigned = new TElPDFDocument())
            {
                using (TElPDFPublicKeySecurityHandler handler = new TElPDFPublicKeySecurityHandler())
                {
                    docPreSigned.Open(pdfPreSign);
                    handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
                    handler.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                    // The handler's CustomName is set to "Adobe.PPKMS", alongside a PKCS#7
                    // signature type with a SHA-256 digest algorithm.
                    handler.CustomName = "Adobe.PPKMS";
                    // AddSignature returns the index of the new entry, which is used to fetch the
                    // signature object to configure.
                    TElPDFSignature signatureX = docPreSigned.Signatures[docPreSigned.AddSignature()];
                    signatureX.SignatureType = 1;
                    // This starts the signature as invisible; configurarFormatoFirma then resets
                    // Invisible from widget.Visible.
                    signatureX.Invisible = true;
                    signatureX.Handler = handler;
                    signatureX.SigningTime = DateTime.UtcNow;

                    configurarFormatoFirma(signatureX, widget);
                    // Must run while both the document and the handler are still open. The
                    // returned state outlives the using blocks and is disposed only after it has
                    // been serialized below.
                    asyncStateXml = docPreSigned.InitiateAsyncOperation();

                }
            }

            string xml;
            using (MemoryStream msXML = new MemoryStream())
            {
                // Serializes the state with the DC XML encoding and reads the bytes back as UTF-8.
                // signFinalizeAsyncOperation reverses this exactly, using UTF8.GetBytes and the
                // same encoding.
                asyncStateXml.SaveToStream(msXML, SBDCXMLEnc.__Global.DCXMLEncoding());
                asyncStateXml.Dispose();
                xml = Encoding.UTF8.GetString(msXML.ToArray());
                msXML.Close();
            }

            // A missing reason adds nothing to the hashed text, so the hash then covers only the
            // XML and the fixed suffix.
            string razon = widget.Reason == null ? "" : widget.Reason.ReasonText;

            // Control value over the XML, the reason text and a fixed suffix, in that order. For
            // example, xml "<s/>" with reason "Aprobado" hashes "<s/>Aprobado" followed by the
            // suffix. Anyone recomputing it must concatenate in the same order.
            string myHashcontrol = Util.getHashSha1(xml + razon + "HASH_CONTROL_SALT_PLACEHOLDER");
            // The whole serialized state is written to the debug log along with the reason and the
            // hash.
            MyLog.getLog().Debug("xml:" + xml);
            MyLog.getLog().Debug("razon:" + razon);
            MyLog.getLog().Debug("myHashcontrol:" + myHashcontrol);
            return new ResultPreSign(xml, myHashcontrol);
        }


        /// <summary>
        /// File-based initiate step. The source PDF is first copied over fullPathTempPdf,
        /// overwriting any existing file. Only the copy is opened read/write and prepared, so the
        /// file at fullPathPdf is not opened by this method.
        /// </summary>
        public static ResultPreSign signInitiateAsyncOperation(string fullPathPdf, string fullPathTempPdf, Widget widget)
        {
            loadLic();
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            File.Copy(fullPathPdf, fullPathTempPdf, true);


            TElDCAsyncState asyncStateXml;
            TElPDFDocument docPreSigned;
            TElPDFPublicKeySecurityHandler handler;


            using (FileStream fileStreamPreSigned = new FileStream(fullPathTempPdf, FileMode.Open, FileAccess.ReadWrite))
            {
                using (docPreSigned = new TElPDFDocument())
                {
                    using (handler = new TElPDFPublicKeySecurityHandler())
                    {
                        docPreSigned.Open(fileStreamPreSigned);
                        handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
                        handler.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                        handler.CustomName = "Adobe.PPKMS";
                        TElPDFSignature signatureX = docPreSigned.Signatures[docPreSigned.AddSignature()];
                        signatureX.SignatureType = 1;
                        signatureX.Invisible = true;

                        signatureX.Handler = handler;
                        signatureX.SigningTime = DateTime.UtcNow;

                        configurarFormatoFirma(signatureX, widget);
                        asyncStateXml = docPreSigned.InitiateAsyncOperation();
                    }
                }
                fileStreamPreSigned.Close();
            }



            // Same serialization and control-hash steps as the stream overload. Here they run
            // inside the MemoryStream's using block and return from it.
            using (MemoryStream msXML = new MemoryStream())
            {
                asyncStateXml.SaveToStream(msXML, SBDCXMLEnc.__Global.DCXMLEncoding());
                asyncStateXml.Dispose();

                var xml = Encoding.UTF8.GetString(msXML.ToArray());
                msXML.Close();

                string razon = widget.Reason == null ? "" : widget.Reason.ReasonText;

                string myHashcontrol = Util.getHashSha1(xml + razon + "HASH_CONTROL_SALT_PLACEHOLDER");
                MyLog.getLog().Debug("xml:" + xml);
                MyLog.getLog().Debug("razon:" + razon);
                MyLog.getLog().Debug("myHashcontrol:" + myHashcontrol);


                return new ResultPreSign(xml, myHashcontrol);
            }

        }

        /// <summary>
        /// Variant with no Widget: the signature is never passed to configurarFormatoFirma, so it
        /// stays invisible. Only the XML state is returned, with no control hash.
        /// </summary>
        private static string signInitiateAsyncOperation(string fullPathPdf, string fullPathTempPdf)
        {
            loadLic();
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            File.Copy(fullPathPdf, fullPathTempPdf, true);


            TElDCAsyncState asyncStateXml;
            TElPDFDocument docPreSigned;
            TElPDFPublicKeySecurityHandler handler;


            using (FileStream fileStreamPreSigned = new FileStream(fullPathTempPdf, FileMode.Open, FileAccess.ReadWrite))
            {
                using (docPreSigned = new TElPDFDocument())
                {
                    using (handler = new TElPDFPublicKeySecurityHandler())
                    {
                        docPreSigned.Open(fileStreamPreSigned);
                        handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
                        handler.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
                        handler.CustomName = "Adobe.PPKMS";
                        TElPDFSignature signatureX = docPreSigned.Signatures[docPreSigned.AddSignature()];
                        signatureX.SignatureType = 1;
                        signatureX.Invisible = true;

                        signatureX.Handler = handler;
                        signatureX.SigningTime = DateTime.UtcNow;

                        asyncStateXml = docPreSigned.InitiateAsyncOperation();
                    }
                }
                fileStreamPreSigned.Close();
            }

            string xml;
            using (MemoryStream msXML = new MemoryStream())
            {
                asyncStateXml.SaveToStream(msXML, SBDCXMLEnc.__Global.DCXMLEncoding());
                asyncStateXml.Dispose();
                xml = Encoding.UTF8.GetString(msXML.ToArray());
                msXML.Close();
            }

            return xml;
        }

        /// <summary>
        /// Finishes a signature into the caller's stream. The XML is first loaded into a fresh
        /// async state with the same DC XML encoding used when it was saved. Then
        /// CompleteAsyncOperation combines that state with the PDF in pdfToSigned. Unlike the
        /// initiate overloads, this method does not call the library's global Initialize methods.
        /// </summary>
        public static void signFinalizeAsyncOperation(string signXml, MemoryStream pdfToSigned)
        {
            TElPDFDocument outPdf;
            TElPDFPublicKeySecurityHandler handler;
            TElDCAsyncState asyncState = new TElDCAsyncState();

            loadLic();

            outPdf = new TElPDFDocument();
            handler = new TElPDFPublicKeySecurityHandler();
            using (MemoryStream outXmlStream = new MemoryStream(Encoding.UTF8.GetBytes(signXml)))
            {
                asyncState.LoadFromStream(outXmlStream, SBDCXMLEnc.__Global.DCXMLEncoding());
            }

            try
            {
                handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;

                Stream outStream = pdfToSigned;
                outPdf.CompleteAsyncOperation(outStream, asyncState, handler);
            }
            finally
            {
                handler.Dispose();
                outPdf.Dispose();
            }

            asyncState.Dispose();
        }

        /// <summary>
        /// File-based finish step. CompleteAsyncOperation writes into the file at
        /// fullPathPreSignedPdf, changing it in place. That file is then copied over
        /// fullPathSignedPdf.
        /// </summary>
        public static void signFinalizeAsyncOperation(string signXml, string fullPathPreSignedPdf, string fullPathSignedPdf)
        {
            TElPDFDocument outPdf;
            TElPDFPublicKeySecurityHandler handler;
            TElDCAsyncState asyncState = new TElDCAsyncState();

            loadLic();

            outPdf = new TElPDFDocument();
            handler = new TElPDFPublicKeySecurityHandler();
            using (MemoryStream outXmlStream = new MemoryStream(Encoding.UTF8.GetBytes(signXml)))
            {
                asyncState.LoadFromStream(outXmlStream, SBDCXMLEnc.__Global.DCXMLEncoding());
            }

            try
            {
                handler.SignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
                // Opened read/write because the library completes the signature inside the
                // existing file rather than producing a separate output.
                var outStream = new FileStream(fullPathPreSignedPdf, FileMode.Open, FileAccess.ReadWrite);

                using (outStream)
                {
                    outPdf.CompleteAsyncOperation(outStream, asyncState, handler);
                }
            }
            finally
            {
                handler.Dispose();
                outPdf.Dispose();
            }

            asyncState.Dispose();


            // Runs only when completion succeeded, because an exception above leaves the method
            // before this copy. Any existing file at the destination is overwritten.
            File.Copy(fullPathPreSignedPdf, fullPathSignedPdf, true);
        }
    }
}
