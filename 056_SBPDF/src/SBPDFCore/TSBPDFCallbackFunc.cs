/*
 * Predicate taking one TElPDFObject and returning a bool result for it.
 */
namespace SBPDFCore {
	public delegate bool TSBPDFCallbackFunc(TElPDFObject Obj);
}
