/*
 * Names the file attributes that SFTPRequestAttributes can copy into variables; each member maps
 * to a library property, an included-attribute bit and a display name.
 */
namespace RentaRel.SFTP
{
	/// <summary>
	/// File attribute which can be requested.
	/// </summary>
	public enum SFTPAttribute
	{
		AllocationSize,
		ATime,
		CATime,
		CTime,
		Directory,
		FileType,
		GID,
		Group,
		GroupExecute,
		GroupRead,
		GroupWrite,
		LinkCount,
		MimeType,
		MTime,
		OtherExecute,
		OtherRead,
		OtherWrite,
		Owner,
		Size,
		StickyBit,
		TextHint,
		UID,
		UntranslatedName,
		UserExecute,
		UserRead,
		UserWrite,
	}
}
