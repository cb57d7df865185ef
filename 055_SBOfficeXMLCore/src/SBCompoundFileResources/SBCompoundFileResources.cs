/*
 * Holds the message texts that the compound file code uses to report errors about allocation
 * tables, sectors, directory entries, headers and streams. Constants starting with SFCFB contain a
 * {0} placeholder, so they are format strings that need one argument. Constants starting with SCFB
 * are complete messages.
 */
namespace SBCompoundFileResources
{
/// <summary>
/// These are const fields, so any assembly that uses them copies the text in when it is compiled.
/// Changing a message means rebuilding those callers.
/// </summary>
public class __Global
{
	/// <summary>
	/// DIFAT, FAT and Mini FAT failures each come in read and write forms. FAT and Mini FAT also
	/// have separate messages for a single sector and for the whole table.
	/// </summary>
	public const string SFCFBFailedToReadDIFAT = "Failed to read DIFAT sector ({0})";
	public const string SFCFBFailedToWriteDIFAT = "Failed to write DIFAT sector ({0})";
	public const string SFCFBFailedToReadFAT = "Failed to read FAT ({0})";
	public const string SFCFBFailedToReadFATSector = "Failed to read FAT sector ({0})";
	public const string SFCFBFailedToWriteFATSector = "Failed to write FAT sector ({0})";
	public const string SFCFBFailedToWriteFAT = "Failed to write FAT ({0})";
	public const string SFCFBFailedToReadMiniFAT = "Failed to read Mini FAT ({0})";
	public const string SFCFBFailedToReadMiniFATSector = "Failed to read Mini FAT sector ({0})";
	public const string SFCFBFailedToWriteMiniFATSector = "Failed to write Mini FAT sector ({0})";
	public const string SFCFBFailedToWriteMiniFAT = "Failed to write Mini FAT ({0})";
	public const string SFCFBFailedToWriteSector = "Failed to write sector ({0})";
	/// <summary>
	/// Directory entry failures. The argument fills {0}, the same as for the table messages above.
	/// </summary>
	public const string SFCFBFailedToReadDirEntry = "Failed to read directory entry ({0})";
	public const string SFCFBFailedToWriteDirEntry = "Failed to write directory entry ({0})";
	public const string SFCFBInvalidObjectTypeForDirEntry = "Invalid object type for the directory entry ({0})";
	/// <summary>
	/// Limit and consistency failures for SIDs and sectors. The cyclic-sector message covers a
	/// sector chain that loops back on itself.
	/// </summary>
	public const string SFCFBSIDExceedsMax = "SID exceeds maximum limits ({0})";
	public const string SFCFBSIDAlreadyInUse = "SID already in use ({0})";
	public const string SFCFBSectorExceedsMax = "Sector exceeds maximum limits ({0})";
	public const string SFCFBCyclicSector = "Cyclic sector ({0})";
	/// <summary>
	/// From this point on the messages are fixed text with no placeholder.
	/// </summary>
	public const string SCFBUnsupportedByteOrder = "Unsupported byte order";
	public const string SCFBUnsupportedFileVersion = "Unsupported file version";
	public const string SCFBInvalidDirEntryName = "Invalid directory entry name";
	public const string SCFBDirEntryNameExists = "A directory entry with this name already exists";
	public const string SCFBCannotResizeFATStream = "Cannot allocate sectors for the FAT stream";
	public const string SCFBFailedToReadHeader = "Failed to read header";
	public const string SCFBFailedToWriteHeader = "Failed to write header";
	public const string SCFBNoStreamAvailable = "No Stream Available";
	public const string SCFBFailedToWriteFirstSector = "Failed to write first sector";
	public const string SCFBFailedToReadRootEntry = "Failed to read root entry";
	public const string SCFBFailedToWriteRootEntry = "Failed to write root entry";
	public const string SCFBInvalidObjectTypeForRootEntry = "Invalid object type for root entry";
	/// <summary>
	/// Messages for header checks: signature, sector and mini sector sizes, the counts of each
	/// sector kind, and a file shorter than a header.
	/// </summary>
	public const string SCFBInvalidFileSignature = "Invalid file signature";
	public const string SCFBInvalidSectorSize = "Invalid sector size";
	public const string SCFBInvalidMiniSectorSize = "Invalid mini sector size";
	public const string SCFBInvalidNumberOfDIFATSectors = "Invalid number of DIFAT sectors";
	public const string SCFBInvalidNumberOfFATSectors = "Invalid number of FAT sectors";
	public const string SCFBInvalidNumberOfMiniFATSectors = "Invalid number of Mini FAT sectors";
	public const string SCFBInvalidNumberOfDirEntrySectors = "Invalid number of directory entry sectors";
	public const string SCFBFileTooSmall = "File too small for compound file header";
	/// <summary>
	/// Messages for checks on the root entry and on stream sizes.
	/// </summary>
	public const string SCFBRootEntryHasSiblings = "Root entry has sibling entries";
	public const string SCFBInvalidStreamSize = "Invalid stream size";
	public const string SCFBStreamSizeMismatch = "Stream size mismatch";
	public const string SCFBFailedToReadDataFromMiniStream = "Failed to read data from mini stream";
	public const string SCFBFailedToWriteDataToMiniStream = "Failed to write data to mini stream";
	public const string SCFBFailedToReadDataFromStream = "Failed to read data from standard stream";
	public const string SCFBFailedToWriteDataToStream = "Failed to write data to standard stream";
	/// <summary>
	/// The root entry's name and its creation and modified times cannot be changed. These messages
	/// report attempts to do so.
	/// </summary>
	public const string SCFBCannotChangeNameForRootEntry = "Cannot change name for root entry";
	public const string SCFBCannotChangeCreationTimeForRootEntry = "Cannot change creation time for root entry";
	public const string SCFBCannotChangeModifiedTimeForRootEntry = "Cannot change modified time for root entry";
	/// <summary>
	/// Messages for delete, read-only and buffer-size failures on storage operations.
	/// </summary>
	public const string SCFBCannotDeleteStreamNotFound = "Cannot delete stream, not found";
	public const string SCFBCannotDeleteSubStorageNotFound = "Cannot delete sub-storage, not found";
	public const string SCFBCannotDeleteSubStorageNonEmpty = "Cannot delete non-empty sub-storage";
	public const string SCFBCannotWriteReadOnly = "Cannot write data (storage is read-only)";
	public const string SCFBInputBufferTooSmall = "Input buffer too small";
	public const string SCFBOutputBufferTooSmall = "Output buffer too small";
}

/// <summary>
/// Unit adds no members. It gives a second class name through which the inherited constants can be
/// reached.
/// </summary>
public class Unit : __Global
{
}

}
