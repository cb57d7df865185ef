/*
 * Reads one remote file's attributes and copies chosen ones into variables. Each entry of
 * AttributeVariablePairs names an attribute before '=' and a target variable as its value.
 * StringToSFTPAttribute turns the name into an SFTPAttribute, AttributeIncludedBitMask checks that
 * the server sent it, and GetAttributeValue reads it. Two boolean properties decide whether a
 * missing attribute or a failed variable set stops the action or only produces a warning.
 */
using System;
using System.IO;
using SBSftpCommon;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to request the attributes of a remote file.
	/// </summary>
	public class SFTPRequestAttributes : FBSFTPBase
	{
		#region Overrides of FBSFTPBase

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("RemoteFile")))
			{
				SendValidationError("RemoteFile", "The remote file to get attributes for has not been provided.");
			}
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			string remoteFile = ExpandProperty("RemoteFile");
			// Both flags are read once before the request, so they apply to every pair in the
			// loop.
			bool failOnSetError = Context.Properties.PropertyAsBoolean["FailOnVariableSetErrors"];
			bool failOnGetError = Context.Properties.PropertyAsBoolean["FailOnAttributeGetErrors"];
			IStringsObject attributeVariablePairs = Context.Properties.PropertyAsStrings["AttributeVariablePairs"];
			SendMessage("Getting attributes for " + remoteFile, MessageType.msgVerbose);
			TElSftpFileAttributes sftpFileAttributes;
			try
			{
				// Only a failed request is caught here; with no attributes there is nothing to
				// copy, so the action fails at once.
				sftpFileAttributes = connectionObject.RequestFileAttributes(remoteFile);
			}
			catch (FBSFTPOperationException e)
			{
				SendMessage(e.Message, MessageType.msgError);
				return false;
			}
			// Pairs are processed in list order, and a stop returns in the middle of the loop, so
			// variables set by earlier pairs keep their new values.
			for (int i = 0; i < attributeVariablePairs.Count; i++)
			{
				// Split breaks the entry at every '=', so the attribute name is the text before
				// the first one; for example, Size=FileSize gives Size.
				string[] attrValuePair = attributeVariablePairs[i].Split('=');
				string attributeName = String.Empty;
				if (attrValuePair.Length > 0)
				{
					attributeName = attrValuePair[0];
				}
				// The variable name comes from the list's value at this index, not from the split
				// parts.
				string outputVarName = attributeVariablePairs.ValuesFromIndex[i];
				// An unknown name throws from StringToSFTPAttribute, and nothing in this loop
				// catches it.
				SFTPAttribute sftpAttribute = StringToSFTPAttribute(attributeName);
				// Each mask is a single bit, so the test is nonzero only when that bit is set;
				// with IncludedAttributes 33 (1 + 32), Size and the attributes mapped to 32 pass,
				// while Owner, whose bit is 2, fails.
				if ((sftpFileAttributes.IncludedAttributes & AttributeIncludedBitMask(sftpAttribute)) != 0)
				{
					// The value is boxed with whatever type the matching library property has and
					// reaches SetVariable without conversion.
					object attributeValue = GetAttributeValue(sftpAttribute, sftpFileAttributes);

					//set it into a variable.
					try
					{
						Context.SetVariable(outputVarName, attributeValue);
						SendMessage(string.Format("Putting attribute [{0}] into variable [{1}] = [{2}]", attributeName, outputVarName,
							attributeValue), MessageType.msgVerbose);
					}
					catch (Exception)
					{
						// Any exception from SetVariable lands here; the flag chooses between an
						// error that stops the action and a warning that moves on to the next
						// pair.
						SendMessage(string.Format("Unable to set variable [{0}] with attribute [{1}={2}]. Variable type might not match.", outputVarName, attributeName, attributeValue),
							failOnSetError ? MessageType.msgError : MessageType.msgWarning);
						if (failOnSetError)
						{
							return false;
						}
					}
				}
				else
				{
					// A missing attribute is handled the same way, but under the separate
					// FailOnAttributeGetErrors flag.
					SendMessage("Server did not return attribute [" + attributeName + "] for variable [" + outputVarName + "]",
						failOnGetError ? MessageType.msgError : MessageType.msgWarning);
					if (failOnGetError)
					{
						//bomb out
						return false;
					}
				}
			}
			// Reaching this point means every pair was either copied or only warned about.
			return true;
		}

		/// <summary>
		/// Maps each enum member to the library property of the same name; the default case throws
		/// only for a value outside the declared members.
		/// </summary>
		private object GetAttributeValue(SFTPAttribute sftpAttribute, TElSftpFileAttributes fileAttributes)
		{
			switch (sftpAttribute)
			{
				case SFTPAttribute.AllocationSize:
					return fileAttributes.AllocationSize;
				case SFTPAttribute.ATime:
					return fileAttributes.ATime;
				case SFTPAttribute.CATime:
					return fileAttributes.CATime;
				case SFTPAttribute.CTime:
					return fileAttributes.CTime;
				case SFTPAttribute.Directory:
					return fileAttributes.Directory;
				case SFTPAttribute.FileType:
					return fileAttributes.FileType;
				case SFTPAttribute.GID:
					return fileAttributes.GID;
				case SFTPAttribute.Group:
					return fileAttributes.Group;
				case SFTPAttribute.GroupExecute:
					return fileAttributes.GroupExecute;
				case SFTPAttribute.GroupRead:
					return fileAttributes.GroupRead;
				case SFTPAttribute.GroupWrite:
					return fileAttributes.GroupWrite;
				case SFTPAttribute.LinkCount:
					return fileAttributes.LinkCount;
				case SFTPAttribute.MimeType:
					return fileAttributes.MimeType;
				case SFTPAttribute.MTime:
					return fileAttributes.MTime;
				case SFTPAttribute.OtherExecute:
					return fileAttributes.OtherExecute;
				case SFTPAttribute.OtherRead:
					return fileAttributes.OtherRead;
				case SFTPAttribute.OtherWrite:
					return fileAttributes.OtherWrite;
				case SFTPAttribute.Owner:
					return fileAttributes.Owner;
				case SFTPAttribute.Size:
					return fileAttributes.Size;
				case SFTPAttribute.StickyBit:
					return fileAttributes.StickyBit;
				case SFTPAttribute.TextHint:
					return fileAttributes.TextHint;
				case SFTPAttribute.UID:
					return fileAttributes.UID;
				case SFTPAttribute.UntranslatedName:
					return fileAttributes.UntranslatedName;
				case SFTPAttribute.UserExecute:
					return fileAttributes.UserExecute;
				case SFTPAttribute.UserRead:
					return fileAttributes.UserRead;
				case SFTPAttribute.UserWrite:
					return fileAttributes.UserWrite;
				default:
					throw new ArgumentOutOfRangeException("sftpAttribute");
			}
		}

		/// <summary>
		/// Gives the IncludedAttributes flag for each attribute. All permission attributes share
		/// one flag, so any of them counts as present when that flag is set; the file type (and
		/// so Directory) and the sticky bit are read from the permissions too.
		/// </summary>
		private static int AttributeIncludedBitMask(SFTPAttribute sftpAttribute)
		{
			// The result is an int that OnExecute ANDs with IncludedAttributes. Several members
			// share 32, and each of the others has its own power of two, from 1 up to 262144.
			switch (sftpAttribute)
			{
				case SFTPAttribute.AllocationSize:
					return 16384;
				case SFTPAttribute.ATime:
					return 64;
				case SFTPAttribute.CATime:
					return 8192;
				case SFTPAttribute.CTime:
					return 256;
				case SFTPAttribute.Directory:
					return 32;
				case SFTPAttribute.FileType:
					return 32;
				case SFTPAttribute.GID:
					return 16;
				case SFTPAttribute.Group:
					return 4;
				case SFTPAttribute.GroupExecute:
					return 32;
				case SFTPAttribute.GroupRead:
					return 32;
				case SFTPAttribute.GroupWrite:
					return 32;
				case SFTPAttribute.LinkCount:
					return 131072;
				case SFTPAttribute.MimeType:
					return 65536;
				case SFTPAttribute.MTime:
					return 128;
				case SFTPAttribute.OtherExecute:
					return 32;
				case SFTPAttribute.OtherRead:
					return 32;
				case SFTPAttribute.OtherWrite:
					return 32;
				case SFTPAttribute.Owner:
					return 2;
				case SFTPAttribute.Size:
					return 1;
				case SFTPAttribute.StickyBit:
					return 32;
				case SFTPAttribute.TextHint:
					return 32768;
				case SFTPAttribute.UID:
					return 8;
				case SFTPAttribute.UntranslatedName:
					return 262144;
				case SFTPAttribute.UserExecute:
					return 32;
				case SFTPAttribute.UserRead:
					return 32;
				case SFTPAttribute.UserWrite:
					return 32;
				default:
					throw new ArgumentOutOfRangeException("sftpAttribute");
			}
		}

		protected SFTPAttribute StringToSFTPAttribute(string name)
		{
			// Only size is a single word; for example, Last Modified Time written with
			// non-breaking spaces lowers to the case that returns MTime.
			switch (name.ToLower())
			{
				case "allocation\u00A0size":
					return SFTPAttribute.AllocationSize;
				case "creation\u00A0time":
					return SFTPAttribute.CTime;
				case "file\u00A0type":
					return SFTPAttribute.FileType;
				case "group\u00A0execute":
					return SFTPAttribute.GroupExecute;
				case "group\u00A0id":
					return SFTPAttribute.GID;
				case "group\u00A0name":
					return SFTPAttribute.Group;
				case "group\u00A0read":
					return SFTPAttribute.GroupRead;
				case "group\u00A0write":
					return SFTPAttribute.GroupWrite;
				case "is\u00A0directory":
					return SFTPAttribute.Directory;
				case "last\u00A0access\u00A0time":
					return SFTPAttribute.ATime;
				case "last\u00A0attribute\u00A0change\u00A0time":
					return SFTPAttribute.CATime;
				case "last\u00A0modified\u00A0time":
					return SFTPAttribute.MTime;
				case "link\u00A0count":
					return SFTPAttribute.LinkCount;
				case "mime\u00A0type":
					return SFTPAttribute.MimeType;
				case "other\u00A0execute":
					return SFTPAttribute.OtherExecute;
				case "other\u00A0read":
					return SFTPAttribute.OtherRead;
				case "other\u00A0write":
					return SFTPAttribute.OtherWrite;
				case "owner\u00A0id":
					return SFTPAttribute.UID;
				case "owner\u00A0name":
					return SFTPAttribute.Owner;
				case "size":
					return SFTPAttribute.Size;
				case "sticky\u00A0bit":
					return SFTPAttribute.StickyBit;
				case "text\u00A0hint":
					return SFTPAttribute.TextHint;
				case "untranslated\u00A0name":
					return SFTPAttribute.UntranslatedName;
				case "user\u00A0execute":
					return SFTPAttribute.UserExecute;
				case "user\u00A0read":
					return SFTPAttribute.UserRead;
				case "user\u00A0write":
					return SFTPAttribute.UserWrite;
				default:
					throw new Exception("Unable to convert string [" + name + "] to attribute type.");
			}
		}
		#endregion
	}
}
