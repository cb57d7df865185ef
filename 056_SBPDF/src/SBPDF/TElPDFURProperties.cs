/*
 * Keeps six string lists of rights, a message string and a boolean flag, each exposed through a
 * property. The constructor leaves every list field null, and each getter or setter creates its
 * list on first use, so a rights property never reads as null. Setters copy the given contents
 * into the object's own list with Assign, so the field never points at the caller's list. Destroy
 * frees the lists and releases the message before calling the base teardown.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBStringList;

namespace SBPDF
{
	public class TElPDFURProperties : TSBDisposableBase
	{
		/// <summary>
		/// All six list fields stay null until their getter or setter first runs, so untouched
		/// rights cost no allocation.
		/// </summary>
		protected TElStringList FAnnotationRights;
		protected TElStringList FDocumentRights;
		protected TElStringList FEmbeddedFileRights;
		protected TElStringList FFormExRights;
		protected TElStringList FFormRights;
		protected String FMessage;
		protected bool FP;
		protected TElStringList FSignatureRights;
		/// <summary>
		/// The list is created once and then reused. On a fresh object the first call makes an
		/// empty list, and later calls return that same instance, so items added through the
		/// returned list stay in the object.
		/// </summary>
		protected TElStringList GetAnnotationRights()
		{
			if (FAnnotationRights == null)
				FAnnotationRights = new TElStringList();
			return FAnnotationRights;
		}
		
		protected TElStringList GetDocumentRights()
		{
			if (FDocumentRights == null)
				FDocumentRights = new TElStringList();
			return FDocumentRights;
		}
		
		protected TElStringList GetEmbeddedFileRights()
		{
			if (FEmbeddedFileRights == null)
				FEmbeddedFileRights = new TElStringList();
			return FEmbeddedFileRights;
		}
		
		protected TElStringList GetFormExRights()
		{
			if (FFormExRights == null)
				FFormExRights = new TElStringList();
			return FFormExRights;
		}
		
		protected TElStringList GetFormRights()
		{
			if (FFormRights == null)
				FFormRights = new TElStringList();
			return FFormRights;
		}
		
		protected TElStringList GetSignatureRights()
		{
			if (FSignatureRights == null)
				FSignatureRights = new TElStringList();
			return FSignatureRights;
		}
		
		/// <summary>
		/// The owned list is ensured before Assign copies into it. The field keeps its own
		/// instance, so later changes to Value do not reach this object.
		/// </summary>
		protected void SetAnnotationRights(TElStringList Value)
		{
			if (FAnnotationRights == null)
				FAnnotationRights = new TElStringList();
			FAnnotationRights.Assign(Value);
		}
		
		protected void SetDocumentRights(TElStringList Value)
		{
			if (FDocumentRights == null)
				FDocumentRights = new TElStringList();
			FDocumentRights.Assign(Value);
		}
		
		protected void SetEmbeddedFileRights(TElStringList Value)
		{
			if (FEmbeddedFileRights == null)
				FEmbeddedFileRights = new TElStringList();
			FEmbeddedFileRights.Assign(Value);
		}
		
		protected void SetFormExRights(TElStringList Value)
		{
			if (FFormExRights == null)
				FFormExRights = new TElStringList();
			FFormExRights.Assign(Value);
		}
		
		protected void SetFormRights(TElStringList Value)
		{
			if (FFormRights == null)
				FFormRights = new TElStringList();
			FFormRights.Assign(Value);
		}
		
		protected void SetSignatureRights(TElStringList Value)
		{
			if (FSignatureRights == null)
				FSignatureRights = new TElStringList();
			FSignatureRights.Assign(Value);
		}
		
		/// <summary>
		/// The list fields are nulled here on purpose and filled in by the lazy accessors. Message
		/// starts as the library's empty string and P starts false.
		/// </summary>
		public TElPDFURProperties() : base()
		{
			FAnnotationRights = null;
			FDocumentRights = null;
			FEmbeddedFileRights = null;
			FFormExRights = null;
			FFormRights = null;
			FSignatureRights = null;
			FMessage = SBStrUtils.__Global.EmptyString;
			FP = false;
		}
		
		/// <summary>
		/// Each list goes through a temporary object variable because FreeAndNil takes an object by
		/// ref. The result is then cast back into the typed field, so the field holds whatever
		/// FreeAndNil left. The object's own members are released before base.Destroy runs.
		/// </summary>
		public override void Destroy()
		{
			object tempRef_FDocumentRights = FDocumentRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FDocumentRights);
			FDocumentRights = (TElStringList) tempRef_FDocumentRights;
			object tempRef_FFormRights = FFormRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FFormRights);
			FFormRights = (TElStringList) tempRef_FFormRights;
			object tempRef_FFormExRights = FFormExRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FFormExRights);
			FFormExRights = (TElStringList) tempRef_FFormExRights;
			object tempRef_FAnnotationRights = FAnnotationRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FAnnotationRights);
			FAnnotationRights = (TElStringList) tempRef_FAnnotationRights;
			object tempRef_FSignatureRights = FSignatureRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FSignatureRights);
			FSignatureRights = (TElStringList) tempRef_FSignatureRights;
			object tempRef_FEmbeddedFileRights = FEmbeddedFileRights;
			SBUtils.__Global.FreeAndNil(ref tempRef_FEmbeddedFileRights);
			FEmbeddedFileRights = (TElStringList) tempRef_FEmbeddedFileRights;
			SBUtils.__Global.ReleaseString(ref FMessage);
			base.Destroy();
		}
		
		/// <summary>
		/// Reads and writes route through the lazy accessors, so assigning copies items rather than
		/// replacing the list instance.
		/// </summary>
		public TElStringList AnnotationRights
		{
			get { return GetAnnotationRights(); }
			set { SetAnnotationRights(value); }
		}
		
		public TElStringList DocumentRights
		{
			get { return GetDocumentRights(); }
			set { SetDocumentRights(value); }
		}
		
		public TElStringList EmbeddedFileRights
		{
			get { return GetEmbeddedFileRights(); }
			set { SetEmbeddedFileRights(value); }
		}
		
		public TElStringList FormExRights
		{
			get { return GetFormExRights(); }
			set { SetFormExRights(value); }
		}
		
		public TElStringList FormRights
		{
			get { return GetFormRights(); }
			set { SetFormRights(value); }
		}
		
		/// <summary>
		/// Unlike the rights lists, Message stores the given reference directly, so null can
		/// replace the empty default.
		/// </summary>
		public String Message
		{
			get { return FMessage; }
			set { FMessage = value; }
		}
		
		/// <summary>
		/// P is a plain stored flag with no lazy step or validation.
		/// </summary>
		public bool P
		{
			get { return FP; }
			set { FP = value; }
		}
		
		/// <summary>
		/// Follows the same lazy get-or-create and copy-on-set pattern as the other rights lists.
		/// </summary>
		public TElStringList SignatureRights
		{
			get { return GetSignatureRights(); }
			set { SetSignatureRights(value); }
		}
	}
}
