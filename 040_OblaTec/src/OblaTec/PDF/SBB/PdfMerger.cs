/*
 * Appends every page of one or more PDFs to a base document and returns the combined bytes. Each
 * source overload ends in Merges(IEnumerable<Stream>), which opens each source in turn and copies
 * its pages into the base PdfDocument through AddPage. The reference cache passed to AddPage is
 * kept per source. The base document is then saved with Save(true), which also disposes it, so one
 * merger performs one merge.
 */
using OblaTec.PDF.SBB.Abstraction;
using SBPDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OblaTec.PDF.SBB
{
    public class PdfMerger : PdfHandler, IDisposable
    {
        readonly PdfDocument doc;

        public PdfMerger(byte[] source)
        {
            doc = new PdfDocument(source);
        }

        public PdfMerger(string source)
            : this(new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
        {

        }
        public PdfMerger(Stream source)
        {
            doc = new PdfDocument(source);
        }

        public void Dispose()
        {
            doc.Close(false);
        }

        public byte[] Merge(params string[] sources)
        {
            return Merges(sources);
        }

        public byte[] Merges(IEnumerable<string> sources)
        {
            // The covariant cast makes this call resolve to the Stream overload; every file is
            // opened once Merges calls ToList, before any page is copied.
            return Merges(sources.Select(s => new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true)) as IEnumerable<Stream>);
        }

        /// <summary>
        /// The whole array is read as a single PDF through one MemoryStream.
        /// </summary>
        public byte[] Merge(params byte[] sources)
        {
            return Merges(new Stream[] { new MemoryStream(sources) } as IEnumerable<Stream>);
        }

        public byte[] Merge(params Stream[] sources)
        {
            return Merges(sources);
        }

        public byte[] Merges(IEnumerable<Stream> sources)
        {
            // Materializing the sequence first lets Any() and the foreach see the same streams; an
            // empty input returns null without saving.
            sources = sources.ToList();
            if (!sources.Any())
            {
                return null;
            }


            foreach (var s in sources)
            {

                using (s)
                {
                    // A new cache for each source, because object numbers are only unique within
                    // one file; a shared cache would map one file's objects onto another file's
                    // copies.
                    Dictionary<int, int> refCache = new Dictionary<int, int>();
                    using (TElPDFDocument doc2 = new TElPDFDocument())
                    {
                        doc2.Open(s);

                        int cnt = doc2.PageInfoCount;
                        for (int k = 0; k < cnt; k++)
                        {
                            doc.AddPage(doc2.GetPageInfo(k), refCache);
                        }

                        doc2.Close(false);
                    }

                }

            }

            return doc.Save(true);
        }
    }
}
