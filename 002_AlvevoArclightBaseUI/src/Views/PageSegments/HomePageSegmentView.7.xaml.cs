using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Methods.Extensions;
using Alvevo.Arclight.Base.Core.Methods.Statics;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Others;
using Alvevo.Arclight.Base.Core.ViewModels.PageSegments;
using Alvevo.Arclight.Base.Core.Models.Builder;
using Alvevo.Arclight.Base.Core.Models.Base;
using Alvevo.Arclight.Base.Core.Methods.Config;
using Alvevo.Arclight.Base.Core.Methods.Methods;
using Alvevo.Arclight.Base.Core.Methods.ViewModels;
using Alvevo.Arclight.Base.Core.Models.Notifiers;
using Alvevo.Arclight.Base.Core.ViewModels.Pages.Calendar;
using Alvevo.Arclight.Base.Core.ViewModels.Pages.Commerce;
using Alvevo.Arclight.Base.UI.Methods;
using Alvevo.Arclight.Base.UI.ViewModels.Pages.Calendar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Methods.Extensions.ReactiveUI;
using Alvevo.Arclight.Base.UI.Methods.Extensions;
using Alvevo.Arclight.Base.UI.Methods.Extensions.ReactiveXF;
using ReactiveUI.XamForms;
using Range = System.Range;
using Alvevo.Arclight.Base.Core.Models.Notifiers.EventArgs;
using Color = Xamarin.Forms.Color;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.Methods.Objects;
using Alvevo.Arclight.Base.Core.Models.Collections;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Compounds;
using Alvevo.Arclight.Base.UI.Views.ContentViews;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Indications;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Cards.Calendar;
using Alvevo.Arclight.Base.UI.Views.Cells.Calendar;
using Alvevo.Arclight.Base.UI.Views.Cells.Calendar.UI;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Buttons;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Compounds.Calendar;
using Alvevo.Arclight.Base.UI.Views.Cells;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Inputs;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Selectors;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Headers.Calendar;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Compounds.Settings;
using Alvevo.Arclight.Base.UI.Views.CompoundViews.Cards;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Badges;
using Alvevo.Arclight.Base.UI.Views.ContentViews.Overlays;
using Alvevo.Arclight.Base.UI.ViewModels.Pages.Misc.Settings;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Calendar;
using Alvevo.Arclight.Base.UI.ViewModels.PageSegments;
using Syncfusion.SfCalendar.XForms.Cells;
using Alvevo.Arclight.Base.UI.Methods.Enums;
using Alvevo.Arclight.Base.UI.ViewModels.Cells;
using FFImageLoading.Forms;
using Alvevo.Arclight.Base.UI.ViewModels.Pages.Commerce;
using Alvevo.Arclight.Base.UI.Views.Pages.Generics;
using Alvevo.Arclight.Base.UI.Services.Implementations;
using Alvevo.Arclight.Base.UI.Services.Interfaces;
using Alvevo.Arclight.Base.UI.ViewModels.Cells.Base;
using Alvevo.Arclight.Base.UI.ViewModels.Extensions;
using Syncfusion.SfDataGrid.XForms;
using ScaleModes = FFImageLoading.Work.ScaleModes;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
    }
}
