// Stand-in for Syncfusion.XForms.SignaturePad.SfSignaturePad (Syncfusion.SfSignaturePad.XForms, paid, not
// served here): a ContentView recording the strokes a finger draws (pan gestures, or AddStroke from the host);
// Save draws them into a PNG (own small encoder) and puts it in ImageSource; Clear forgets them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xamarin.Forms;

namespace Syncfusion.XForms.SignaturePad
{
	public class SfSignaturePad : ContentView
	{
		/// <summary>
		/// Strokes are only kept in this list and drawn nowhere on screen, so the pad stays blank
		/// while a finger draws; only Save renders them. Syncfusion's pad shows the ink as it is
		/// drawn.
		/// </summary>
		readonly List<List<Point>> strokes = new List<List<Point>>();
		List<Point> current;
		Point panStart;

		public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SfSignaturePad), Color.Black);
		public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }

		public static readonly BindableProperty MinimumStrokeWidthProperty = BindableProperty.Create(nameof(MinimumStrokeWidth), typeof(double), typeof(SfSignaturePad), 1d);
		public double MinimumStrokeWidth { get => (double)GetValue(MinimumStrokeWidthProperty); set => SetValue(MinimumStrokeWidthProperty, value); }

		public static readonly BindableProperty MaximumStrokeWidthProperty = BindableProperty.Create(nameof(MaximumStrokeWidth), typeof(double), typeof(SfSignaturePad), 5d);
		public double MaximumStrokeWidth { get => (double)GetValue(MaximumStrokeWidthProperty); set => SetValue(MaximumStrokeWidthProperty, value); }

		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfSignaturePad), null);
		public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }


		public event EventHandler DrawStarted;
		public event EventHandler DrawCompleted;

		public SfSignaturePad()
		{
			BackgroundColor = Color.White;
			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(pan);
		}

		public bool IsEmpty => strokes.Count == 0;

		/// <summary>Adds one drawn stroke (points in the pad's own coordinates).</summary>
		public void AddStroke(IEnumerable<Point> points)
		{
			strokes.Add(new List<Point>(points));
			DrawCompleted?.Invoke(this, EventArgs.Empty);
		}

		public void Clear()
		{
			strokes.Clear();
			current = null;
			ImageSource = null;
		}

		/// <summary>Draws the strokes into a PNG and sets ImageSource to it.</summary>
		public void Save()
		{
			var png = RenderPng();
			ImageSource = png == null ? null : Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(png));
		}

		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					// Pan events give only offsets from where the pan began, so in this stub every
					// stroke starts at the pad's centre rather than under the finger as in
					// Syncfusion's pad.
					panStart = new Point(Width / 2, Height / 2);
					current = new List<Point> { panStart };
					strokes.Add(current);
					DrawStarted?.Invoke(this, EventArgs.Empty);
					break;
				case GestureStatus.Running:
					current?.Add(new Point(panStart.X + e.TotalX, panStart.Y + e.TotalY));
					break;
				case GestureStatus.Completed:
				case GestureStatus.Canceled:
					current = null;
					DrawCompleted?.Invoke(this, EventArgs.Empty);
					break;
			}
		}

		byte[] RenderPng()
		{
			var width = Math.Max(1, (int)Math.Ceiling(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 300));
			var height = Math.Max(1, (int)Math.Ceiling(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 150));
			var pixels = new byte[width * height * 4];
			var color = StrokeColor;
			// Every dab uses half of MinimumStrokeWidth as its radius, and MaximumStrokeWidth is
			// read nowhere, so lines have one fixed width; Syncfusion's pad varies the width
			// between the two.
			var radius = Math.Max(0.5, MinimumStrokeWidth / 2);
			foreach (var stroke in strokes)
				for (var i = 0; i < stroke.Count; i++)
				{
					var from = stroke[i];
					var to = i + 1 < stroke.Count ? stroke[i + 1] : from;
					var steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y))));
					for (var s = 0; s <= steps; s++)
					{
						var x = from.X + (to.X - from.X) * s / steps;
						var y = from.Y + (to.Y - from.Y) * s / steps;
						Dab(pixels, width, height, x, y, radius, color);
					}
				}
			return EncodePng(pixels, width, height);
		}

		static void Dab(byte[] pixels, int width, int height, double cx, double cy, double radius, Color color)
		{
			for (var y = (int)Math.Floor(cy - radius); y <= (int)Math.Ceiling(cy + radius); y++)
				for (var x = (int)Math.Floor(cx - radius); x <= (int)Math.Ceiling(cx + radius); x++)
				{
					if (x < 0 || y < 0 || x >= width || y >= height || (x - cx) * (x - cx) + (y - cy) * (y - cy) > radius * radius)
						continue;
					var at = (y * width + x) * 4;
					pixels[at] = (byte)(color.R * 255);
					pixels[at + 1] = (byte)(color.G * 255);
					pixels[at + 2] = (byte)(color.B * 255);
					pixels[at + 3] = (byte)(color.A * 255);
				}
		}

		static byte[] EncodePng(byte[] rgba, int width, int height)
		{
			var raw = new MemoryStream();
			for (var y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				raw.Write(rgba, y * width * 4, width * 4);
			}
			var data = raw.ToArray();
			var zlib = new MemoryStream();
			zlib.WriteByte(0x78);
			zlib.WriteByte(0x9C);
			using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
				deflate.Write(data, 0, data.Length);
			WriteBigEndian(zlib, Adler32(data));

			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			WriteBigEndian(header, (uint)width);
			WriteBigEndian(header, (uint)height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			WriteChunk(png, "IDAT", zlib.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream png, string type, byte[] data)
		{
			WriteBigEndian(png, (uint)data.Length);
			var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			png.Write(typeBytes, 0, 4);
			png.Write(data, 0, data.Length);
			var crcInput = new byte[4 + data.Length];
			Array.Copy(typeBytes, crcInput, 4);
			Array.Copy(data, 0, crcInput, 4, data.Length);
			WriteBigEndian(png, Crc32(crcInput));
		}

		static void WriteBigEndian(Stream stream, uint value)
		{
			stream.WriteByte((byte)(value >> 24));
			stream.WriteByte((byte)(value >> 16));
			stream.WriteByte((byte)(value >> 8));
			stream.WriteByte((byte)value);
		}

		static uint Crc32(byte[] data)
		{
			var crc = 0xFFFFFFFFu;
			foreach (var b in data)
			{
				crc ^= b;
				for (var k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc ^ 0xFFFFFFFFu;
		}

		static uint Adler32(byte[] data)
		{
			uint a = 1, b = 0;
			foreach (var d in data)
			{
				a = (a + d) % 65521;
				b = (b + a) % 65521;
			}
			return (b << 16) | a;
		}
	}
}
