using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Range = System.Range;
using Color = Xamarin.Forms.Color;
using ReactiveUI;
using FFImageLoading.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{ 
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
    }
}
