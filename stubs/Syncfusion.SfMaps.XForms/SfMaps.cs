// Stand-in for Syncfusion.SfMaps.XForms (paid, not served here): SfMaps with an ImageryLayer of map tiles
// and markers. The layer works in Web Mercator: it asks RequestTileUri for the address of each tile around
// GeoCoordinates at ZoomLevel (the addresses are kept in TileUris, nothing is downloaded here), places the
// markers by their latitude/longitude, raises MarkerSelected on a marker tap, and a pan moves the centre.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfMaps.XForms
{
	/// <summary>
	/// ImageryLayer turns its centre GeoCoordinates and each marker's latitude and longitude into
	/// Web Mercator pixels at the owning SfMaps' ZoomLevel, rounded to a whole number. SfMaps moves
	/// its imagery layers by the pixel distance of each pan step. Unlike Syncfusion's SfMaps, which
	/// downloads and draws map tiles, this stub draws no imagery and only keeps in TileUris the
	/// addresses that handlers return.
	/// </summary>
	public class TileUriArgs : EventArgs
	{
		public int X { get; internal set; }

		public int Y { get; internal set; }

		public int ZoomLevel { get; internal set; }

		public string Uri { get; set; }
	}

	public class MarkerSelectedEventArgs : EventArgs
	{
		public MapMarker MapMarker { get; internal set; }
	}

	public class MapPanUpdatedEventArgs : EventArgs
	{
		public bool Started { get; internal set; }

		public bool Completed { get; internal set; }

		public Point Position { get; internal set; }
	}

	public class MapMarker : BindableObject
	{
		public static readonly BindableProperty LatitudeProperty = BindableProperty.Create(nameof(Latitude), typeof(string), typeof(MapMarker), null);
		public string Latitude { get => (string)GetValue(LatitudeProperty); set => SetValue(LatitudeProperty, value); }

		public static readonly BindableProperty LongitudeProperty = BindableProperty.Create(nameof(Longitude), typeof(string), typeof(MapMarker), null);
		public string Longitude { get => (string)GetValue(LongitudeProperty); set => SetValue(LongitudeProperty, value); }

		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(MapMarker), null);
		public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }


		internal bool TryGetPosition(out double latitude, out double longitude)
		{
			longitude = 0;
			return TryRead(Latitude, out latitude) && TryRead(Longitude, out longitude);
		}

		static bool TryRead(string text, out double value) =>
			double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
			|| double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public abstract class MapsLayer : ContentView
	{
		internal SfMaps Map { get; set; }

		internal abstract void Redraw();
	}

	public class ImageryLayer : MapsLayer
	{
		const double TileSize = 256d;
		readonly AbsoluteLayout canvas = new AbsoluteLayout();
		readonly List<string> tileUris = new List<string>();

		public static readonly BindableProperty GeoCoordinatesProperty = BindableProperty.Create(nameof(GeoCoordinates), typeof(Point), typeof(ImageryLayer), default(Point), propertyChanged: (b, o, n) => ((ImageryLayer)b).OnGeoChanged((Point)o, (Point)n));
		public Point GeoCoordinates { get => (Point)GetValue(GeoCoordinatesProperty); set => SetValue(GeoCoordinatesProperty, value); }

		public static readonly BindableProperty MarkerTemplateProperty = BindableProperty.Create(nameof(MarkerTemplate), typeof(DataTemplate), typeof(ImageryLayer), null, propertyChanged: (b, o, n) => ((ImageryLayer)b).OnGeoChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate MarkerTemplate { get => (DataTemplate)GetValue(MarkerTemplateProperty); set => SetValue(MarkerTemplateProperty, value); }

		public static readonly BindableProperty MarkersProperty = BindableProperty.Create(nameof(Markers), typeof(ObservableCollection<MapMarker>), typeof(ImageryLayer), null, propertyChanged: (b, o, n) => ((ImageryLayer)b).OnMarkersChanged((ObservableCollection<MapMarker>)o, (ObservableCollection<MapMarker>)n));
		public ObservableCollection<MapMarker> Markers { get => (ObservableCollection<MapMarker>)GetValue(MarkersProperty); set => SetValue(MarkersProperty, value); }

		public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double), typeof(ImageryLayer), 0d);
		public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }

		public static readonly BindableProperty ResetOnDoubleTapProperty = BindableProperty.Create(nameof(ResetOnDoubleTap), typeof(bool), typeof(ImageryLayer), true);
		/// <summary>
		/// ResetOnDoubleTap is stored, but no double-tap gesture is attached, so a double tap never
		/// resets the view here. Syncfusion's layer returns to its starting centre and zoom on a
		/// double tap.
		/// </summary>
		public bool ResetOnDoubleTap { get => (bool)GetValue(ResetOnDoubleTapProperty); set => SetValue(ResetOnDoubleTapProperty, value); }


		public event EventHandler<TileUriArgs> RequestTileUri;
		public event EventHandler<MarkerSelectedEventArgs> MarkerSelected;

		public ImageryLayer()
		{
			Markers = new ObservableCollection<MapMarker>();
			Content = canvas;
		}

		/// <summary>Addresses of the tiles on screen, as RequestTileUri gave them.</summary>
		public IReadOnlyList<string> TileUris => tileUris;

		/// <summary>The area of the layer on screen.</summary>
		public Rectangle MapBounds => new Rectangle(0, 0, Width > 0 ? Width : 0, Height > 0 ? Height : 0);

		int Zoom => (int)Math.Round(Map?.ZoomLevel ?? 1d);

		static double WorldSize(int zoom) => TileSize * Math.Pow(2, zoom);

		static Point ToPixel(double latitude, double longitude, int zoom)
		{
			var size = WorldSize(zoom);
			var sin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180d);
			var x = (longitude + 180d) / 360d * size;
			var y = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size;
			return new Point(x, y);
		}

		static Point ToLatLon(Point pixel, int zoom)
		{
			var size = WorldSize(zoom);
			var longitude = pixel.X / size * 360d - 180d;
			var n = Math.PI - 2 * Math.PI * pixel.Y / size;
			var latitude = 180d / Math.PI * Math.Atan(Math.Sinh(n));
			return new Point(latitude, longitude);
		}

		/// <summary>Latitude (X) and longitude (Y) at a point of the layer.</summary>
		public Point GetLatLonFromPoint(Point point)
		{
			var centre = ToPixel(GeoCoordinates.X, GeoCoordinates.Y, Zoom);
			return ToLatLon(new Point(centre.X + point.X - MapBounds.Width / 2, centre.Y + point.Y - MapBounds.Height / 2), Zoom);
		}

		internal void PanBy(double dx, double dy)
		{
			var centre = ToPixel(GeoCoordinates.X, GeoCoordinates.Y, Zoom);
			GeoCoordinates = ToLatLon(new Point(centre.X - dx, centre.Y - dy), Zoom);
		}

		void OnGeoChanged<T>(T oldValue, T newValue) => Redraw();

		void OnMarkersChanged(ObservableCollection<MapMarker> oldValue, ObservableCollection<MapMarker> newValue)
		{
			if (oldValue != null)
				oldValue.CollectionChanged -= OnMarkerItemsChanged;
			if (newValue != null)
				newValue.CollectionChanged += OnMarkerItemsChanged;
			Redraw();
		}

		void OnMarkerItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Redraw();

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			Redraw();
		}

		internal override void Redraw()
		{
			var zoom = Zoom;
			var centre = ToPixel(GeoCoordinates.X, GeoCoordinates.Y, zoom);
			var tiles = (int)Math.Pow(2, zoom);
			var centreX = (int)Math.Floor(centre.X / TileSize);
			var centreY = (int)Math.Floor(centre.Y / TileSize);
			tileUris.Clear();
			// Only the 3-by-3 block of tiles around the centre tile is requested, whatever the
			// layer's size; Syncfusion's layer requests every tile covering the view. Rows outside
			// 0 to 2^zoom-1 are skipped and columns wrap, so at zoom 1 a centre column of 0
			// requests columns 1, 0 and 1.
			for (var y = centreY - 1; y <= centreY + 1; y++)
				for (var x = centreX - 1; x <= centreX + 1; x++)
				{
					if (y < 0 || y >= tiles)
						continue;
					var args = new TileUriArgs { X = (x % tiles + tiles) % tiles, Y = y, ZoomLevel = zoom };
					RequestTileUri?.Invoke(this, args);
					if (!string.IsNullOrEmpty(args.Uri))
						tileUris.Add(args.Uri);
				}

			canvas.Children.Clear();
			foreach (var marker in Markers ?? new ObservableCollection<MapMarker>())
			{
				if (!marker.TryGetPosition(out var latitude, out var longitude))
					continue;
				var pixel = ToPixel(latitude, longitude, zoom);
				var view = MarkerTemplate?.CreateContent() as View ?? new BoxView { Color = Color.Red, WidthRequest = 10, HeightRequest = 10 };
				view.BindingContext = marker;
				var tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => MarkerSelected?.Invoke(this, new MarkerSelectedEventArgs { MapMarker = marker });
				view.GestureRecognizers.Add(tap);
				AbsoluteLayout.SetLayoutBounds(view, new Rectangle(pixel.X - centre.X + MapBounds.Width / 2, pixel.Y - centre.Y + MapBounds.Height / 2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
				canvas.Children.Add(view);
			}
		}
	}

	[ContentProperty(nameof(Layers))]
	public class SfMaps : ContentView
	{
		readonly Grid stack = new Grid();
		double panX;
		double panY;

		public static readonly BindableProperty LayersProperty = BindableProperty.Create(nameof(Layers), typeof(ObservableCollection<MapsLayer>), typeof(SfMaps), null, propertyChanged: (b, o, n) => ((SfMaps)b).OnLayersChanged((ObservableCollection<MapsLayer>)o, (ObservableCollection<MapsLayer>)n));
		public ObservableCollection<MapsLayer> Layers { get => (ObservableCollection<MapsLayer>)GetValue(LayersProperty); set => SetValue(LayersProperty, value); }

		public static readonly BindableProperty ZoomLevelProperty = BindableProperty.Create(nameof(ZoomLevel), typeof(double), typeof(SfMaps), 1d, propertyChanged: (b, o, n) => ((SfMaps)b).OnZoomChanged((double)o, (double)n));
		public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }

		public static readonly BindableProperty MinZoomProperty = BindableProperty.Create(nameof(MinZoom), typeof(double), typeof(SfMaps), 1d);
		public double MinZoom { get => (double)GetValue(MinZoomProperty); set => SetValue(MinZoomProperty, value); }

		public static readonly BindableProperty MaxZoomProperty = BindableProperty.Create(nameof(MaxZoom), typeof(double), typeof(SfMaps), 20d);
		public double MaxZoom { get => (double)GetValue(MaxZoomProperty); set => SetValue(MaxZoomProperty, value); }

		public static readonly BindableProperty EnablePanningProperty = BindableProperty.Create(nameof(EnablePanning), typeof(bool), typeof(SfMaps), true);
		public bool EnablePanning { get => (bool)GetValue(EnablePanningProperty); set => SetValue(EnablePanningProperty, value); }

		public static readonly BindableProperty EnableZoomingProperty = BindableProperty.Create(nameof(EnableZooming), typeof(bool), typeof(SfMaps), true);
		/// <summary>
		/// Nothing reads EnableZooming and no pinch gesture is attached, so in this stub the zoom
		/// changes only when ZoomLevel is set in code. Syncfusion's SfMaps also zooms on a pinch.
		/// </summary>
		public bool EnableZooming { get => (bool)GetValue(EnableZoomingProperty); set => SetValue(EnableZoomingProperty, value); }


		public event EventHandler<MapPanUpdatedEventArgs> Panning;

		public SfMaps()
		{
			Layers = new ObservableCollection<MapsLayer>();
			Content = stack;
			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(pan);
		}

		void OnLayersChanged(ObservableCollection<MapsLayer> oldValue, ObservableCollection<MapsLayer> newValue)
		{
			if (oldValue != null)
				oldValue.CollectionChanged -= OnLayerItemsChanged;
			if (newValue != null)
				newValue.CollectionChanged += OnLayerItemsChanged;
			Arrange();
		}

		void OnLayerItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Arrange();

		void Arrange()
		{
			stack.Children.Clear();
			foreach (var layer in Layers ?? new ObservableCollection<MapsLayer>())
			{
				layer.Map = this;
				stack.Children.Add(layer);
				layer.Redraw();
			}
		}

		void OnZoomChanged(double oldValue, double newValue)
		{
			var clamped = Math.Max(MinZoom, Math.Min(MaxZoom, newValue));
			if (clamped != newValue)
			{
				ZoomLevel = clamped;
				return;
			}
			foreach (var layer in Layers ?? new ObservableCollection<MapsLayer>())
				layer.Redraw();
		}

		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			if (!EnablePanning)
				return;
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					panX = panY = 0;
					Panning?.Invoke(this, new MapPanUpdatedEventArgs { Started = true });
					break;
				case GestureStatus.Running:
					foreach (var layer in Layers)
						if (layer is ImageryLayer imagery)
							imagery.PanBy(e.TotalX - panX, e.TotalY - panY);
					panX = e.TotalX;
					panY = e.TotalY;
					Panning?.Invoke(this, new MapPanUpdatedEventArgs { Position = new Point(e.TotalX, e.TotalY) });
					break;
				case GestureStatus.Completed:
				case GestureStatus.Canceled:
					Panning?.Invoke(this, new MapPanUpdatedEventArgs { Completed = true, Position = new Point(panX, panY) });
					break;
			}
		}
	}
}
