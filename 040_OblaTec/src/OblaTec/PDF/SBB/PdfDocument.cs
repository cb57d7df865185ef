using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using OblaTec.PDF.SBB.Abstraction;
using OblaTec.PDF.SBB.PdfA;
using OblaTec.PDF.SBB.Properties;
using iText.IO.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.XMP;
using iText.Kernel.XMP.Options;
using iText.Kernel.XMP.Properties;
using SBPDF;
using SBPDFCore;
using CustomXmpProperty = OblaTec.PDF.SBB.PdfA.CustomXmpProperty;

namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// Wraps an SBB PDF document held entirely in memory; edits are written back into the same
    /// MemoryStream by Close(true), so Save and SaveAs read their result from it.
    /// </summary>
    public class PdfDocument : TElPDFDocument
    {
        readonly MemoryStream stream;

        byte[] customXmpTemplate;

        /// <summary>Custom XMP properties</summary>
        private XMPPropertyInfo[] customXmpProperties;

        
        /// <summary>
        /// The FileStream is copied into memory and disposed by the stream constructor, so the file
        /// is not kept open.
        /// </summary>
        public PdfDocument(string path) : this(new FileStream(path, FileMode.Open, FileAccess.Read))
        {

        }

        /// <summary>
        /// The bytes are copied into an expandable MemoryStream, since saving writes the larger
        /// document back into it.
        /// </summary>
        public PdfDocument(byte[] pdf) : this(ToExpandableStream(pdf))
        {

        }

        private static MemoryStream ToExpandableStream(byte[] pdf)
        {
            var ms = new MemoryStream();
            ms.Write(pdf, 0, pdf.Length);
            return ms;
        }

        /// <summary>
        /// A MemoryStream source is used as is, not copied: the caller's buffer is rewound and
        /// receives every later save.
        /// </summary>
        public PdfDocument(Stream source)
        {
            // Global SBB initialisation has to run before any SBB document object is opened.
            SBPDF.__Global.Initialize();

            if (source is MemoryStream m)
            {
                m.Position = 0;
                stream = m;
            }
            else
            {
                stream = new MemoryStream();
                // Any other stream is copied from its current position and then disposed, so the
                // caller must not use it again.
                using (source)
                {
                    source.CopyTo(stream);
                }
            }

            Open(stream);
        }


        /// <summary>
        /// Copies one page from another document into this one; refCaches maps source object
        /// numbers to new ones and must be shared by all pages of one source so shared resources
        /// are copied once.
        /// </summary>
        internal void AddPage(TElPDFPageInfo elPDFPageInfo, Dictionary<int, int> refCaches)
        {
            var pages = GetDocumentPages();

            // The new page's Parent must point to this document's own page tree node, not to the
            // source tree.
            var docIndirect = pages.Parent as TElPDFIndirect;


            var d = new TElPDFDictionary(PDFFile);
            var sourcePageObject = elPDFPageInfo.PageObject;
            for (int i = 0; i < sourcePageObject.Count; i++)
            {
                var name = sourcePageObject[(long)i];
                var item = sourcePageObject.GetItemByName(name);
                // Parent is not copied recursively, since following it would pull in the whole
                // source page tree.
                if (name == "Parent")
                {
                    d.Add(name, CreateReference(docIndirect.ObjNumber, docIndirect.GenNumber));
                    continue;
                }
                d.Add(name, MakeCopy(item, this.PDFFile, refCaches));
            }

            d.Render = true;
            var number = 0;
            var gen = 0;
            // The page dictionary becomes an indirect object; number and gen receive the new
            // object's numbers.
            CreateIndirectObject(d, ref number, ref gen);

            var cnt = pages.Count;
            // Of the page tree entries, the numeric one (Count) is raised by one and the array
            // (Kids) gets the reference; this assumes the root node holds the pages directly.
            for (int i = 0; i < cnt; i++)
            {
                var obj = pages[i];
                if (obj is TElPDFReal real)
                {
                    real.RealValue++;
                }
                else if (obj is TElPDFArray arr)
                {
                    arr.Add(CreateReference(number, gen));
                }
            }
        }


        /// <summary>
        /// Deep copies a PDF object into this document; types other than those handled below raise
        /// NotSupportedException, so objects such as booleans or null values abort the merge.
        /// </summary>
        internal TElPDFObject MakeCopy(TElPDFObject obj, TElPDFFile pdf, Dictionary<int, int> refCaches)
        {
            if (obj is TElPDFName name)
            {
                var n = new TElPDFName(this.PDFFile);
                n.Name = name.Name;
                return n;
            }

            if (obj is TElPDFRef refObj)
            {
                var number = 0;
                var gen = 0;
                // A reference already copied reuses its new object number, which also stops
                // endless recursion on cyclic references.
                if (refCaches.ContainsKey(refObj.ObjNumber))
                {
                    number = refCaches[refObj.ObjNumber];
                }
                else if (refObj.Obj.Obj is TElPDFDictionary refDict)
                {
                    // A dictionary gets its number cached before its entries are copied, so a
                    // cycle back to it, such as an annotation's page, resolves from the cache.
                    var d = new TElPDFDictionary(pdf);
                    CreateIndirectObject(d, ref number, ref gen);
                    refCaches.Add(refObj.ObjNumber, number);
                    for (int i = 0; i < refDict.Count; i++)
                    {
                        var key = refDict[(long)i];
                        d.Add(key, MakeCopy(refDict.GetItemByName(key), pdf, refCaches));
                    }

                    d.Render = true;
                }
                else
                {

                    // Other objects are copied before their own number is cached.
                    var item = MakeCopy(refObj.Obj.Obj, pdf, refCaches);

                    CreateIndirectObject(item, ref number, ref gen);

                    // The key is the source object number only; generation numbers are ignored,
                    // and the cache is valid only within one source document.
                    refCaches.Add(refObj.ObjNumber, number);
                }

                // gen stays 0 on a cache hit, so reused references always carry generation 0.
                return CreateReference(number, gen);
            }

            if (obj is TElPDFDictionary dict)
            {
                var d = new TElPDFDictionary(pdf);
                for (int i = 0; i < dict.Count; i++)
                {
                    var key = dict[(long)i];
                    var item = dict.GetItemByName(key);

                    d.Add(key, MakeCopy(item, pdf, refCaches));
                }

                d.Render = true;
                return d;
            }

            if (obj is TElPDFArray arrary)
            {
                var arr = new TElPDFArray(pdf);
                for (int i = 0; i < arrary.Count; i++)
                {
                    var item = arrary[i];

                    arr.Add(MakeCopy(item, pdf, refCaches));
                }

                arr.Render = true;

                return arr;
            }

            if (obj is TElPDFReal real)
            {
                var r = new TElPDFReal(pdf);
                r.RealValue = real.RealValue;
                return r;
            }

            if (obj is TElPDFStream stream)
            {
                var s = new TElPDFStream(pdf);

                if (stream.Dict != null)
                {
                    s.Dict = MakeCopy(stream.Dict, pdf, refCaches) as TElPDFDictionary;
                    s.Dict.Render = true;
                }

                // The stream body is shared rather than copied; only the dictionary is rebuilt.
                s.Stream = stream.Stream;
                return s;
            }

            if (obj is TElPDFString str)
            {
                var s = new TElPDFString(pdf);

                s.Str = str.Str;
                return s;
            }

            throw new NotSupportedException(obj.GetType().FullName);
        }

        public void ExtractPageInfo()
        {
            ExtractPagesInformation();
        }

        /// <summary>
        /// Gets the document's producer name. A PDF producer can be understood as the logic creator of the PDF and the specific is used to generate the PDF.
        /// </summary>
        /// <returns>The producer associated with this <see cref="PdfDocument"/>.</returns>
        protected string GetProducer()
        {
            // A document without an info dictionary or a Producer entry gives an empty name.
            return SBPDFCore.__Global.DecodeTextString(GetDocumentInfoDictionary()?.GetItemByName("Producer")?.Data);
        }

        /// <summary>
        /// Close(true) writes the changes into the memory stream before it is read; with dispose
        /// false the document stays usable, although closed.
        /// </summary>
        public byte[] Save(bool dispose=true)
        {
            Close(true);
            var result = this.stream.ToArray();
            if (dispose)
            {
                Dispose();
                Dispose(true);
            }
            return result;
        }


        /// <summary>
        /// Saves all changes made to the document. The filter determines where the file will be saved.
        /// </summary>
        /// <param name="path">Path to save to.</param>
        /// <param name="createDirectory">Create new directory if not exist.</param>
        public void SaveAs(string path, bool createDirectory = false)
        {
            if (createDirectory) //Check the flag
            {
                //Create the directory.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(path)) && !Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
            }

            Close(true);

            // Rewound so WriteTo starts from the beginning; WriteTo writes the whole buffer
            // regardless of position.
            stream.Position = 0;

            using (var fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                stream.WriteTo(fs);
            }
        }

        /// <summary>
        /// Embeds a file and lists its file spec in the catalog's AF array; only the .xml extension
        /// gets a MIME subtype, other files have none.
        /// </summary>
        public void AddAttachedFile(Stream attachmentStream, string fileName, string description)
        {
            var extension = Path.GetExtension(fileName);
            string subtype = null;
            if (extension == ".xml")
            {
                subtype = "text/xml";
            }

            // An indirect AF array is followed, and the catalog keeps its reference to it.
            TElPDFObject af = DocumentCatalog.GetItemByName("AF");
            TElPDFArray af_array = ((af as TElPDFRef)?.Obj?.Obj ?? af) as TElPDFArray ?? new TElPDFArray(PDFFile);
        
            PdfEmbedded fileAttachment = new PdfEmbedded()
            {
                Filename = fileName,
                UnicodeFilename = fileName,
                Description = description,
                SubType = subtype,
                AssociatedFileRelationshipName = description,
                AssociatedFileRelationship = (short)TElPDFFileAttachment.TElPDFFileAttachmentRelType.frtAlternative,
                ObjectName = description,
            };
            fileAttachment.Init(attachmentStream);

            // The attachment must be in FAttachedFiles before RefreshAttachedFiles, which creates
            // the file spec and stream objects used below.
            FAttachedFiles.Add(fileAttachment);

            // this implicitly adds the file attachment to the file spec, as if we added it manually as a second step
            RefreshAttachedFiles();

            // Per the PDF spec, this is not a NameTree - it is an array of File Specifications, we want to add the current
            // files file spec to the array.
            fileAttachment.GetStreamDict().Put(PdfName.Type, PdfName.EmbeddedFile, PDFFile);

            // The file spec has to be an indirect object by now, otherwise this cast yields null
            // and the next line throws.
            var fileSpecIndirect = fileAttachment.GetFileSpec().Parent as TElPDFIndirect;
            var fileSpecRef = CreateReference(fileSpecIndirect.ObjNumber, fileSpecIndirect.GenNumber);
            af_array.Add(fileSpecRef);
            af_array.Render = true;

            // The catalog keeps one AF array, which each attached file joins.
            DocumentCatalog.SetItemByName("AF", af_array.Parent is TElPDFIndirect ? af : af_array);
        }

        /// <summary>
        /// Adds one output intent using the embedded sRGB ICC profile, which PDF/A needs for device
        /// dependent colour.
        /// </summary>
        private void AddPdfA3OutputIntent()
        {
            string desID = "sRGB IEC61966-2.1";
            // Because this is empty, never null, OutputCondition is always written, as an empty
            // string.
            string desCondition = string.Empty;
            string desRegistryName = "http://www.color.org";
            string desInfo = "sRGB IEC61966-2.1";

            var outputIntents = new TElPDFDictionary(PDFFile);

            outputIntents.Put(PdfName.S, PdfName.GTS_PDFA1, PDFFile);
            outputIntents.Put(PdfName.Type, PdfName.OutputIntent, PDFFile);
            if (desCondition != null)
            {
                outputIntents.Put(PdfName.OutputCondition, new PdfString(desCondition), PDFFile);
            }
            outputIntents.Put(PdfName.OutputConditionIdentifier, new PdfString(desID), PDFFile);
            outputIntents.Put(PdfName.RegistryName, new PdfString(desRegistryName), PDFFile);
            outputIntents.Put(PdfName.Info, new PdfString(desInfo), PDFFile);

            var stream = new CustomPdfStream(PDFFile);

            var iccProfile = IccProfile.GetInstance(OblaTec.PDF.SBB.Properties.Resources.sRGB_Color_Space_Profile);

            stream.Dict = new TElPDFDictionary(PDFFile);
            stream.Stream = OblaTec.PDF.SBB.Properties.Resources.sRGB_Color_Space_Profile;
            // The profile bytes are the stream body; the line feed ends it before endstream.
            stream.AppendLineFeed();

            var number = 0;
            var gen = 0;
            CreateIndirectObject(stream, ref number, ref gen);

            // N and Alternate must match the profile's component count; counts other than 1, 3 or
            // 4 leave Alternate unset.
            stream.Dict.SetItemByName("N", new TElPDFReal(PDFFile) { IntValue = iccProfile.GetNumComponents() });
            switch (iccProfile.GetNumComponents())
            {
                case 1:
                    stream.Dict.SetItemByName("Alternate", new TElPDFName(PDFFile) { Name = "DeviceGray" });
                    break;
                case 3:
                    stream.Dict.SetItemByName("Alternate", new TElPDFName(PDFFile) { Name = "DeviceRGB" });
                    break;
                case 4:
                    stream.Dict.SetItemByName("Alternate", new TElPDFName(PDFFile) { Name = "DeviceCMYK" });
                    break;
            }

            var r = new TElPDFRef(PDFFile);

            r.SetNumbers(number, gen);

            outputIntents.SetItemByName("DestOutputProfile", r);
            outputIntents.Render = true;

            var arr = new TElPDFArray(PDFFile);
            arr.Add(outputIntents);
            arr.Render = true;

            // Adding this again would create a second OutputIntents entry in the catalog.
            DocumentCatalog.Add("OutputIntents", arr);

        }

        public void SetCustomXmpTemplate(byte[] xmp)
        {
            SetCustomXmpTemplate(xmp, null);
        }

        /// <summary>
        /// Stores the template for a later MakePdfA3WithAttachment call with XmpTemplate.Custom;
        /// properties may be null.
        /// </summary>
        public void SetCustomXmpTemplate(byte[] xmp, params CustomXmpProperty[] properties)
        {
            customXmpTemplate = xmp;
            customXmpProperties = properties;
        }

        private void AddXmpMetadata(PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // The custom template must be set before this runs, otherwise
            // InvalidOperationException is thrown.
            XMPMeta xmp = xmpTemplate == XmpTemplate.Default
                ? XMPMetaFactory.Create()
                : XMPMetaFactory.ParseFromBuffer(customXmpTemplate ?? throw new InvalidOperationException("XmpTemplate custom template need to call SetCustomXmpTemplate(buffer); before MakePdfA3WithAttachment(...)"));
            xmp.SetObjectName("xapmeta");
            try
            {
                xmp.SetPdfAConformanceLevel(pdfAConformanceLevel);

                // XMP properties
                xmp
                    .SetProperty(
                        XMPConst.NS_DC,
                        DublinCoreProperties.FORMAT, "application/pdf");

                // PDF properties
                xmp
                    .SetProperty(
                        XMPConst.NS_PDF,
                        AdobePDFProperties.PRODUCER,
                        GetProducer());

                // All custom definitions aloud be set after standard schemes since it allows user to redefine it
                var info = GetDocumentInfoDictionary();
                // Info dictionary values are written after the format and producer, so a Producer
                // in the dictionary replaces the value set above.
                AddXmpMetadata(info, xmp);

                // Custom properties are applied last so they can override anything set earlier.
                if (customXmpProperties?.Any() == true)
                {
                    foreach (XMPPropertyInfo customProperty in customXmpProperties)
                    {
                        xmp.SetProperty(customProperty.GetNamespace(), customProperty.GetPath(), customProperty.GetValue());
                    }
                }

                var number = 0;
                var gen = 0;

                var options = new SerializeOptions();
                // Padding leaves room to rewrite the XMP in place later without moving the stream.
                options.SetPadding(2000);

                var metadata = new CustomPdfStream(PDFFile);
                metadata.Dict = new TElPDFDictionary(PDFFile);
                metadata.Stream = XMPMetaFactory.SerializeToBuffer(xmp, options);
                metadata.AppendLineFeed();
                metadata.Dict.Put(PdfName.Type, PdfName.Metadata, PDFFile);
                metadata.Dict.Put(PdfName.Subtype, PdfName.XML, PDFFile);

                metadata.Dict.Render = true;

                CreateIndirectObject(metadata, ref number, ref gen);

                // Any existing catalog Metadata entry is replaced.
                DocumentCatalog.SetItemByName(PdfName.Metadata.GetValue(), CreateReference(number, gen));
            }
            catch (XMPException)
            {

            }
        }

        private void AddXmpMetadata(TElPDFDictionary docInfo, XMPMeta xmpMeta)
        {
            if (docInfo == null)
            {
                return;
            }
            TElPDFObject infoObj;
            String key;
            /* All document info properties should be placed into xmp structure
			*  according to the following implementation note (see ISO-190005-1, A.7):
			*  "The document information dictionary is deprecated in PDF 2.0, and
			*  should be removed in a future edition of ISO 32000. PDF 2.0 processors
			*  are strongly encouraged to follow the recommendations in this sub-clause
			*  to ensure their output will render predictably in all processors
			*  regardless of version."
			*/
            int cnt = (int)docInfo.Count;
            // Keys are collected first so the dictionary is not enumerated while entries are being
            // read.
            var names = new List<string>();
            for (int i = 0; i < cnt; ++i)
            {
                names.Add(docInfo[(long)i]);
            }
            foreach (String dicKey in names)
            {
                infoObj = docInfo.GetItemByName(dicKey);
                if (infoObj != null)
                {
                    if (infoObj is TElPDFString)
                    {
                        // key holds the decoded value of the entry, not its name.
                        key = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(docInfo, dicKey, false));
                    }
                    else if (infoObj is TElPDFName)
                    {
                        key = ((TElPDFName)infoObj).Name;
                    }
                    else
                    {
                        continue;
                    }
                    if ("Title" == dicKey)
                    {
                        xmpMeta.SetLocalizedText(XMPConst.NS_DC, DublinCoreProperties.TITLE, "x-default", "x-default", key);
                    }
                    else if ("Author" == dicKey)
                    {
                    }
                    else if ("Subject" == dicKey)
                    {
                        xmpMeta.SetLocalizedText(XMPConst.NS_DC, DublinCoreProperties.DESCRIPTION, "x-default", "x-default", key);
                    }
                    else if ("Keywords" == dicKey)
                    {
                        xmpMeta.SetProperty(XMPConst.NS_PDF, AdobePDFProperties.KEYWORDS, key);
                    }
                    else if ("Creator" == dicKey)
                    {
                        xmpMeta.SetProperty(XMPConst.NS_XMP, XMPConst.CREATOR_TOOL, key);
                    }
                    else if ("Producer" == dicKey)
                    {
                        xmpMeta.SetProperty(XMPConst.NS_PDF, AdobePDFProperties.PRODUCER, key);
                    }
                    else if ("CreationDate" == dicKey)
                    {
                        // Dates are converted from PDF date syntax, for example D:20200101120000,
                        // to the W3C form that XMP expects.
                        xmpMeta.SetProperty(XMPConst.NS_XMP, XMPConst.CREATE_DATE, PdfDate.GetW3CDate(key));
                    }
                    else if ("ModDate" == dicKey)
                    {
                        xmpMeta.SetProperty(XMPConst.NS_XMP, XMPConst.MODIFY_DATE, PdfDate.GetW3CDate(key));
                    }
                    else if ("Trapped" == dicKey)
                    {
                        xmpMeta.SetProperty(XMPConst.NS_PDF, AdobePDFProperties.TRAPPED, key);
                    }
                }
            }
        }

        /// <summary>
        /// Generates a PDF/A-3a or PDF/A-3b output with an attachment.
        /// </summary>
        /// <param name="attachmentStream">The Stream representation to attach inside the PDF.</param>
        /// <param name="fileName">The name of the attachment, for example "foo.xml".</param>
        /// <param name="xmpTemplate">The target template within which metadata should be included.</param>
        /// <param name="pdfAConformanceLevel">Specify the target PDF/A-3 conformance level.
        /// Passing <see cref="PdfAConformanceLevel.NONE"/> will not set a PDF/A conformance level, this can be used with <see cref="XmpTemplate.Custom"/> template with own defined properties.
        /// </param>
        /// <param name="description">The description of the attachment.</param>
        public void MakePdfA3WithAttachment(Stream attachmentStream, string fileName, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // An empty file name is rejected as well, though ArgumentNullException is still
            // thrown.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (attachmentStream == null)
            {
                throw new ArgumentNullException(nameof(attachmentStream));
            }

            // The attachment, output intent and metadata are all needed; calling this twice
            // duplicates the OutputIntents entry.
            AddAttachedFile(attachmentStream, fileName, description);
            AddPdfA3OutputIntent();
            AddXmpMetadata(pdfAConformanceLevel, xmpTemplate);
        }

        /// <summary>
        /// Generates a PDF/A-3a or PDF/A-3b output with an attachment.
        /// </summary>
        /// <param name="attachmentPath">File path to attachment to attach inside the PDF.</param>
        /// <param name="description">The description of the attachment.</param>
        /// <param name="pdfAConformanceLevel">Specify the target PDF/A-3 conformance level.
        /// Passing <see cref="PdfAConformanceLevel.NONE"/> will not set a PDF/A conformance level, this can be used with <see cref="XmpTemplate.Custom"/> template with own defined properties.
        /// </param>
        /// <param name="xmpTemplate">The target template within which metadata should be included.</param>
        public void MakePdfA3WithAttachment(string attachmentPath, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            using (var fs = new FileStream(attachmentPath, FileMode.Open, FileAccess.Read))
            {
                MakePdfA3WithAttachment(fs, Path.GetFileName(attachmentPath), description, pdfAConformanceLevel, xmpTemplate);
            }
        }

        /// <summary>
        /// Generates a PDF/A-3a or PDF/A-3b output with an attachment.
        /// </summary>
        /// <param name="attachmentData">Byte array representation of the attachment to attach inside the PDF.</param>
        /// <param name="fileName">The name of the attachment, for example "foo.xml".</param>
        /// <param name="description">The description of the attachment.</param>
        /// <param name="pdfAConformanceLevel">Specify the target PDF/A-3 conformance level.
        /// Passing <see cref="PdfAConformanceLevel.NONE"/> will not set a PDF/A conformance level, this can be used with <see cref="XmpTemplate.Custom"/> template with own defined properties.
        /// </param>
        /// <param name="xmpTemplate">The target template within which metadata should be included.</param>
        public void MakePdfA3WithAttachment(byte[] attachmentData, string fileName, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            using (var ms = new MemoryStream(attachmentData))
            {
                MakePdfA3WithAttachment(ms, Path.GetFileName(fileName), description, pdfAConformanceLevel, xmpTemplate);
            }
        }


        /// <summary>
        /// Sets the PRODUCER key in the 'Producer' entry in the document information dictionary.
        /// </summary>
        public void SetProducer(string name, bool applyToCreator = false)
        {
            SetCreatorInfo(name, applyToCreator, true);
        }

        /// <summary>
        /// Sets the CREATOR key in the 'Creator' entry in the document information dictionary.
        /// </summary>
        public void SetCreator(string name, bool applyToProducer = false)
        {
            SetCreatorInfo(name, true, applyToProducer);
        }

        /// <summary>
        /// Producer and Creator entries that are missing, or are not strings, get a new string
        /// entry added for them; a trailer without Info gets a new information dictionary.
        /// </summary>
        private void SetCreatorInfo(string name, bool applyToCreator = false, bool applyToProducer = false)
        {
            var info = GetDocumentInfoDictionary();
            if (info == null)
            {
                info = new TElPDFDictionary(PDFFile) { Render = true };
                var number = 0;
                var gen = 0;
                CreateIndirectObject(info, ref number, ref gen);
                PDFFile.Trailer.SetItemByName("Info", CreateReference(number, gen));
            }
            if (applyToProducer)
            {
                var producer = info.GetItemByName("Producer") as TElPDFString;
                if (producer == null)
                {
                    producer = new TElPDFString(PDFFile);
                    info.Add("Producer", producer);
                }
                producer.Str = name;
            }

            if (applyToCreator)
            {
                var producer = info.GetItemByName("Creator") as TElPDFString;
                if (producer == null)
                {
                    producer = new TElPDFString(PDFFile);
                    info.Add("Creator", producer);
                }
                producer.Str = name;
            }
        }

        /// <summary>
        /// The base is disposed first; then the document is closed without saving and the backing
        /// stream is released, including a caller's MemoryStream.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            base.Dispose(Disposing);
            Close(false);
            stream.Dispose();
        }
    }
}
