/*
 * Keeps an SBPDF document open on a private in-memory stream. Constructors adopt or copy the input
 * into that stream and open it, edits change the open object model, and Save or SaveAs close the
 * document with saving so the stream holds the result. AddPage appends pages taken from another
 * document by deep-copying their objects through MakeCopy, with a per-source map of object numbers
 * so shared objects are copied once. PDF/A-3 conversion attaches a file, adds an sRGB output
 * intent and then writes XMP metadata built from the Info dictionary, in that order.
 * SetCustomXmpTemplate only stores values that the metadata step reads later, so it has to be
 * called first.
 */
using OblaTec.PDF.SBB.PdfA;
using iText.IO.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.XMP;
using iText.Kernel.XMP.Options;
using iText.Kernel.XMP.Properties;
using SBPDF;
using SBPDFCore;
using SBPDFSecurity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OblaTec.PDF.SBB.Properties;

namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// Class to work with PDF document
    /// </summary>
    public class PdfDocument : TElPDFDocument
    {
        /// <summary>
        /// Backing store the document is opened on and, when closed with saving, written back to;
        /// this instance owns it and disposes it in Dispose(bool).
        /// </summary>
        private readonly MemoryStream stream;
        /// <summary>
        /// Raw XMP packet parsed as the metadata base when AddXmpMetadata runs with a non-default
        /// template; null until SetCustomXmpTemplate is called.
        /// </summary>
        private byte[] customXmpTemplate;
        /// <summary>
        /// Extra XMP properties applied after the Info dictionary values, so they win over them;
        /// may be null.
        /// </summary>
        private XMPPropertyInfo[] customXmpProperties;

        /// <summary>
        /// Creates new instance of the <see cref="PdfDocument"/> from <paramref name="path"/> to PDF file
        /// </summary>
        /// <param name="path">File path to load</param>
        public PdfDocument(string path) : this(new FileStream(path, FileMode.Open, FileAccess.Read))
        {
        }

        /// <summary>
        /// Creates new instance of the <see cref="PdfDocument"/> from <paramref name="pdf"/> data as <see cref="byte"/> array
        /// </summary>
        /// <param name="pdf">PDF data as <see cref="byte"/> array</param>
        public PdfDocument(byte[] pdf) : this(ToExpandableStream(pdf))
        {
        }

        /// <summary>
        /// Copies the bytes into a MemoryStream created without a fixed buffer, so it can grow when
        /// the saved document is larger than the input; a MemoryStream built directly over the
        /// array could not be resized. The position is left at the end and is reset by the Stream
        /// constructor.
        /// </summary>
        private static MemoryStream ToExpandableStream(byte[] pdf)
        {
            var ms = new MemoryStream();
            ms.Write(pdf, 0, pdf.Length);
            return ms;
        }


        /// <summary>
        /// Creates new instance of the <see cref="PdfDocument"/> from <paramref name="source"/> stream
        /// </summary>
        /// <param name="source">Source stream of the PDF</param>
        public PdfDocument(Stream source)
        {
            // Library-wide initialization runs before any SBPDF object is used by this instance.
            SBPDF.__Global.Initialize();

            // A MemoryStream is adopted, not copied, so the caller's stream receives the saved
            // output and is disposed together with this document.
            if (source is MemoryStream stream)
            {
                stream.Position = 0;
                this.stream = stream;
            }
            else
            {
                this.stream = new MemoryStream();

                // Other streams are copied once into memory and then disposed, which also closes
                // the FileStream opened by the path constructor.
                using (source)
                {
                    source.CopyTo(this.stream);
                }
            }

            this.Open(this.stream);
        }

        /// <summary>
        /// Appends one page from another document as the last kid of this document's page tree
        /// root. Every entry of the source page dictionary is deep-copied except Parent, which is
        /// pointed at this root's indirect object. refCaches maps source object numbers to numbers
        /// created here; sharing one map across all pages of a source document makes objects those
        /// pages share, such as a common font, be copied only once.
        /// </summary>
        internal void AddPage(TElPDFPageInfo elPDFPageInfo, Dictionary<int, int> refCaches)
        {
            var docPages = GetDocumentPages();
            var page = docPages.Parent as TElPDFIndirect;
            var newPage = new TElPDFDictionary(PDFFile);
            var pageDict = elPDFPageInfo.PageObject;

            for (int i = 0; i < pageDict.Count; i++)
            {
                var name = pageDict.get_Names(i);
                var value = pageDict.GetItemByName(name);

                if (name == "Parent")
                {
                    newPage.Add(name, CreateReference(page.ObjNumber, page.GenNumber));
                }
                else
                {
                    newPage.Add(name, MakeCopy(value, PDFFile, refCaches));
                }
            }

            newPage.Render = true;
            int num = 0;
            int gen = 0;

            // The new page becomes an indirect object; num and gen receive its numbers for the
            // reference added to Kids.
            CreateIndirectObject(newPage, ref num, ref gen);

            var count = docPages.Count;
            // The root's entries are told apart by type: the numeric one (Count) is raised by one
            // and the array one (Kids) receives the new reference. For example, a root with Count
            // 3 and three kids ends with Count 4 and four kids.
            for (int i = 0; i < count; i++)
            {
                var kid = docPages[i];

                if (kid is TElPDFReal real)
                {
                    real.RealValue++;
                }
                else if (kid is TElPDFArray array)
                {
                    array.Add(CreateReference(num, gen));
                }
            }
        }

        /// <summary>
        /// Recursively copies a source object into pdf, handling names, references, dictionaries,
        /// arrays, numbers, streams and strings; any other kind raises NotSupportedException
        /// carrying its type name. A reference is resolved to its target, which is copied as a new
        /// indirect object whose number is recorded in refCaches under the source number.
        /// </summary>
        internal TElPDFObject MakeCopy(TElPDFObject obj, TElPDFFile pdf, Dictionary<int, int> refCaches)
        {
            if (obj is TElPDFName name)
            {
                return new TElPDFName(this.PDFFile) { Name = name.Name };
            }
            else if (obj is TElPDFRef elPDFRef)
            {
                int num = 0;
                int gen = 0;

                // A source object that was already copied is reused: if source object 12 was
                // copied as 57, every later 12 0 R becomes 57 0 R. This path returns generation 0,
                // since the cache stores only the object number.
                if (refCaches.ContainsKey(elPDFRef.ObjNumber))
                    num = refCaches[elPDFRef.ObjNumber];
                else
                {
                    // A dictionary gets its number recorded before its entries are copied, so a
                    // reference cycle back to it resolves from the cache.
                    if (elPDFRef.Obj.Obj is TElPDFDictionary srcDict)
                    {
                        TElPDFDictionary newRefDict = new TElPDFDictionary(pdf);
                        CreateIndirectObject(newRefDict, ref num, ref gen);
                        refCaches.Add(elPDFRef.ObjNumber, num);

                        for (int i = 0; i < srcDict.Count; i++)
                        {
                            var entryName = srcDict.get_Names(i);
                            newRefDict.Add(entryName, MakeCopy(srcDict.GetItemByName(entryName), pdf, refCaches));
                        }

                        newRefDict.Render = true;
                    }
                    else
                    {
                        // Targets that are not dictionaries are copied first and registered in the
                        // cache afterwards.
                        TElPDFObject copyObj = MakeCopy(elPDFRef.Obj.Obj, pdf, refCaches);
                        CreateIndirectObject(copyObj, ref num, ref gen);
                        refCaches.Add(elPDFRef.ObjNumber, num);
                    }
                }

                return CreateReference(num, gen);
            }
            else if (obj is TElPDFDictionary dict)
            {
                TElPDFDictionary newDict = new TElPDFDictionary(pdf);

                for (int i = 0; i < dict.Count; i++)
                {
                    var name = dict.get_Names(i);
                    var value = dict.GetItemByName(name);

                    newDict.Add(name, MakeCopy(value, pdf, refCaches));
                }

                newDict.Render = true;
                return newDict;
            }
            else if (obj is TElPDFArray array)
            {
                TElPDFArray newArray = new TElPDFArray(pdf);

                for (int i = 0; i < array.Count; i++)
                {
                    var item = array[i];
                    newArray.Add(MakeCopy(item, pdf, refCaches));
                }

                newArray.Render = true;
                return newArray;
            }
            else if (obj is TElPDFReal real)
            {
                return new TElPDFReal(pdf) { RealValue = real.RealValue };
            }
            else if (obj is TElPDFStream stream)
            {
                TElPDFStream streamCopy = new TElPDFStream(pdf);

                // The stream's dictionary is copied like any other, so its references resolve
                // through the same cache; the stream data is assigned from the source stream.
                if (stream.Dict != null)
                {
                    streamCopy.Dict = MakeCopy(stream.Dict, pdf, refCaches) as TElPDFDictionary;
                    streamCopy.Dict.Render = true;
                }

                streamCopy.Stream = stream.Stream;
                return streamCopy;
            }
            else if (obj is TElPDFString str)
            {
                return new TElPDFString(pdf) { Str = str.Str };
            }

            throw new NotSupportedException(obj.GetType().FullName);
        }

        /// <summary>
        /// Extracts content of this PDF document for future work like as creating new PDF from existent content
        /// </summary>
        public void ExtractPageInfo()
        {
            ExtractPagesInformation();
        }

        /// <summary>
        /// Retrieves definition of the producer
        /// </summary>
        protected string GetProducer()
        {
            // Returns an empty string if the Info dictionary has no Producer entry;
            // AddXmpMetadata calls this for every PDF/A conversion.
            var item = GetDocumentInfoDictionary().GetItemByName("Producer");

            if (item == null)
            {
                return string.Empty;
            }

            // The raw entry data is decoded as a PDF text string.
            return SBPDFCore.__Global.DecodeTextString(item.Data);
        }

        /// <summary>
        /// Saves the <see cref="PdfDocument"/> to new <see cref="byte"/> array
        /// </summary>
        /// <param name="dispose">Dispose document and all relevant objects after save. Default is true.</param>
        /// <returns>PDF as a <see cref="byte"/> array</returns>
        public byte[] Save(bool dispose = true)
        {
            // The document was opened on this stream, so closing with saving writes the result
            // there before its bytes are copied out.
            Close(true);
            var bytes = stream.ToArray();
            // With the default true, the document and its backing stream are released after the
            // copy, and the instance is not used again.
            if (dispose)
            {
                Dispose();
                Dispose(true);
            }

            return bytes;
        }

        /// <summary>
        /// Saves the <see cref="PdfDocument"/> to file
        /// </summary>
        /// <param name="path">Full path to the file to store PDF document</param>
        /// <param name="createDirectory">Create directory for specified path if not exist</param>
        public void SaveAs(string path, bool createDirectory = false)
        {
            // Only the directory part is created; a bare file name with no directory skips this.
            if (createDirectory)
            {
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            // Unlike Save, this closes the document but does not dispose it. MemoryStream.WriteTo
            // writes the whole buffer whatever the position, and FileMode.Create replaces an
            // existing file.
            Close(true);
            stream.Position = 0;
            using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                stream.WriteTo(fileStream);
            }
        }

        /// <summary>
        /// Attaches file to this PDF
        /// </summary>
        /// <param name="attachmentStream">Attachment stream</param>
        /// <param name="fileName">File name for attachment</param>
        /// <param name="description">Description of the attachment</param>
        public void AddAttachedFile(Stream attachmentStream, string fileName, string description)
        {
            // Only a lowercase .xml extension gets the text/xml subtype; "invoice.XML" or
            // "data.json" leave it null.
            var extension = Path.GetExtension(fileName);
            string fileSubType = null;

            if (extension == ".xml")
            {
                fileSubType = "text/xml";
            }

            TElPDFArray afArray = new TElPDFArray(PDFFile);
            // The attachment is marked with the Source relationship, and the description also
            // serves as its object name and relationship name.
            PdfEmbedded attachment = new PdfEmbedded()
            {
                Filename = fileName,
                UnicodeFilename = fileName,
                Description = description,
                SubType = fileSubType,
                AssociatedFileRelationship = (short)Pdf.AFRelationshipName.Source,
                ObjectName = description,
                AssociatedFileRelationshipName = description,
            };

            attachment.Init(attachmentStream);

            // Registering and refreshing the attachments comes before the lines below, which read
            // the attachment's stream dictionary and file specification.
            this.FAttachedFiles.Add(attachment);
            this.RefreshAttachedFiles();

            //Setting streamDict.Type = "EmbeddedFile
            attachment.GetStreamDict().Put(PdfName.Type, PdfName.EmbeddedFile, PDFFile);


            // The file specification's indirect object is referenced from a new AF array in the
            // catalog, and that array lists only this attachment.
            var docLevel = attachment.GetFileSpec().Parent as TElPDFIndirect;
            TElPDFRef reference = CreateReference(docLevel.ObjNumber, docLevel.GenNumber);

            afArray.Add(reference);
            afArray.Render = true;

            DocumentCatalog.Add("AF", afArray);
        }

        /// <summary>
        /// Adds an OutputIntents array to the catalog holding one GTS_PDFA1 output intent, whose
        /// DestOutputProfile refers to the embedded sRGB ICC profile stream.
        /// </summary>
        private void AddPdfA3OutputIntent()
        {
            string iccProfileName = "sRGB IEC61966-2.1";
            string OutputCondition = "";
            string RegistryName = "http://www.color.org";
            string Info = "sRGB IEC61966-2.1";

            var outputIntentDictionary = new TElPDFDictionary(PDFFile);
            outputIntentDictionary.Put(PdfName.S, PdfName.GTS_PDFA1, PDFFile);
            outputIntentDictionary.Put(PdfName.Type, PdfName.OutputIntent, PDFFile);
            if (OutputCondition != null)
                outputIntentDictionary.Put(PdfName.OutputCondition, new PdfString(OutputCondition), PDFFile);
            outputIntentDictionary.Put(PdfName.OutputConditionIdentifier, new PdfString(iccProfileName), PDFFile);
            outputIntentDictionary.Put(PdfName.RegistryName, new PdfString(RegistryName), PDFFile);
            outputIntentDictionary.Put(PdfName.Info, new PdfString(Info), PDFFile);

            //Creating ICC Profile Stream
            CustomPdfStream stream = new CustomPdfStream(PDFFile);
            // The profile is parsed only to read its component count; the stream holds the same
            // resource bytes.
            IccProfile profile = IccProfile.GetInstance(Resources.sRGB_Color_Space_Profile);

            stream.Dict = new TElPDFDictionary(PDFFile);
            stream.Stream = Resources.sRGB_Color_Space_Profile;
            stream.AppendLineFeed();

            //Starting an object
            int iccObjectNumber = 0, iccObjectGen = 0;
            // The profile stream gets its object numbers here so the output intent can reference
            // it; its dictionary is filled in afterwards.
            CreateIndirectObject(stream, ref iccObjectNumber, ref iccObjectGen);

            //Setting parameters to the stream dictionary
            stream.Dict.SetItemByName("N", new TElPDFReal(PDFFile) { IntValue = profile.GetNumComponents() });

            // Alternate follows the component count: 1 gives DeviceGray, 3 gives DeviceRGB (the
            // case for this sRGB resource) and 4 gives DeviceCMYK; any other count leaves it
            // unset.
            switch (profile.GetNumComponents())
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
                default:
                    break;
            }

            //Creating a link to ICC Profile in the Output Intent Dictionary
            TElPDFRef reference = new TElPDFRef(PDFFile);
            reference.SetNumbers(iccObjectNumber, iccObjectGen);
            outputIntentDictionary.SetItemByName("DestOutputProfile", reference);

            //Creating an Output Intents array
            TElPDFArray outputIntentsArray = new TElPDFArray(PDFFile);

            //Saving Output Intent Dictionary to buffer
            outputIntentDictionary.Render = true;

            // The output intent dictionary is stored directly in the array, not as an indirect
            // object.
            outputIntentsArray.Add(outputIntentDictionary);
            outputIntentsArray.Render = true;

            //Adding an OutputIntents array to the PDF/A file
            DocumentCatalog.Add("OutputIntents", outputIntentsArray);
        }

        /// <summary>
        /// Stores an XMP template without extra properties; passing null as the params array leaves
        /// the properties null, and AddXmpMetadata skips them.
        /// </summary>
        public void SetCustomXmpTemplate(byte[] xmp)
        {
            SetCustomXmpTemplate(xmp, null);
        }

        /// <summary>
        /// Only stores the values; they take effect when MakePdfA3WithAttachment runs later. The
        /// properties are applied even with the default template, but the buffer is parsed only for
        /// a non-default one.
        /// </summary>
        public void SetCustomXmpTemplate(byte[] xmp, params CustomXmpProperty[] properties)
        {
            customXmpTemplate = xmp;
            customXmpProperties = properties;
        }

        /// <summary>
        /// Builds the XMP packet and links it as the catalog's Metadata stream. Values are set in
        /// this order: conformance level, dc:format, pdf:Producer from GetProducer, the Info
        /// dictionary entries, then the custom properties, so a later setter replaces an earlier
        /// one for the same property.
        /// </summary>
        private void AddXmpMetadata(PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // A missing custom template throws InvalidOperationException here, outside the try, so
            // the XMPException handler does not hide it.
            XMPMeta xmpMeta =
                xmpTemplate == XmpTemplate.Default ?
                XMPMetaFactory.Create() :
                XMPMetaFactory.ParseFromBuffer(customXmpTemplate ?? throw new InvalidOperationException("XmpTemplate custom template need to call SetCustomXmpTemplate(buffer); before MakePdfA3WithAttachment(...)"));

            xmpMeta.SetObjectName("xapmeta");

            // An XMPException makes the document be left without metadata, and the error is not
            // reported; other exceptions still propagate.
            try
            {
                xmpMeta.SetPdfAConformanceLevel(pdfAConformanceLevel);

                xmpMeta.SetProperty(XMPConst.NS_DC, "format", "application/pdf");
                xmpMeta.SetProperty(XMPConst.NS_PDF, "Producer", GetProducer());

                var docInfo = GetDocumentInfoDictionary();

                AddXmpMetadata(docInfo, xmpMeta);

                if (customXmpProperties?.Any() == true)
                {
                    foreach (var property in customXmpProperties)
                    {
                        xmpMeta.SetProperty(property.GetNamespace(), property.GetPath(), property.GetValue());
                    }
                }

                int metaPointerNumber = 0;
                int metaPointerGeneration = 0;

                var xmpMetaSerializeOptions = new SerializeOptions();
                // Padding reserves 2000 bytes of whitespace in the serialized packet.
                xmpMetaSerializeOptions.SetPadding(2000);

                CustomPdfStream metaStream = new CustomPdfStream(PDFFile);
                metaStream.Dict = new TElPDFDictionary(PDFFile);

                metaStream.Stream = XMPMetaFactory.SerializeToBuffer(xmpMeta, xmpMetaSerializeOptions);
                metaStream.AppendLineFeed();

                metaStream.Dict.Put(PdfName.Type, PdfName.Metadata, PDFFile);
                metaStream.Dict.Put(PdfName.Subtype, PdfName.XML, PDFFile);
                metaStream.Dict.Render = true;

                CreateIndirectObject(metaStream, ref metaPointerNumber, ref metaPointerGeneration);

                // Points the catalog's Metadata entry at the new indirect metadata stream.
                DocumentCatalog.SetItemByName(PdfName.Metadata.GetValue(), CreateReference(metaPointerNumber, metaPointerGeneration));
            }
            catch (XMPException)
            {
            }
        }

        /// <summary>
        /// Copies known Info dictionary entries into XMP. Title and Subject go to dc:title and
        /// dc:description in the default language; Keywords, Producer and Trapped go to the PDF
        /// namespace; Creator goes to xmp:CreatorTool; the two dates go to xmp:CreateDate and
        /// xmp:ModifyDate. A null dictionary adds nothing.
        /// </summary>
        private void AddXmpMetadata(TElPDFDictionary docInfo, XMPMeta xmpMeta)
        {
            if (docInfo != null)
            {
                // Creating a cache for the Dictionary. 
                // This is necessary because TElPDFDictionary keys are corrupted after accessing the values.
                long count = docInfo.Count;
                List<string> dictKeys = new List<string>();

                for (int i = 0; i < count; i++)
                {
                    dictKeys.Add(docInfo.get_Names(i));
                }

                string initValue;
                foreach (var key in dictKeys)
                {
                    // Only string and name values are used; any other value type, and any key not
                    // listed below, is skipped.
                    var item = docInfo.GetItemByName(key);

                    if (item != null)
                    {
                        if (item is TElPDFString)
                        {
                            // String values are read again through the library helper and decoded
                            // as text strings, rather than taken from item.
                            initValue = SBPDFCore.__Global.DecodeTextString(SBPDFCore.__Global.GetStringObjectFromDictionary(docInfo, key, false));
                        }
                        else if (item is TElPDFName name)
                        {
                            initValue = name.Name;
                        }
                        else
                        {
                            continue;
                        }

                        if (key == "Title")
                        {
                            xmpMeta.SetLocalizedText(XMPConst.NS_DC, "title", XMPConst.X_DEFAULT, XMPConst.X_DEFAULT, initValue);
                        }
                        else if ("Subject" == key)
                        {
                            xmpMeta.SetLocalizedText(XMPConst.NS_DC, "description", XMPConst.X_DEFAULT, XMPConst.X_DEFAULT, initValue);
                        }
                        else if ("Keywords" == key)
                        {
                            xmpMeta.SetProperty(XMPConst.NS_PDF, "Keywords", initValue);
                        }
                        else if ("Creator" == key)
                        {
                            xmpMeta.SetProperty(XMPConst.NS_XMP, "CreatorTool", initValue);
                        }
                        else if ("Producer" == key)
                        {
                            xmpMeta.SetProperty(XMPConst.NS_PDF, "Producer", initValue);
                        }
                        else if ("CreationDate" == key)
                        {
                            // PDF date strings are converted to the W3C date form used by XMP.
                            xmpMeta.SetProperty(XMPConst.NS_XMP, "CreateDate", PdfDate.GetW3CDate(initValue));
                        }
                        else if ("ModDate" == key)
                        {
                            xmpMeta.SetProperty(XMPConst.NS_XMP, "ModifyDate", PdfDate.GetW3CDate(initValue));
                        }
                        else if ("Trapped" == key)
                        {
                            xmpMeta.SetProperty(XMPConst.NS_PDF, "Trapped", initValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes PDF/A3 with attached file
        /// </summary>
        /// <param name="attachmentStream"></param>
        /// <param name="fileName"></param>
        /// <param name="description"></param>
        /// <param name="pdfAConformanceLevel"></param>
        /// <param name="xmpTemplate"></param>
        public void MakePdfA3WithAttachment(Stream attachmentStream, string fileName, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // A null or empty file name is reported as ArgumentNullException in both cases.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (attachmentStream == null)
            {
                throw new ArgumentNullException(nameof(attachmentStream));
            }

            // The steps run as attachment, then output intent, then XMP metadata; the metadata
            // step reads the Info dictionary and the stored custom template settings at this
            // point.
            AddAttachedFile(attachmentStream, fileName, description);
            AddPdfA3OutputIntent();
            AddXmpMetadata(pdfAConformanceLevel, xmpTemplate);
        }

        /// <summary>
        /// Makes PDF/A3 with attached file
        /// </summary>
        /// <param name="attachmentPath"></param>
        /// <param name="description"></param>
        /// <param name="pdfAConformanceLevel"></param>
        /// <param name="xmpTemplate"></param>
        public void MakePdfA3WithAttachment(string attachmentPath, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // The attachment name is the last segment of the path, and the file is closed when the
            // call returns.
            using (FileStream fileStream = new FileStream(attachmentPath, FileMode.Open, FileAccess.Read))
            {
                MakePdfA3WithAttachment(fileStream, System.IO.Path.GetFileName(attachmentPath), description, pdfAConformanceLevel, xmpTemplate);
            }
        }

        /// <summary>
        /// Makes PDF/A3 with attached file
        /// </summary>
        /// <param name="attachmentData"></param>
        /// <param name="fileName"></param>
        /// <param name="description"></param>
        /// <param name="pdfAConformanceLevel"></param>
        /// <param name="xmpTemplate"></param>
        public void MakePdfA3WithAttachment(byte[] attachmentData, string fileName, string description, PdfAConformanceLevel pdfAConformanceLevel = PdfAConformanceLevel.NONE, XmpTemplate xmpTemplate = XmpTemplate.Default)
        {
            // Any directory part of fileName is removed before it is stored as the attachment
            // name.
            using (MemoryStream stream = new MemoryStream(attachmentData))
            {
                MakePdfA3WithAttachment(stream, System.IO.Path.GetFileName(fileName), description, pdfAConformanceLevel, xmpTemplate);
            }
        }

        /// <summary>
        /// Defines producer for template creation
        /// </summary>
        /// <param name="name">Producer name</param>
        /// <param name="applyToCreator">True to apply producer name also for creator scope</param>
        public void SetProducer(string name, bool applyToCreator = false)
        {
            // Producer is always set; Creator only when applyToCreator is true.
            SetCreatorInfo(name, applyToCreator, true);
        }

        /// <summary>
        /// Defines creator for template creation
        /// </summary>
        /// <param name="name">Creator name</param>
        /// <param name="applyToProducer">True to apply creator name also for producer scope</param>
        public void SetCreator(string name, bool applyToProducer = false)
        {
            SetCreatorInfo(name, true, applyToProducer);
        }

        /// <summary>
        /// Writes name into the Info dictionary's Producer entry, its Creator entry, or both. An
        /// existing string entry is reused; when the key is missing or holds no string, a new
        /// string is added. The values reach XMP only if set before MakePdfA3WithAttachment.
        /// </summary>
        private void SetCreatorInfo(string name, bool applyToCreator = false, bool applyToProducer = false)
        {
            var info = GetDocumentInfoDictionary();

            if (applyToProducer)
            {
                if (!(info.GetItemByName("Producer") is TElPDFString producer))
                {
                    producer = new TElPDFString(PDFFile);
                    info.Add("Producer", producer);
                }

                producer.Str = name;
            }

            if (applyToCreator)
            {
                if (!(info.GetItemByName("Creator") is TElPDFString creator))
                {
                    creator = new TElPDFString(PDFFile);
                    info.Add("Creator", creator);
                }

                creator.Str = name;
            }
        }

        /// <summary>
        /// Releases the base document, closes it without saving, then disposes the backing stream,
        /// including a MemoryStream the caller passed in.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            base.Dispose(Disposing);
            Close(false);
            stream.Dispose();
        }
    }
}
