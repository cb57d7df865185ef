/*
 * Gathers PDF string and stream objects from the document's object table and passes each one to a
 * callback, builds a two-part document ID, and drops references to removed signatures from the
 * form. EnumerateStringsAndStreams collects top-level objects, adds caller-supplied objects and
 * newly added xref objects without duplicates, and then CollectStringsAndStreams turns them into
 * an item list for the callback. Progress runs from 0 to 45 during collection and from 84 to 100
 * during callbacks. GenerateDocumentID hashes the time, stream length and tick count with MD5.
 * RemoveDeletedSignatures walks Root, AcroForm and Fields, and saves the file only when field
 * processing sets the dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBTypes;
using SBPublicKeyCrypto;
using SBPDFConstants;
using SBPDFDecode;
using SBPDFCore;
using SBPKCS11;
using SBMD;
using SBCustomCertStorage;
using SBX509;
using SBPKCS7;
using SBPDFSecurity;

namespace SBPDF
{
	public partial class TElPDFDocument : TSBControlBase
	{
		protected internal void EnumerateStringsAndStreams(TSBPDFCallbackFunc Callback, bool IncludeStrings = true
		, bool IncludeStreams = true, int Start = 0, bool IncludeModifiedObjects = false, ArrayList IncludeObjects = null, bool DecryptionMode = false)
		{
			var ObjectList = new ArrayList();
			var ItemList = new ArrayList();
			try
			{
				// Progress runs from 0 to 45 here, using integer arithmetic: with Count 100 and
				// Start 0, i = 50 gives 22. The loop body never runs when Start equals Count, so
				// the divisor cannot be zero when it is used.
				for (int i = Start; i <= DocumentRoot.Count - 1; i++)
				{
					if ((this.DocumentRoot[i] is TElPDFRef) && (this.DocumentRoot[i] as TElPDFRef).Obj != null)
						ObjectList.Add((this.DocumentRoot[i] as TElPDFRef).Obj.Obj);
					if (!DoProgress((int)(i * 45 / (DocumentRoot.Count - Start))))
						throw new EElPDFDocumentError(720901, "Operation was interrupted by user");
				}

				if (IncludeObjects != null)
				{
					int tempForEndVar00 = IncludeObjects.Count - 1;
					for (int i = 0; i <= tempForEndVar00; i++)
					{
						TElPDFObject obj = IncludeObjects[i] as TElPDFObject;
						if ((obj is TElPDFRef) && (obj as TElPDFRef).Obj != null)
							obj = (obj as TElPDFRef).Obj.Obj;
						// IndexOf keeps ObjectList free of duplicates, so an object listed both
						// here and in the document root is collected once.
						if (ObjectList.IndexOf(obj) < 0)
							ObjectList.Add(obj);
					}
				}

				if (IncludeModifiedObjects)
				{
					int tempForEndVar01 = (int)(FPDFFile.Root.Count - 1);
					for (int i = 0; i <= tempForEndVar01; i++)
					{
						TElPDFObject obj = FPDFFile.Root[i];
						// Only resolved objects whose xref entry has been added are included,
						// which limits this pass to new or changed objects.
						if ((obj is TElPDFRef) && (obj as TElPDFRef).Obj != null && (obj as TElPDFRef).Obj.XrefAdded())
						{
							obj = (obj as TElPDFRef).Obj.Obj;
							if (ObjectList.IndexOf(obj) < 0)
								ObjectList.Add(obj);
						}
					}
				}
				CollectStringsAndStreams(ObjectList, ItemList, IncludeStrings, IncludeStreams);
				// Decryption mode also collects from every resolved root object whose xref entry
				// type is 1, the type PDF uses for uncompressed objects in use.
				if (DecryptionMode)
				{
					int tempForEndVar02 = (int)(DocumentRoot.Count - 1);
					for (int i = 0; i <= tempForEndVar02; i++)
					{
						if (DocumentRoot[i] is TElPDFRef)
						{
							TElPDFRef r = DocumentRoot[i] as TElPDFRef;
							if (r.Obj != null)
							{
								TElPDFXrefEntry x = PDFFile.GetXRefEntry(r.ObjNumber, r.GenNumber);
								if (x != null && x.EntryType == 1)
									CollectObjectStringsAndStreams(ItemList, r.Obj.Obj);
							}
						}
					}

					// The stream decryption handler is cleared once collection is finished, before
					// any callback runs.
					FPDFFile.FOnDecryptStream = null;
				}

				int tempForEndVar03 = ItemList.Count - 1;
				for (int i = 0; i <= tempForEndVar03; i++)
				{
					if (((ItemList[i] is TElPDFStream) || (ItemList[i] is TElPDFString)) && Callback != null)
					{
						// A callback that returns false stops the whole enumeration with error
						// 720897.
						bool GoOn = Callback(ItemList[i] as TElPDFObject);
						if (!GoOn)
							throw new EElPDFDocumentError(720897, "Internal error {0}", "ElPDFDocument.EnumerateStringsAndStreams.1");
						// Second progress band: with 10 items, i = 5 gives 84 + 80 / 10 = 92.
						if (!DoProgress(84 + 16 * i / ItemList.Count))
							throw new EElPDFDocumentError(720901, "Operation was interrupted by user");
					}
				}
			}
			finally
			{
				// Both lists are freed here even when a callback or progress check throws.
				object ListObj = ObjectList;
				SBUtils.__Global.FreeAndNil(ref ListObj);
				ListObj = ItemList;
				SBUtils.__Global.FreeAndNil(ref ListObj);
			}
		}

		protected internal void GenerateDocumentID(TElPDFArray Obj)
		{
			TElPDFString IDString1 = new TElPDFString(FPDFFile);
			TElPDFString IDString2 = new TElPDFString(FPDFFile);
			string s = null;
			byte[] id = null;
			try
			{
				// The seed is the current time text, then the stream length, then the tick count
				// as 8 hex digits (a tick count of 255 adds "000000FF").
				s = System.DateTime.Now.ToString();
				s = s + SBStrUtils.__Global.IntToStr(FStream.Length);
				uint l = SBUtils.__Global.GetTickCount();
				s = s + l.ToString("X8");
				TMessageDigest128 hash = SBMD.__Global.HashMD5(SBUtils.__Global.BytesOfString(s));
				SBUtils.__Global.SetLength(ref id, 16);
				SBUtils.__Global.SBMove(SBUtils.__Global.DigestToByteArray128(hash), 0, id, 0, 16);
				// Both ID entries get the same 16 digest bytes and are written as hex strings.
				IDString1.Encoding = TPDFStringEncoding.seHexadecimal;
				IDString2.Encoding = TPDFStringEncoding.seHexadecimal;
				IDString1.Str = SBUtils.__Global.StringOfBytes(id);
				IDString2.Str = SBUtils.__Global.StringOfBytes(id);
				// Render must be set so that the filled array is written out.
				Obj.Render = true;
				Obj.Add(IDString1);
				Obj.Add(IDString2);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
				SBUtils.__Global.ReleaseArray(ref id);
			}
		}

		protected internal void RemoveDeletedSignatures()
		{
			// With no removed signatures, the method returns without touching or saving the file.
			if (FRemovedSignatures.Count <= 0)
				return;

			// The rest of the method runs only when the trailer's Root is a reference that
			// resolves to a dictionary. Otherwise nothing is changed and dirty stays false.
			TElPDFObject FormRef = FPDFFile.Trailer.GetItemByName("Root");
			bool dirty = false;
			if ((FormRef != null) && (FormRef is TElPDFRef) && (FormRef as TElPDFRef).Obj != null 
				&& (FormRef as TElPDFRef).Obj.Obj is TElPDFDictionary)
			{
				(FormRef as TElPDFRef).Obj.XrefAdd();
				FormRef = (FormRef as TElPDFRef).Obj.Obj;
				(FormRef as TElPDFDictionary).Render = true;
				TElPDFObject AcroForm = (FormRef as TElPDFDictionary).GetItemByName("AcroForm");
				// AcroForm may be indirect, in which case it is marked for writing, or a direct
				// dictionary. Any other value throws error 720969.
				if ((AcroForm is TElPDFRef) && (AcroForm as TElPDFRef).Obj != null && (AcroForm as TElPDFRef).Obj.Obj is TElPDFDictionary)
				{
					(AcroForm as TElPDFRef).Obj.XrefAdd();
					AcroForm = (AcroForm as TElPDFRef).Obj.Obj;
				}
				else if ((AcroForm is TElPDFDictionary) == false)
					throw new EElPDFDocumentError(720969, "Invalid AcroForm entry");
				(AcroForm as TElPDFDictionary).Render = true;

				TElPDFObject Fields = (AcroForm as TElPDFDictionary).GetItemByName("Fields");
				if ((Fields is TElPDFRef) && (Fields as TElPDFRef).Obj != null && (Fields as TElPDFRef).Obj.Obj is TElPDFArray)
				{
					(Fields as TElPDFRef).Obj.XrefAdd();
					Fields = (Fields as TElPDFRef).Obj.Obj;
				}
				else if (Fields is TElPDFArray)
					(Fields as TElPDFArray).Render = true;
				else
					throw new EElPDFDocumentError(720969, "Invalid AcroForm entry");
				(Fields as TElPDFArray).Render = true;

				var List = new ArrayList();
				var SignatureList = new ArrayList();
				try
				{
					// Walking from the end keeps the lower indices valid if an entry is removed
					// from the array during the pass.
					for (int i = (int)((Fields as TElPDFArray).Count - 1); i >= 0; i--)
						ProcessRemovedSignatureField((Fields as TElPDFArray)[i], Fields as TElPDFArray, List, SignatureList, ref dirty);

					// List is reused as scratch space by RemoveSignatureReferences, so it is
					// cleared first.
					List.Clear();
					if (SignatureList.Count != 0)
						RemoveSignatureReferences(FPDFFile.Trailer, List, SignatureList);
				}
				finally
				{
					object ListObj = List;
					SBUtils.__Global.FreeAndNil(ref ListObj);
					ListObj = SignatureList;
					SBUtils.__Global.FreeAndNil(ref ListObj);
				}
			}

			// The file is saved only when at least one field was processed as changed.
			if (dirty)
				FPDFFile.Save();
		}
	}
}
