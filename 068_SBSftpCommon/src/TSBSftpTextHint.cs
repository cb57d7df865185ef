/*
 * Classes data as text or binary, each either known or guessed.
 */
namespace SBSftpCommon
{
	public enum TSBSftpTextHint {
		thKnownText,
		thGuessedText,
		thKnownBinary,
		thGuessedBinary
	}
}
