/*
 * Predicate that tests a single byte and returns a bool.
 */
namespace SBPDFCore {
	internal delegate bool fcnd(byte c);
}
