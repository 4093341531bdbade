/*
 * Describes a PDF to show: a title, a file name, two separate streams labelled standard and
 * alternative, and whether deletion is allowed. This class holds the streams by reference and
 * never opens or disposes them.
 */
using System.IO;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PdfViewerParameter
    {
        public PdfViewerParameter()
        {
        }

        public string Title { get; set; }
        
        public Stream PdfStandardStream { get; set; }
        
        public Stream PdfAlternativeStream { get; set; }
        
        public string Filename { get; set; }
        
        public bool CanDelete { get; set; }
    }
}
