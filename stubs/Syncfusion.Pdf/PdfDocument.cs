// Stand-in for Syncfusion.Pdf.PdfDocument, its page collection, PdfPage and the document template (Syncfusion
// Essential PDF, paid, not served here): A4 pages with 40-point margins whose client area starts below the top
// template; Save writes the pages as a real PDF through PdfSharpCore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using SharpPdfDocument = PdfSharpCore.Pdf.PdfDocument;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        internal const float PageWidth = 595f;
        internal const float PageHeight = 842f;
        internal const float Margin = 40f;

        public PdfDocument()
        {
            Pages = new PdfDocumentPageCollection(this);
            Template = new PdfDocumentTemplate();
        }

        public PdfDocumentPageCollection Pages { get; }

        public PdfDocumentTemplate Template { get; set; }

        internal bool IsClosed { get; private set; }

        /// <summary>Writes the document as PDF to the stream, which is left open.</summary>
        public void Save(Stream stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (IsClosed)
            {
                throw new InvalidOperationException("The document is closed.");
            }
            if (Pages.Count == 0)
            {
                Pages.Add();
            }

            using (var output = new SharpPdfDocument())
            {
                foreach (var page in Pages)
                {
                    var outputPage = output.AddPage();
                    outputPage.Width = XUnit.FromPoint(PageWidth);
                    outputPage.Height = XUnit.FromPoint(PageHeight);
                    using (var graphics = XGraphics.FromPdfPage(outputPage))
                    {
                        Template?.Top?.Graphics.Render(graphics, Margin, Margin);
                        page.Graphics.Render(graphics, Margin, Margin + page.TopTemplateHeight);
                    }
                }
                output.Save(stream, false);
            }
        }

        /// <summary>Ends the work on the document; nothing can be saved after it.</summary>
        public void Close(bool completely)
        {
            IsClosed = true;
        }
    }

    public class PdfDocumentPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument _document;
        private readonly List<PdfPage> _pages = new List<PdfPage>();

        internal PdfDocumentPageCollection(PdfDocument document)
        {
            _document = document;
        }

        public int Count => _pages.Count;

        public PdfPage this[int index] => _pages[index];

        public PdfPage Add()
        {
            var page = new PdfPage(_document);
            _pages.Add(page);
            return page;
        }

        internal int IndexOf(PdfPage page) => _pages.IndexOf(page);

        public IEnumerator<PdfPage> GetEnumerator() => _pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfPage
    {
        internal PdfPage(PdfDocument document)
        {
            Document = document;
            Graphics = new PdfGraphics();
        }

        internal PdfDocument Document { get; }

        /// <summary>What is drawn in the client area of the page.</summary>
        public PdfGraphics Graphics { get; }

        internal float TopTemplateHeight => Document?.Template?.Top?.Height ?? 0f;

        /// <summary>The page size less the margins and the top template.</summary>
        public SizeF GetClientSize()
            => new SizeF(PdfDocument.PageWidth - 2 * PdfDocument.Margin,
                PdfDocument.PageHeight - 2 * PdfDocument.Margin - TopTemplateHeight);

        /// <summary>The page after this one in its document, added when there is none.</summary>
        internal PdfPage NextPage()
        {
            var index = Document.Pages.IndexOf(this);
            return index >= 0 && index + 1 < Document.Pages.Count
                ? Document.Pages[index + 1]
                : Document.Pages.Add();
        }
    }

    public class PdfDocumentTemplate
    {
        /// <summary>Drawn at the top of every page; the client area starts below it.</summary>
        public PdfPageTemplateElement Top { get; set; }
    }

    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(float width, float height)
        {
            Width = width;
            Height = height;
            Graphics = new PdfGraphics();
        }

        public float Width { get; }

        public float Height { get; }

        public PdfGraphics Graphics { get; }
    }
}
