/*
 * Builds the user details page: after the XAML is loaded and bindings are added, it assigns item
 * templates for the shipping address list and the attachment list. Both templates reach back to
 * the page's view model for their commands and flags, while each row's own binding context is its
 * item.
 */
using Alvevo.Arclight.Base.Core.ViewModels;

using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;
using Xamarin.CommunityToolkit.Markup;
using ReactiveUI;

using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.UI.Dialogs;
using Alvevo.Arclight.Base.UI.Views.Templates;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class UserDetailsPage : BaseContentPage<UserDetailsViewModel>, IViewFor<UserDetailsViewModel>
    {
        public UserDetailsPage()
            : base()
        {
            // Creates the XAML-named elements such as shippingAddresses and attachmentListView, so
            // it must run before any line below touches them.
            InitializeComponent();

            this.AddBindings();

            // Each address row's BindingContext is its own item, so the edit flag and command are
            // bound with shippingAddresses as source, where "BindingContext." reaches the
            // page-level context instead.
            BindableLayout.SetItemTemplate(shippingAddresses, new DataTemplate(() =>
                new ShippingAddressItemView()
                        .Bind(ShippingAddressItemView.AllowedToEditProperty, "BindingContext.IsUserAllowedToEditShippingAddresses", source: shippingAddresses)
                        .Bind(ShippingAddressItemView.EditCommandProperty, "BindingContext.UpdateOrDeleteCommand", source: shippingAddresses)));

            // Builds one row per attachment item; the lambda runs for each row created, so
            // ViewModel is read at that time rather than when the template is assigned.
            attachmentListView.ItemTemplate = new DataTemplate(()=>
            {
                Label title = new Label()
                        .Margin(0)
                        .FontSize(Device.GetNamedSize(NamedSize.Body, typeof(Label)))
                        .Padding(0,10,0,0)
                        .Invoke(lbl =>
                        {
                            // Long file names are cut with an ellipsis at the end, keeping the
                            // title inside the star-sized middle column.
                            lbl.LineBreakMode = LineBreakMode.TailTruncation;
                        })
                        .Bind(Label.TextProperty, nameof(MediaAttachmentItemViewModel.FileName));

                // Thumbnail for non-PDF items; its visibility is bound below to the inverted IsPdf
                // flag, so exactly one of it and the PDF badge shows.
                Image imgSrc  =  new Image().Aspect(Aspect.Fill)
                .WidthRequest(38)
                        .Bind(Image.SourceProperty, nameof(MediaAttachmentItemViewModel.ImageToDisplay), converter: Converters.ImageNameToSrcImageSource);

             // Small bordered "PDF" badge shown in place of the thumbnail when IsPdf is true.
             var   pdfFrame = new Frame()
              .PaddingLeftRight(0)
              .PaddingTopBottom(9)
              .WidthRequest(19)
              .HeightRequest(26)
              .CenterHorizontal()
              .CenterVertical()
              .CornerRadius(5)
               .Invoke(fr =>
               {
                   fr.BackgroundColor = Color.Transparent;
                   fr.BorderColor = Color.FromHex("#919BA3");
                   fr.HasShadow = false;
               }).Invoke(f => f.Content = new Label()
                  .Text("PDF")
                  .FontSize(9)
                  .CenterHorizontal()
                  .Padding(0));

                // One 40-unit row with columns of 41 (preview), the remaining width (title) and 17
                // (delete icon).
                return new Grid()
                        .RowDefinitions((40, GridUnitType.Absolute))
                        .ColumnDefinitions((41, GridUnitType.Absolute),(1, GridUnitType.Star), (17, GridUnitType.Absolute))
                        .Invoke(grid =>
                        {
                            // CommandParameter bound to "." passes the row's attachment item
                            // itself to the command.
                            grid.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.AttachmentTappedCommand }
                                .Bind(TapGestureRecognizer.CommandParameterProperty, "."));
                        })
                        .Bind(Grid.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.IsNotAddMoreButton))
                        .Children(
                            new Frame()
                              .Grid(row: 0, column: 0)
                              .PaddingBottom(3)
                              .BackgroundColor(Color.White)
                              .HorizontalOptions(LayoutOptions.Center)
                              .WidthRequest(35)
                              .HeightRequest(41)
                              .Children
                              (
                                  imgSrc.Bind(Image.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.IsPdf), converter: Converters.InvertedBoolConverter),
                                  pdfFrame.Bind(Frame.IsVisibleProperty, nameof(MediaAttachmentItemViewModel.IsPdf))
                              ),
                            title.Grid(row: 0, column: 1),
                            new Path()
                            .Invoke(path =>
                            {
                                // The delete icon's shape comes from the "delIconData" resource,
                                // stretched into the 14x14 box and filled red.
                                path.Aspect = Stretch.Fill;
                                path.Fill = new SolidColorBrush(Color.FromHex("#ED1A3B"));
                            })
                            .DynamicResource(Path.DataProperty, "delIconData")
                            .WidthRequest(14)
                            .HeightRequest(14)
                            .Invoke(path => path.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.DeleteAttachmentCommand }
                                .Bind(TapGestureRecognizer.CommandParameterProperty, ".")))
                            .Grid(row: 0, column: 2),
                            new BoxView()
                            .HeightRequest(1)
                            .BackgroundColor(Color.FromHex("#919BA3"))
                            .VerticalOptions(LayoutOptions.End)
                            .Grid(row: 0, column: 0, layoutOptions:LayoutOptions.EndAndExpand)
                        );
            });
        }
    }
}
