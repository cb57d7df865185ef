using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PELSANIA.RALSAVEL.RD.SIG.API.Attributes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
	/// <summary>
	/// Klasa bazowa podpisujących: parametry, strumień do podpisania i strumień wynikowy, typ
	/// zawartości (z parametru, z rozszerzenia pliku według <see cref="AssignedFileExtensionAttribute"/>,
	/// albo z początku treści). Plik wynikowy utworzony przez konstruktor plikowy jest usuwany przy
	/// zwalnianiu, jeżeli podpisujący nie wyczyści <see cref="fileNameToDelete"/> po udanym zapisie.
	/// </summary>
	public abstract class SignerCoreBase : IDisposable
	{
		protected Parameters parameters;
		protected Stream streamToSign;
		protected Stream streamSigned;
		protected string attachmentFileName;
		protected string fileNameToDelete = "";
		private readonly bool ownsStreams;

		public ContentType ContentType { get; protected set; }
		private SignaturesInfo signatures;
		/// <summary>Podpisy, które treść do podpisania już ma (czytane raz, strumień wraca na swoje miejsce).</summary>
		public SignaturesInfo Signatures
		{
			get
			{
				if (signatures == null)
				{
					long position = streamToSign.Position;
					signatures = new SignaturesReader(streamToSign, ContentType).Signatures;
					streamToSign.Position = position;
				}
				return signatures;
			}
		}

		protected SignerCoreBase(Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany)
		{
			this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
			this.streamToSign = streamToSign ?? throw new ArgumentNullException(nameof(streamToSign));
			this.streamSigned = streamSigned ?? throw new ArgumentNullException(nameof(streamSigned));
			this.attachmentFileName = attachmentFileName;
			ContentType = contentType != ContentType.Nieznany ? contentType : FromFileName(attachmentFileName);
			if (ContentType == ContentType.Nieznany && streamToSign.CanSeek)
				ContentType = FromContent(streamToSign);
		}

		/// <summary>
		/// Bez nazwy pliku wynikowego wynik trafia obok pliku źródłowego, z przyrostkiem ".signed"
		/// przed rozszerzeniem (np. a.xml → a.signed.xml).
		/// </summary>
		protected SignerCoreBase(Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Nieznany)
		{
			this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
			if (string.IsNullOrEmpty(fileNameSigned))
				fileNameSigned = BuildSignedFileName(fileNameToSign);
			attachmentFileName = Path.GetFileName(fileNameToSign);
			ContentType = contentType != ContentType.Nieznany ? contentType : FromFileName(fileNameToSign);
			streamToSign = new FileStream(fileNameToSign, FileMode.Open, FileAccess.Read, FileShare.Read);
			if (ContentType == ContentType.Nieznany)
				ContentType = FromContent(streamToSign);
			streamSigned = new FileStream(fileNameSigned, FileMode.Create, FileAccess.ReadWrite);
			fileNameToDelete = fileNameSigned;
			ownsStreams = true;
		}

		/// <summary>The signed file's name: beside the input, ".signed" before the extension.</summary>
		public static string BuildSignedFileName(string fileNameToSign) =>
			Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileNameToSign)), Path.GetFileNameWithoutExtension(fileNameToSign) + ".signed" + Path.GetExtension(fileNameToSign));

		/// <summary>A file's content type, from its extension, else from its first bytes.</summary>
		public static ContentType DetectContentType(string fileName)
		{
			ContentType type = FromFileName(fileName);
			if (type != ContentType.Nieznany)
				return type;
			using (var stream = File.OpenRead(fileName))
				return FromContent(stream);
		}

		private static ContentType FromFileName(string fileName)
		{
			string extension = Path.GetExtension(fileName ?? "");
			if (string.IsNullOrEmpty(extension))
				return ContentType.Nieznany;
			foreach (FieldInfo field in typeof(ContentType).GetFields(BindingFlags.Public | BindingFlags.Static))
				if (field.GetCustomAttributes<AssignedFileExtensionAttribute>().Any(a => string.Equals(a.Extension, extension, StringComparison.OrdinalIgnoreCase)))
					return (ContentType)field.GetValue(null);
			return ContentType.Nieznany;
		}

		/// <summary>"%PDF" is a PDF, a first "&lt;" (after a byte-order mark and white space) XML.</summary>
		private static ContentType FromContent(Stream stream)
		{
			long position = stream.Position;
			byte[] head = new byte[64];
			int count = stream.Read(head, 0, head.Length);
			stream.Position = position;
			string text = System.Text.Encoding.UTF8.GetString(head, 0, count).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (text.StartsWith("%PDF"))
				return ContentType.Pdf;
			return text.StartsWith("<") ? ContentType.Xml : ContentType.Nieznany;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing || !ownsStreams)
				return;
			streamToSign?.Dispose();
			streamSigned?.Dispose();
			if (!string.IsNullOrEmpty(fileNameToDelete) && File.Exists(fileNameToDelete))
				File.Delete(fileNameToDelete);
		}
	}
}
