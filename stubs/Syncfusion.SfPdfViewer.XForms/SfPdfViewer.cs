// Stand-in for Syncfusion.SfPdfViewer.XForms.SfPdfViewer (paid, not served here): a ContentView holding the
// PDF stream it is given; it reads the page count from the document's page objects and shows it. Printing is
// the device's part: Print raises PrintRequested with the document for the host to handle.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
	/// <summary>
	/// A newly set stream is copied into a byte array, and the page count is found by counting
	/// "/Type /Page" entries in the raw bytes. Unlike Syncfusion's viewer, this stub renders no
	/// pages and shows only a label with that count.
	/// </summary>
	public class DocumentLoadedEventArgs : EventArgs
	{
		public int PageCount { get; internal set; }
	}

	public class PrintRequestedEventArgs : EventArgs
	{
		public string FileName { get; internal set; }

		public byte[] Document { get; internal set; }
	}

	public class SfPdfViewer : ContentView
	{
		readonly Label info = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
		byte[] document;

		public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null, propertyChanged: (b, o, n) => ((SfPdfViewer)b).OnInputChanged((Stream)o, (Stream)n));
		public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }

		public static readonly BindableProperty IsToolbarVisibleProperty = BindableProperty.Create(nameof(IsToolbarVisible), typeof(bool), typeof(SfPdfViewer), true);
		public bool IsToolbarVisible { get => (bool)GetValue(IsToolbarVisibleProperty); set => SetValue(IsToolbarVisibleProperty, value); }

		public static readonly BindableProperty PageNumberProperty = BindableProperty.Create(nameof(PageNumber), typeof(int), typeof(SfPdfViewer), 0);
		public int PageNumber { get => (int)GetValue(PageNumberProperty); set => SetValue(PageNumberProperty, value); }


		public event EventHandler<DocumentLoadedEventArgs> DocumentLoaded;
		public event EventHandler<PrintRequestedEventArgs> PrintRequested;

		public SfPdfViewer()
		{
			Content = info;
		}

		public int PageCount { get; private set; }

		public void Print(string fileName) => PrintRequested?.Invoke(this, new PrintRequestedEventArgs { FileName = fileName, Document = document });

		void OnInputChanged(Stream oldValue, Stream newValue)
		{
			document = null;
			PageCount = 0;
			if (newValue != null)
			{
				using (var copy = new MemoryStream())
				{
					if (newValue.CanSeek)
						newValue.Position = 0;
					newValue.CopyTo(copy);
					document = copy.ToArray();
				}
				if (newValue.CanSeek)
					newValue.Position = 0;
				var text = Encoding.GetEncoding("ISO-8859-1").GetString(document);
				PageCount = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
				PageNumber = PageCount > 0 ? 1 : 0;
			}
			info.Text = document == null ? string.Empty : $"PDF, {PageCount} page(s)";
			DocumentLoaded?.Invoke(this, new DocumentLoadedEventArgs { PageCount = PageCount });
		}
	}
}
