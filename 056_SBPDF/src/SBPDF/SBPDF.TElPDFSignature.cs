/*
 * Stores the settings for the visible appearance of a PDF signature widget: display flags, size
 * and offset, font sizes, captions, background, custom appearance data and content, and the pages
 * that carry the widget. Most members are plain property wrappers over internal fields whose
 * defaults the constructor sets. Rotate and the page-placement members add normalization and
 * bounds checks. The page flag array gets one entry per page, sized once at construction from the
 * owning signature's owner. Fonts, font objects and images added to the lists are owned here, and
 * the Clear methods and Destroy free them.
 */
using System;
using SBUtils;
using SBPKCS7;
using SBMath;
using SBRandom;
using SBStrUtils;
using SBX509;
using SBASN1;
using SBPublicKeyCrypto;



namespace SBPDF
{
    public class TElPDFSignatureWidgetProps : TSBDisposableBase
    {
        /// <summary>
        /// The owning signature, which may be null. Its FOwner is read for PageInfoCount when the
        /// page flags are sized.
        /// </summary>
        internal TElPDFSignature FOwner;
        internal bool FPrint;
        internal bool FNoZoom;
        internal bool FNoRotate;
        internal bool FNoView;
        internal bool FReadOnly;
        internal bool FLocked;
        internal bool FToggleNoView;
        internal bool FLockedContents;

        internal bool FShowTimestamp;

        internal string FHeader;
        internal string FSignerInfo;
        internal string FAlgoInfo;
        internal bool FAutoAdjustEncoding;
        internal bool FAutoText;
        internal bool FAutoFontSize;
        internal bool FAutoSize;
        internal bool FAutoPos;
        internal bool FAutoStretchBackground;

        internal int FWidth;
        internal int FHeight;
        internal int FOffsetX;
        internal int FOffsetY;

        internal double FTitleFontSize;
        internal double FTimestampFontSize;
        internal double FSectionTitleFontSize;
        internal double FSectionTextFontSize;
        internal TElPDFImage FBackground;
        internal TSBPDFWidgetBackgroundStyle FBackgroundStyle;
        /// <summary>
        /// Stretch factors default to 66 on both axes and are stored as given, with no range check.
        /// </summary>
        internal double FStretchX;
        internal double FStretchY;
        /// <summary>
        /// Holds 0, 90, 180 or 270 when written by the constructor or SetRotate.
        /// </summary>
        internal int FRotate;

        internal string FSignerCaption;
        internal string FAlgorithmCaption;
        internal string FDateCaptionFormat;

        internal byte[] FCustomAppearance;
        internal bool FIgnoreExistingAppearance;

        /// <summary>
        /// These three lists hold TElPDFCustomFont, TElPDFCustomFontObject and TElPDFImage objects
        /// respectively. The Clear methods cast each entry to that type, so no other type may be
        /// added.
        /// </summary>
        internal ArrayList FFontList;

        internal ArrayList FFontObjectList;

        internal ArrayList FImageList;

        internal TElPDFSignatureWidgetTextList FCustomText;

        /// <summary>
        /// One flag per page, indexed from 0. Its length is fixed in the constructor and nothing in
        /// this class resizes it, so every index check uses its current length.
        /// </summary>
        internal bool[] FPagesToPlaceOn;

        /// <summary>
        /// AddFont turns this on when it adds a CID font.
        /// </summary>
        internal bool FSaveStringsInUnicodeEncoding;

        internal bool FHideDefaultText;

        internal bool FCompressWidgetData;

        internal string FCustomBackgroundContentStream;

        internal bool FShowVisualStatus;

        internal string FCustomVisualStatusMatrix;

        internal DateTime FSigningTime;

