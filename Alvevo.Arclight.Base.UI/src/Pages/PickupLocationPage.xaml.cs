/*
 * Shows the view model's branches as markers on a tile map and hands a tapped marker's branch to
 * the view model. Markers are built only after the view model is set, and the map is centred on
 * the first branch. Each tile request gets a web address built from that tile's X, Y and zoom
 * level, and every pan start is counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Elements;
using Syncfusion.SfMaps.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickupLocationPage
    {
        /// <summary>
        /// Starts at -1, so the first pan start brings it to 0.
        /// </summary>
        private int _layerCount = -1;

        public PickupLocationPage()
        {
            InitializeComponent();
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Runs here, not in the constructor, because it reads branches from the view model.
            InitializeBranchMarkers();
        }

        private void InitializeBranchMarkers()
        {
            IList<WpBranch> branches = ViewModel.Branches;

            if (branches != null)
            {
                if (branches.Any())
                {
                    bool isFirst = true;

                    foreach (WpBranch branch in branches)
                    {
                        // The marker keeps its branch so that a tap can later recover it.
                        imageryLayer.Markers.Add(new CustomMarker()
                        {
                            Latitude = branch.Latitude.ToString(),
                            Longitude = branch.Longitude.ToString(),
                            Branch = branch,
                        });

                        // Only the first branch in the list sets the map centre and the zoom level
                        // of 10.
                        if (isFirst)
                        {
                            imageryLayer.GeoCoordinates = new Point((double)branch.Latitude, (double)branch.Longitude);
                            sfMaps.ZoomLevel = 10;

                            isFirst = false;
                        }
                    }
                }
            }
        }

        private void ImageryLayer_RequestTileUri(object sender, TileUriArgs e)
        {
            // Each tile address is built from the tile's X, Y and zoom level.
            string uri = "http://mt1.google.com/vt/lyrs=m&x=" + e.X + "&y=" + e.Y + "&z=" + e.ZoomLevel;

            e.Uri = uri;
        }

        private void SfMaps_Panning(object sender, MapPanUpdatedEventArgs e)
        {
            // The count goes up once when a pan begins, not on its later updates.
            if 
            (e.Started)
            {
                _layerCount++;
            }
        }

        private void ImageryLayer_MarkerSelected(object sender, MarkerSelectedEventArgs e)
        {
            CustomMarker marker = e.MapMarker as CustomMarker;

            // The tapped marker's branch becomes the argument of the view model's select command.
            ViewModel.SelectMarkerCommand.Execute(marker.Branch);
        }
    }
}
