using OblaTec.PDF.SBB.Abstraction;
using SBPDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OblaTec.PDF.SBB
{
    /// <summary>
    /// Represents merger for PDF documents
    /// </summary>
    public class PdfMerger : PdfHandler, IDisposable
    {
        /// <summary>
        /// The first source is the merge target; pages from each later Merge source are appended to
        /// it.
        /// </summary>
        private readonly PdfDocument doc;

        public PdfMerger(byte[] source)
        {
            doc = new PdfDocument(source);
        }

        public PdfMerger(string source) : this(new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
        }

        public PdfMerger(Stream source)
        {
            doc = new PdfDocument(source);
        }

        /// <summary>
        /// Discards unsaved changes, and after Merge it runs on a document that is already
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            doc.Close(false);
        }

        /// <summary>
        /// Merge of multiple files to one
        /// </summary>
        /// <param name="sources">Files to merge</param>
        /// <returns>Merged result as a <see cref="byte"/> array</returns>
        public byte[] Merge(params string[] sources)
        {
            return Merges(sources);
        }

        /// <summary>
        /// Merge of multiple files to one
        /// </summary>
        /// <param name="sources">Files to merge</param>
        /// <returns>Merged result as a <see cref="byte"/> array</returns>
        public byte[] Merges(IEnumerable<string> sources)
        {
            // Streams open lazily during enumeration; each is disposed in the loop in Merges.
            return Merges(sources.Select(s => new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true)));
        }

        /// <summary>
        /// Merge of multiple files to one
        /// </summary>
        /// <param name="sources">Files to merge</param>
        /// <returns>Merged result as a <see cref="byte"/> array</returns>
        public byte[] Merge(params byte[] sources)
        {
            return Merges(new Stream[] { new MemoryStream(sources) });
        }

        /// <summary>
        /// Merge of multiple files to one
        /// </summary>
        /// <param name="sources">Files to merge</param>
        /// <returns>Merged result as a <see cref="byte"/> array</returns>
        public byte[] Merge(params Stream[] sources)
        {
            return Merges(sources);
        }

        /// <summary>
        /// Merge of multiple files to one
        /// </summary>
        /// <param name="sources">Files to merge</param>
        /// <returns>Merged result as a <see cref="byte"/> array</returns>
        public byte[] Merges(IEnumerable<Stream> sources)
        {
            // A lazy sequence is enumerated once, so Any() and the loop share the same streams.
            sources = sources.ToList();
            if (!sources.Any())
            {
                return null;
            }

            foreach (var source in sources)
            {
                using (source)
                {
                    // A fresh cache for each source, because its object numbers are meaningful
                    // only within that file.
                    var refCaches = new Dictionary<int, int>();
                    using (TElPDFDocument pdfDoc = new TElPDFDocument())
                    {
                        pdfDoc.Open(source);

                        var pageCount = pdfDoc.PageInfoCount;
                        for (int i = 0; i < pageCount; i++)
                        {
                            doc.AddPage(pdfDoc.GetPageInfo(i), refCaches);
                        }

                        pdfDoc.Close(false);
                    }

                }
            }

            // Saving disposes doc, so one merger can merge only once.
            return doc.Save(true);
        }
    }
}
