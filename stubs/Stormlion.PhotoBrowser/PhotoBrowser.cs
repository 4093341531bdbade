// Stand-in for Stormlion.PhotoBrowser: PhotoBrowser and Photo as the app fills them. The native viewer
// is the device's: Show() makes this browser the one on screen (Showing) at its start photo, and
// PressActionButton plays the user tapping the viewer's action button on the photo shown.
using System;
using System.Collections.Generic;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }

        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        public List<Photo> Photos { get; set; } = new List<Photo>();

        public int StartIndex { get; set; }

        public bool EnableGrid { get; set; }

        public Action<int> ActionButtonPressed { get; set; }

        /// <summary>The browser on screen, if any.</summary>
        public static PhotoBrowser Showing { get; private set; }

        /// <summary>Index of the photo on screen.</summary>
        public int CurrentIndex { get; private set; }

        public void Show()
        {
            if (Photos == null || Photos.Count == 0)
                return;
            CurrentIndex = Math.Min(Math.Max(StartIndex, 0), Photos.Count - 1);
            Showing = this;
        }

        public void PressActionButton() => ActionButtonPressed?.Invoke(CurrentIndex);
    }
}