        /// <summary>
        /// Accepts indexes from 0 to length minus one, and a null array counts as length 0. With 3
        /// pages, index 3 or -1 raises EElPDFError 720899 with the index in the message.
        /// </summary>
        internal bool GetPagesToPlaceOn(int Index)
        {
            bool result;
            if (((Index >= 0) ? (Index < ((FPagesToPlaceOn != null) ? FPagesToPlaceOn.Length : 0)) : false))
                result = FPagesToPlaceOn[Index];
            else
                throw new SBPDFCore.EElPDFError(720899, "Index out of bounds ({0})", Index);
            return result;
        }

        /// <summary>
        /// Returns true when no flag is false. With zero pages the loop body never runs, so the
        /// result is true; with [true, false] the loop stops at index 1 and returns false.
        /// </summary>
        internal bool GetShowOnAllPages()
        {
            {
                int index;
                // The length is read behind a null check, so a missing array behaves as zero pages
                // instead of throwing.
                object tempobj1 = (FPagesToPlaceOn != null) ? ((Array)FPagesToPlaceOn) : null;
                int tempindex0 = 0;
                int tempcount0 = (tempobj1 != null) ? ((Array)tempobj1).Length : 0;
                int tempindex1 = tempcount0 - 1;
                for (index = tempindex0; (index <= tempindex1); index++)
                {
                    if (!FPagesToPlaceOn[index])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same bounds rule as GetPagesToPlaceOn; an out-of-range write throws instead of growing
        /// the array.
        /// </summary>
        internal void SetPagesToPlaceOn(int Index, bool Value)
        {
            if (((Index >= 0) ? (Index < ((FPagesToPlaceOn != null) ? FPagesToPlaceOn.Length : 0)) : false))
                FPagesToPlaceOn[Index] = Value;
            else
                throw new SBPDFCore.EElPDFError(720899, "Index out of bounds ({0})", Index);
        }

        /// <summary>
        /// Brings the value into 0..359 before checking it. C# % keeps the sign of the dividend, so
        /// -90 % 360 is -90, which the next step lifts to 270. 450 becomes 90, while 45 stays 45
        /// and is rejected with error 720900, leaving FRotate unchanged.
        /// </summary>
        internal void SetRotate(int Value)
        {
            Value %= (int)(360);
            if ((Value < 0))
            {
                Value += 360;
            }

            if (((Value != 0) && (Value != 90) && (Value != 180) && (Value != 270)))
                throw new SBPDFCore.EElPDFError(720900, "The number of degrees must be a multiple of 90.");
            else
                FRotate = Value;
        }

        /// <summary>
        /// True sets every page flag. False keeps only the first page that is already set and
        /// clears the rest, so the widget ends up on exactly one page whenever there is at least
        /// one page.
        /// </summary>
        internal void SetShowOnAllPages(bool Value)
        {
            if (Value)
            {
                int i;
                object tempobj2 = (FPagesToPlaceOn != null) ? ((Array)FPagesToPlaceOn) : null;
                int tempindex2 = 0;
                int tempcount2 = (tempobj2 != null) ? ((Array)tempobj2).Length : 0;
                int tempindex3 = tempcount2 - 1;
                for (i = tempindex2; (i <= tempindex3); i++)
                {
                    FPagesToPlaceOn[i] = true;
                }
            }
            else
            {
                // first records the lowest set index. Once it is found, every later flag is
                // cleared, true ones included; for example [false, true, true] becomes [false,
                // true, false].
                int first = -1;
                int i;
                object tempobj3 = (FPagesToPlaceOn != null) ? ((Array)FPagesToPlaceOn) : null;
                int tempindex4 = 0;
                int tempcount3 = (tempobj3 != null) ? ((Array)tempobj3).Length : 0;
                int tempindex5 = tempcount3 - 1;
                for (i = tempindex4; (i <= tempindex5); i++)
                {
                    if (((first < 0) && FPagesToPlaceOn[i]))
                        first = i;
                    else
                        FPagesToPlaceOn[i] = false;
                }

                // If no page was set, page 0 is chosen, so turning off all-pages never leaves the
                // widget on no page; an empty array is left as it is.
                if ((((first < 0) && ((FPagesToPlaceOn != null) ? ((Array)FPagesToPlaceOn).Length : 0) > 0)))
                    FPagesToPlaceOn[0] = true;
            }
        }

        /// <summary>
        /// Counts set flags and returns as soon as it meets the second one, so [true, false, true]
        /// returns true at index 2. No set flag, a single one, or a null array gives false.
        /// </summary>
        internal bool ShowOnMoreThanOnePage()
        {
            {
                int i;
                int found;
                found = 0;
                object tempobj4 = (FPagesToPlaceOn != null) ? ((Array)FPagesToPlaceOn) : null;
                int tempindex6 = 0;
                int tempcount4 = (tempobj4 != null) ? ((Array)tempobj4).Length : 0;
                int tempindex7 = tempcount4 - 1;
                for (i = tempindex6; (i <= tempindex7); i++)
                {
                    if (FPagesToPlaceOn[i])
                    {
                        if ((found > 0))
                            return true;

                        found++;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Besides the defaults, the constructor creates the background image, the three object
        /// lists and the custom text list; Destroy frees all of them.
        /// </summary>
        public TElPDFSignatureWidgetProps(TElPDFSignature Owner)
        {
            FOwner = Owner;
            FPrint = true;
            FLocked = true;
            FNoZoom = false;
            FNoRotate = false;
            FNoView = false;
            FReadOnly = false;
            FToggleNoView = false;
            FLockedContents = false;
            FHeader = SBStrUtils.__Global.EmptyString;
            FSignerInfo = SBStrUtils.__Global.EmptyString;
            FAlgoInfo = SBStrUtils.__Global.EmptyString;
            FAutoAdjustEncoding = true;
            FAutoText = true;
            FAutoFontSize = true;
            FAutoSize = true;
            FAutoPos = true;
            FAutoStretchBackground = true;
            FShowTimestamp = true;
            FWidth = 70;
            FHeight = 70;
            FOffsetX = 0;
            FOffsetY = 0;
            FTitleFontSize = 8.77;
            FTimestampFontSize = 4.89;
            FSectionTitleFontSize = 7;
            FSectionTextFontSize = 5;
            FBackground = new TElPDFImage();
            FBackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsDefault;
            FStretchX = 66;
            FStretchY = 66;
            FRotate = 0;
            FSignerCaption = "Signer:";
            FAlgorithmCaption = "Public key:";
            FDateCaptionFormat = SBStrUtils.__Global.EmptyString;
            SBUtils.__Global.SetLength(ref FCustomAppearance, 0);
            FIgnoreExistingAppearance = false;
            FFontList = new ArrayList();
            FFontObjectList = new ArrayList();
            FImageList = new ArrayList();
            // The page count is used only when both the signature and its owner exist. Otherwise
            // the array has length 0, and every indexed read or write throws.
            if (((FOwner != null) && (FOwner.FOwner != null)))
            {
                SBUtils.__Global.SetLength(ref FPagesToPlaceOn, FOwner.FOwner.PageInfoCount);
            }
            else
            {
                SBUtils.__Global.SetLength(ref FPagesToPlaceOn, 0);
            }

            FSaveStringsInUnicodeEncoding = false;
            FCustomText = new TElPDFSignatureWidgetTextList();
            FHideDefaultText = false;
            FCompressWidgetData = false;
            FCustomBackgroundContentStream = SBStrUtils.__Global.EmptyString;
            FShowVisualStatus = false;
            FCustomVisualStatusMatrix = SBStrUtils.__Global.EmptyString;
            FSigningTime = SBUtils.__Global.EmptyDateTime();
        }

        /// <summary>
        /// Each field goes through an object temporary because a ref argument must match the
        /// parameter type exactly. The result is then cast back to write the field.
        /// </summary>
        public override void Destroy()
        {
            object tempobj5 = FCustomText;
            SBUtils.__Global.FreeAndNil(ref tempobj5);
            FCustomText = (TElPDFSignatureWidgetTextList)tempobj5;
            object tempobj6 = FBackground;
            SBUtils.__Global.FreeAndNil(ref tempobj6);
            FBackground = (TElPDFImage)tempobj6;
            // Each list is emptied, which frees its items, before the list itself is freed, since
            // the Clear methods iterate the list.
            ClearFonts();
            object tempobj7 = FFontList;
            SBUtils.__Global.FreeAndNil(ref tempobj7);
            FFontList = (ArrayList)tempobj7;
            ClearFontObjects();
            object tempobj8 = FFontObjectList;
            SBUtils.__Global.FreeAndNil(ref tempobj8);
            FFontObjectList = (ArrayList)tempobj8;
            ClearImages();
            object tempobj9 = FImageList;
            SBUtils.__Global.FreeAndNil(ref tempobj9);
            FImageList = (ArrayList)tempobj9;
            SBUtils.__Global.ReleaseString(ref FHeader);
            SBUtils.__Global.ReleaseString(ref FSignerInfo);
            SBUtils.__Global.ReleaseString(ref FAlgoInfo);
            SBUtils.__Global.ReleaseString(ref FSignerCaption);
            SBUtils.__Global.ReleaseString(ref FAlgorithmCaption);
            SBUtils.__Global.ReleaseString(ref FDateCaptionFormat);
            SBUtils.__Global.ReleaseArray(ref FCustomAppearance);
            SBUtils.__Global.ReleaseArray(ref FPagesToPlaceOn);
            SBUtils.__Global.ReleaseString(ref FCustomBackgroundContentStream);
            SBUtils.__Global.ReleaseString(ref FCustomVisualStatusMatrix);
            base.Destroy();
        }

        /// <summary>
        /// Adding a CID font switches strings to Unicode and turns AutoAdjustEncoding off. Setting
        /// those properties after this call overrides the change; setting them before it has no
        /// lasting effect. The font is owned from now on and freed by ClearFonts or Destroy.
        /// </summary>
        public void AddFont(TElPDFCustomFont Font)
        {
            FFontList.Add(Font);
            if ((Font is TElPDFCIDFont))
            {
                FSaveStringsInUnicodeEncoding = true;
                FAutoAdjustEncoding = false;
            }

        }

        /// <summary>
        /// Stored as given; ClearFontObjects or Destroy frees it later.
        /// </summary>
        public void AddFontObject(TElPDFCustomFontObject FontObject)
        {
            FFontObjectList.Add(FontObject);
        }

        /// <summary>
        /// Only adds the image to the owned list; no placement is recorded for it here.
        /// </summary>
        public void AddImage(TElPDFImage Image)
        {
            FImageList.Add(Image);
        }

        /// <summary>
        /// Adds the image and also appends a custom text entry whose data is a PDF content fragment
        /// that draws it. In that fragment, q saves the graphics state, cm applies a matrix built
        /// from the size and position, Do paints the named XObject, and Q restores the state.
        /// </summary>
        public void AddImage(TElPDFImage Image, double X, double Y, double SizeX, double SizeY)
        {
            FImageList.Add(Image);
            // The fragment refers to the image by resource name, so an empty name is replaced with
            // ImgRes plus a random number before the fragment is built.
            if (string.IsNullOrEmpty(Image.ResourceName))
            {
                Image.ResourceName = "ImgRes" + SBStrUtils.__Global.IntToStr((long)(SBRandom.__Global.SBRndGenerate(1000000000u)));
            }

            // The int that Add returns is used as the index of the new entry, which is filled in
            // next.
            int i = CustomText.Add();
            CustomText[i].CustomData = string.Format("q {0} cm /{1} Do Q\r\n", __Global.FormatTransformationMatrix(SizeX, SizeY, X, Y), Image.ResourceName);
        }

        /// <summary>
        /// Frees every font, nulls its slot, then clears the list, so afterwards no entry refers to
        /// a freed object. Each entry must be a TElPDFCustomFont, or the cast throws.
        /// </summary>
        public void ClearFonts()
        {
            int i;
            int tempindex8 = 0;
            int tempindex9 = (FFontList.Count - 1);
            for (i = tempindex8; (i <= tempindex9); i++)
            {
                ((TElPDFCustomFont)(FFontList[i])).Free();
                FFontList[i] = null;
            }

            FFontList.Clear();
        }

        /// <summary>
        /// Same free, null and clear sequence as ClearFonts, for font objects.
        /// </summary>
        public void ClearFontObjects()
        {
            int i;
            int tempindex10 = 0;
            int tempindex11 = (FFontObjectList.Count - 1);
            for (i = tempindex10; (i <= tempindex11); i++)
            {
                ((TElPDFCustomFontObject)(FFontObjectList[i])).Free();
                FFontObjectList[i] = null;
            }

            FFontObjectList.Clear();
        }

        /// <summary>
        /// Same sequence for images, including those added through either AddImage overload. The
        /// Background image is not in this list; only Destroy frees it.
        /// </summary>
        public void ClearImages()
        {
            int i;
            int tempindex12 = 0;
            int tempindex13 = (FImageList.Count - 1);
            for (i = tempindex12; (i <= tempindex13); i++)
            {
                ((TElPDFImage)(FImageList[i])).Free();
                FImageList[i] = null;
            }

            FImageList.Clear();
        }

        public string AlgorithmInfo
        {
            get
            {
                return (FAlgoInfo);
            }

            set
            {
                FAlgoInfo = value;
            }
        }

        public bool AutoAdjustEncoding
        {
            get
            {
                return (FAutoAdjustEncoding);
            }

            set
            {
                FAutoAdjustEncoding = value;
            }
        }

        public bool AutoText
        {
            get
            {
                return (FAutoText);
            }

            set
            {
                FAutoText = value;
            }
        }

        public bool AutoFontSize
        {
            get
            {
                return (FAutoFontSize);
            }

            set
            {
                FAutoFontSize = value;
            }
        }

        public bool AutoSize
        {
            get
            {
                return (FAutoSize);
            }

            set
            {
                FAutoSize = value;
            }
        }

        public bool AutoPos
        {
            get
            {
                return (FAutoPos);
            }

            set
            {
                FAutoPos = value;
            }
        }

        public bool AutoStretchBackground
        {
            get
            {
                return (FAutoStretchBackground);
            }

            set
            {
                FAutoStretchBackground = value;
            }
        }

        public string Header
        {
            get
            {
                return (FHeader);
            }

            set
            {
                FHeader = value;
            }
        }

        /// <summary>
        /// Width and Height default to 70 and are stored without a range check, so zero or negative
        /// values pass through unchanged.
        /// </summary>
        public int Height
        {
            get
            {
                return (FHeight);
            }

            set
            {
                FHeight = value;
            }
        }

        public bool Locked
        {
            get
            {
                return (FLocked);
            }

            set
            {
                FLocked = value;
            }
        }

        public bool LockedContents
        {
            get
            {
                return (FLockedContents);
            }

            set
            {
                FLockedContents = value;
            }
        }

        public bool NoRotate
        {
            get
            {
                return (FNoRotate);
            }

            set
            {
                FNoRotate = value;
            }
        }

        public bool NoView
        {
            get
            {
                return (FNoView);
            }

            set
            {
                FNoView = value;
            }
        }

        public bool NoZoom
        {
            get
            {
                return (FNoZoom);
            }

            set
            {
                FNoZoom = value;
            }
        }

        public bool Print
        {
            get
            {
                return (FPrint);
            }

            set
            {
                FPrint = value;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return (FReadOnly);
            }

            set
            {
                FReadOnly = value;
            }
        }

        public bool ToggleNoView
        {
            get
            {
                return (FToggleNoView);
            }

            set
            {
                FToggleNoView = value;
            }
        }

        public bool ShowTimestamp
        {
            get
            {
                return (FShowTimestamp);
            }

            set
            {
                FShowTimestamp = value;
            }
        }

        public string SignerInfo
        {
            get
            {
                return (FSignerInfo);
            }

            set
            {
                FSignerInfo = value;
            }
        }

        public int Width
        {
            get
            {
                return (FWidth);
            }

            set
            {
                FWidth = value;
            }
        }

        public int OffsetX
        {
            get
            {
                return (FOffsetX);
            }

            set
            {
                FOffsetX = value;
            }
        }

        public int OffsetY
        {
            get
            {
                return (FOffsetY);
            }

            set
            {
                FOffsetY = value;
            }
        }

        public double TitleFontSize
        {
            get
            {
                return (FTitleFontSize);
            }

            set
            {
                FTitleFontSize = value;
            }
        }

        public double TimestampFontSize
        {
            get
            {
                return (FTimestampFontSize);
            }

            set
            {
                FTimestampFontSize = value;
            }
        }

        public double SectionTitleFontSize
        {
            get
            {
                return (FSectionTitleFontSize);
            }

            set
            {
                FSectionTitleFontSize = value;
            }
        }

        public double SectionTextFontSize
        {
            get
            {
                return (FSectionTextFontSize);
            }

            set
            {
                FSectionTextFontSize = value;
            }
        }

        /// <summary>
        /// Read-only: the instance created in the constructor is kept for the object's lifetime and
        /// freed by Destroy, so callers change it in place rather than replace it.
        /// </summary>
        public TElPDFImage Background
        {
            get
            {
                return (FBackground);
            }
        }

        public TSBPDFWidgetBackgroundStyle BackgroundStyle
        {
            get
            {
                return (FBackgroundStyle);
            }

            set
            {
                FBackgroundStyle = value;
            }
        }

        public double StretchX
        {
            get
            {
                return (FStretchX);
            }

            set
            {
                FStretchX = value;
            }
        }

        public double StretchY
        {
            get
            {
                return (FStretchY);
            }

            set
            {
                FStretchY = value;
            }
        }

        /// <summary>
        /// The setter normalizes and validates through SetRotate, so assigning -90 stores 270 and
        /// assigning 45 throws.
        /// </summary>
        public int Rotate
        {
            get
            {
                return (FRotate);
            }

            set
            {
                SetRotate(value);
            }
        }

        public string SignerCaption
        {
            get
            {
                return (FSignerCaption);
            }

            set
            {
                FSignerCaption = value;
            }
        }

        public string AlgorithmCaption
        {
            get
            {
                return (FAlgorithmCaption);
            }

            set
            {
                FAlgorithmCaption = value;
            }
        }

        public string DateCaptionFormat
        {
            get
            {
                return (FDateCaptionFormat);
            }

            set
            {
                FDateCaptionFormat = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's array reference, not a copy, so later changes to that
        /// array show through here.
        /// </summary>
        public byte[] CustomAppearance
        {
            get
            {
                return (FCustomAppearance);
            }

            set
            {
                FCustomAppearance = value;
            }
        }

        /// <summary>
        /// Read-only list; the AddImage overload with coordinates also appends entries to it.
        /// </summary>
        public TElPDFSignatureWidgetTextList CustomText
        {
            get
            {
                return (FCustomText);
            }
        }

        public bool HideDefaultText
        {
            get
            {
                return (FHideDefaultText);
            }

            set
            {
                FHideDefaultText = value;
            }
        }

        public bool CompressWidgetData
        {
            get
            {
                return (FCompressWidgetData);
            }

            set
            {
                FCompressWidgetData = value;
            }
        }

        public string CustomBackgroundContentStream
        {
            get
            {
                return (FCustomBackgroundContentStream);
            }

            set
            {
                FCustomBackgroundContentStream = value;
            }
        }

        public bool ShowVisualStatus
        {
            get
            {
                return (FShowVisualStatus);
            }

            set
            {
                FShowVisualStatus = value;
            }
        }

        public string CustomVisualStatusMatrix
        {
            get
            {
                return (FCustomVisualStatusMatrix);
            }

            set
            {
                FCustomVisualStatusMatrix = value;
            }
        }

        /// <summary>
        /// Holds EmptyDateTime() from SBUtils until it is assigned.
        /// </summary>
        public DateTime SigningTime
        {
            get
            {
                return (FSigningTime);
            }

            set
            {
                FSigningTime = value;
            }
        }

        public bool IgnoreExistingAppearance
        {
            get
            {
                return (FIgnoreExistingAppearance);
            }

            set
            {
                FIgnoreExistingAppearance = value;
            }
        }

        /// <summary>
        /// Reading gives true for zero pages. Writing false leaves exactly one page set whenever
        /// pages exist, as SetShowOnAllPages does.
        /// </summary>
        public bool ShowOnAllPages
        {
            get
            {
                return (GetShowOnAllPages());
            }

            set
            {
                SetShowOnAllPages(value);
            }
        }

        /// <summary>
        /// IndexerName makes this indexer appear as PagesToPlaceOn instead of Item to other .NET
        /// languages. The index is a 0-based page number checked against the flag array.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("PagesToPlaceOn")]
        public bool this[int Index]
        {
            get
            {
                return (GetPagesToPlaceOn(Index));
            }

            set
            {
                SetPagesToPlaceOn(Index, value);
            }
        }

        /// <summary>
        /// AddFont sets this to true for CID fonts; assigning it afterwards changes it back.
        /// </summary>
        public bool SaveStringsInUnicodeEncoding
        {
            get
            {
                return (FSaveStringsInUnicodeEncoding);
            }

            set
            {
                FSaveStringsInUnicodeEncoding = value;
            }
        }

        /// <summary>
        /// Each event backing field holds the combined delegate and stays null while nothing is
        /// subscribed.
        /// </summary>
        internal TSBPDFConvertStringToAnsiEvent FOnConvertStringToAnsi;

        /// <summary>
        /// Delegate.Combine appends handlers in subscription order. Delegate.Remove drops the last
        /// matching handler and leaves the list unchanged when the handler is not in it.
        /// </summary>
        public event TSBPDFConvertStringToAnsiEvent OnConvertStringToAnsi
        {
            add
            {
                FOnConvertStringToAnsi = (TSBPDFConvertStringToAnsiEvent)Delegate.Combine(FOnConvertStringToAnsi, value);
            }
            remove
            {
                FOnConvertStringToAnsi = (TSBPDFConvertStringToAnsiEvent)Delegate.Remove(FOnConvertStringToAnsi, value);
            }
        }

        internal TSBPDFLookupGlyphNameEvent FOnLookupGlyphName;

        /// <summary>
        /// Same add and remove pattern as OnConvertStringToAnsi.
        /// </summary>
        public event TSBPDFLookupGlyphNameEvent OnLookupGlyphName
        {
            add
            {
                FOnLookupGlyphName = (TSBPDFLookupGlyphNameEvent)Delegate.Combine(FOnLookupGlyphName, value);
            }
            remove
            {
                FOnLookupGlyphName = (TSBPDFLookupGlyphNameEvent)Delegate.Remove(FOnLookupGlyphName, value);
            }
        }

        internal TSBPDFLookupGlyphWidthEvent FOnLookupGlyphWidth;

        /// <summary>
        /// Same add and remove pattern as OnConvertStringToAnsi.
        /// </summary>
        public event TSBPDFLookupGlyphWidthEvent OnLookupGlyphWidth
        {
            add
            {
                FOnLookupGlyphWidth = (TSBPDFLookupGlyphWidthEvent)Delegate.Combine(FOnLookupGlyphWidth, value);
            }
            remove
            {
                FOnLookupGlyphWidth = (TSBPDFLookupGlyphWidthEvent)Delegate.Remove(FOnLookupGlyphWidth, value);
            }
        }
    }
}
