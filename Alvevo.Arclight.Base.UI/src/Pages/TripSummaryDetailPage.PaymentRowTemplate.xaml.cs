/*
 * Builds, in code, the view for one payment row in the trip summary detail list, and resolves the
 * styles and colors it uses. The row is a tappable vertical stack holding a grid and a separator.
 * The grid shows the date and id, a status dot and label, the company name, the amount with an
 * icon, and two badges. Most bindings read the row's own item. The tap command and currency symbol
 * instead come from the nearest ancestor whose BindingContext is a TripSummaryDetailViewModel.
 * Style lookups go through GetStaticResource, which checks the page's resources before the
 * application's.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel>
	{
		/// <summary>
		/// Each call builds a fresh view tree with bindings but no data, so the values appear only
		/// once the view gets an item as its BindingContext.
		/// </summary>
		private object LoadDataTemplate()
		{
			var tapGestureRecognizer = new TapGestureRecognizer();
			// The command binds to the page view model rather than to the item, while the "."
			// binding passes the item itself as the parameter, so the shared command learns which
			// row was tapped.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripSummaryDetailViewModel))));
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var selectionView = new StackLayout
			{
				Padding = new Thickness(16, 0),
				Orientation = StackOrientation.Vertical,
				Spacing = 8,
				BackgroundColor = Color.White,
				GestureRecognizers =
				{
					tapGestureRecognizer,
				},
			};

			// Only the three columns are declared; the grid adds rows as children are placed in
			// rows 0 to 2.
			var mainview = new Grid
			{
				RowSpacing = 0,
				ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } },
				Padding = new Thickness(0, 4),
			};

			var createdAtSpan = new Span();
			// The "dd MMMM yyyy" format gives a two-digit day, the full month name from the
			// current culture and a four-digit year.
			createdAtSpan.SetBinding(Span.TextProperty, new Binding("CreatedAt", stringFormat: "{0:dd MMMM yyyy}"));

			var idSpan = new Span();
			idSpan.SetBinding(Span.TextProperty, new Binding("Id"));

			// Added without a position, this label lands in column 0 of row 0, reading as the
			// date, a space, "#" and the Id.
			mainview.Children.Add(new Label
			{
				Style = (Style)GetStaticResource("LabelMain"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FormattedText = new FormattedString
				{
					Spans =
					{
						createdAtSpan,
						new Span { Text = " " },
						new Span { Text = "#" },
						idSpan,
					},
				},
			});

			var layoutStackStatus = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
			};

			// A 6 by 6 frame with corner radius 3, half its size, draws as a round dot beside the
			// status text.
			layoutStackStatus.Children.Add(new Frame
			{
				Padding = new Thickness(0),
				BackgroundColor = (Color)GetStaticResource("CallaLorBlue"),
				CornerRadius = 3,
				HasShadow = false,
				HeightRequest = 6,
				WidthRequest = 6,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			});

			var statusLabel = new Label
			{
				FontSize = 10,
				HorizontalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				Style = (Style)GetStaticResource("LabelSecondary"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.End,
			};
			statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));

			layoutStackStatus.Children.Add(statusLabel);
			// Status sits in column 1 of row 0, right of the date label.
			mainview.Children.Add(layoutStackStatus, 1, 0);

			var companyLabel = new Label
			{
				Style = (Style)GetStaticResource("LabelSecondary"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
			};
			companyLabel.SetBinding(Label.TextProperty, new Binding("User.CompanyName"));

			mainview.Children.Add(companyLabel, 0, 1);

			var layoutStackAmount = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Spacing = 8,
			};

			var currencySpan = new Span();
			// The currency symbol is taken from the page view model, so every row shows the same
			// symbol, while the amount comes from each item.
			currencySpan.SetBinding(Span.TextProperty, new Binding("CurrencySymbol", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripSummaryDetailViewModel))));

			var amountSpan = new Span();
			// The "0.00" format always shows two decimals, so 12.5 shows as "12.50" and 3 as
			// "3.00".
			amountSpan.SetBinding(Span.TextProperty, new Binding("PaymentAmount", stringFormat: "{0:0.00}"));

			layoutStackAmount.Children.Add(new Label
			{
				Style = (Style)GetStaticResource("LabelMain"),
				VerticalOptions = LayoutOptions.Center,
				FormattedText = new FormattedString
				{
					Spans =
					{
						currencySpan,
						new Span { Text = " " },
						amountSpan,
					},
				},
			});

			layoutStackAmount.Children.Add(new Label
			{
				FontSize = 18,
				Style = (Style)GetStaticResource("IconFontArclight"),
				Text = "\ue85c",
			});

			mainview.Children.Add(layoutStackAmount, 1, 1);

			var layoutStackPayments = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Spacing = 4,
			};

			var depositLabel = new Label
			{
				FontSize = 10,
				Margin = new Thickness(3, 0),
				Style = (Style)GetStaticResource("LabelMain"),
				Text = "Payment Deposit",
			};
			// Unlike values from GetStaticResource, which are read once, a dynamic resource keeps
			// this color in step if the dictionary entry is later replaced.
			depositLabel.SetDynamicResource(Label.TextColorProperty, "DarkSuccessColor");

			var paymentHolder = new SfBorder
			{
				BorderWidth = 1,
				Padding = new Thickness(2, 0),
				Style = (Style)GetStaticResource("SFBorderBadge"),
				Content = depositLabel,
			};
			paymentHolder.SetDynamicResource(SfBorder.BackgroundColorProperty, "BackgroundSuccessColor");
			paymentHolder.SetDynamicResource(SfBorder.BorderColorProperty, "DarkSuccessColor");

			layoutStackPayments.Children.Add(paymentHolder);

			var cashLabel = new Label
			{
				FontSize = 10,
				Margin = new Thickness(3, 0),
				Style = (Style)GetStaticResource("LabelMain"),
				Text = "Cash",
			};
			cashLabel.SetDynamicResource(Label.TextColorProperty, "Gray-600");

			// This badge sets no dynamic background or border color, so those come only from the
			// SFBorderBadge style.
			var cashHolder = new SfBorder
			{
				BorderWidth = 1,
				Padding = new Thickness(0),
				Style = (Style)GetStaticResource("SFBorderBadge"),
				Content = cashLabel,
			};

			layoutStackPayments.Children.Add(cashHolder);
			// Both badges share column 1 of row 2, leaving column 0 of that row empty.
			mainview.Children.Add(layoutStackPayments, 1, 2);

			selectionView.Children.Add(mainview);

			selectionView.Children.Add(new BoxView
			{
				Margin = new Thickness(0),
				Style = (Style)GetStaticResource("Separator"),
			});

			return selectionView;
		}

		/// <summary>
		/// A key found in the page's own Resources wins over the same key in the application's.
		/// Otherwise the value is read from Application.Current, which must be set by then.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;

			return Application.Current.Resources[key];
		}
	}
}
