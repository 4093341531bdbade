/*
 * Builds, in code, the visual for one product license row: a SwipeView whose right side reveals a
 * delete button, laid over a five-row grid. The rows hold a header (status badge, name, edit
 * link), the validity date, the products, the attachments and a separator. Most bindings resolve
 * against the row's own binding context, such as IsExpired, ExpiryDateString and MediaAttachments.
 * The delete and edit commands are instead taken from an ancestor CartViewModel and from the
 * element named "This". Styles and colors come from GetResource, texts go through Translate, and
 * CreateCaption builds the small caption chip at the left of each detail row.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CustomerOverviewDetailsView : ContentView
	{
		public CustomerOverviewDetailsView ()
		{
			// Loads the XAML part of the view; it must run first, because GetResource reads the
			// Resources it fills and FindByName searches the name scope it creates.
			InitializeComponent ();
		}

		/// <summary>
		/// Each call builds a new element tree, so no control is shared between rows.
		/// </summary>
		private object LoadProductLicenseTemplate ()
		{
			var deleteIcon = new Label
			{
				Style = (Style)GetResource ("IconFontArclight"),
				Text = "\uE863",
				TextColor = Color.White
			};

			var deleteButton = new Grid
			{
				Padding = new Thickness (40, 32)
			};
			// The delete command is looked up on the nearest ancestor whose BindingContext is a
			// CartViewModel, because the row's own context is the license item.
			deleteButton.SetBinding (TouchEffect.CommandProperty, new Binding ("DeleteItemCommand",
				source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (CartViewModel))));
			// The binding path "." passes the row's own binding context as the parameter, which
			// tells the shared command which item to delete.
			deleteButton.SetBinding (TouchEffect.CommandParameterProperty, new Binding ("."));
			deleteButton.SetValue (TouchEffect.NativeAnimationProperty, true);
			deleteButton.SetValue (TouchEffect.NativeAnimationColorProperty, (Color)GetResource ("RippleColor"));
			deleteButton.AutomationId = "btnDeleteProduct";
			deleteButton.BackgroundColor = (Color)GetResource ("DangerColor");
			deleteButton.Children.Add (deleteIcon);

			// SwipeItemView lets any view act as a swipe item, here the padded red grid with its
			// icon.
			var deleteItem = new SwipeItemView
			{
				Content = deleteButton
			};

			// Reveal slides the content aside to expose the button, and RemainOpen keeps it
			// exposed after a tap instead of closing the swipe.
			var rightItems = new SwipeItems
			{
				Mode = SwipeMode.Reveal,
				SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.RemainOpen
			};
			rightItems.Add (deleteItem);

			// License status and name
			var statusLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				FontSize = 10,
				Margin = new Thickness (4, 1),
				Style = (Style)GetResource ("LabelMain"),
				Text = Translate ("Active")
			};
			// The text color is set as a dynamic resource, so it follows later changes to
			// DarkSuccessColor; the expired trigger below overrides it.
			statusLabel.SetDynamicResource (Label.TextColorProperty, "DarkSuccessColor");

			// While IsExpired matches "True", the label shows the translated "Expired" in
			// DangerColor; otherwise it keeps "Active" in the success color.
			var expiredLabelTrigger = new DataTrigger (typeof (Label))
			{
				Binding = new Binding ("IsExpired"),
				Value = "True"
			};
			expiredLabelTrigger.Setters.Add (new Setter { Property = Label.TextProperty, Value = Translate ("Expired") });
			// If a key exists in neither resource dictionary, GetResource returns null and the
			// setter value is null.
			expiredLabelTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = GetResource ("DangerColor") });
			statusLabel.Triggers.Add (expiredLabelTrigger);

			var statusBadge = new SfBorder
			{
				VerticalOptions = LayoutOptions.Center
			};
			// Column 0 of the header grid is Auto, as is column 2 for the edit link, while the
			// name label in column 1 takes the remaining Star width.
			Grid.SetColumn (statusBadge, 0);
			statusBadge.SetDynamicResource (SfBorder.BackgroundColorProperty, "BackgroundSuccessColor");
			statusBadge.SetDynamicResource (SfBorder.BorderColorProperty, "DarkSuccessColor");
			statusBadge.SetValue (SfBorder.BorderWidthProperty, 1d);
			statusBadge.Margin = new Thickness (0);
			statusBadge.Padding = new Thickness (4, 0);
			statusBadge.Style = (Style)GetResource ("SFBorderBadge");

			var expiredBadgeTrigger = new DataTrigger (typeof (SfBorder))
			{
				Binding = new Binding ("IsExpired"),
				Value = "True"
			};
			expiredBadgeTrigger.Setters.Add (new Setter { Property = SfBorder.BackgroundColorProperty, Value = GetResource ("DangerBackgroundColor") });
			expiredBadgeTrigger.Setters.Add (new Setter { Property = SfBorder.BorderColorProperty, Value = GetResource ("DangerColor") });
			statusBadge.Triggers.Add (expiredBadgeTrigger);
			statusBadge.Content = statusLabel;

			var licenseNameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)GetResource ("LabelMain"),
				Text = "License Name"
			};
			Grid.SetColumn (licenseNameLabel, 1);

			var editLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn (editLabel, 2);
			editLabel.SetDynamicResource (Label.FontSizeProperty, "FontSizeMicro");
			editLabel.Style = (Style)GetResource ("LabelMain");
			editLabel.SetDynamicResource (Label.TextColorProperty, "PrimaryColor");
			editLabel.Text = Translate ("Edit");

			var editTap = new TapGestureRecognizer ();
			// The source is the element named "This" in this view's name scope, so the command
			// comes from its SelectedUserItemViewModel and not from the row item.
			editTap.SetBinding (TapGestureRecognizer.CommandProperty,
				new Binding ("SelectedUserItemViewModel.EditProductLicenseCommand", source: FindByName ("This")));
			editTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
			editLabel.GestureRecognizers.Add (editTap);

			var headerGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Auto }
				}
			};
			// Rows 0 to 4 match the five Auto rows of contentGrid; adding a section needs a new
			// RowDefinition and renumbered rows.
			Grid.SetRow (headerGrid, 0);
			headerGrid.Children.Add (statusBadge);
			headerGrid.Children.Add (licenseNameLabel);
			headerGrid.Children.Add (editLabel);

			// Validity
			var validDateGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			Grid.SetRow (validDateGrid, 1);
			// The caption is centred beside the one-line date, while the attachments caption below
			// uses Start so it stays at the top beside taller thumbnails.
			validDateGrid.Children.Add (CreateCaption ("ValidDate", LayoutOptions.Center));

			var expiryDateLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)GetResource ("LabelSecondary")
			};
			Grid.SetColumn (expiryDateLabel, 1);
			expiryDateLabel.SetBinding (Label.TextProperty, new Binding ("ExpiryDateString"));
			validDateGrid.Children.Add (expiryDateLabel);

			// Products
			var productGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			Grid.SetRow (productGrid, 2);
			productGrid.Children.Add (CreateCaption ("Product", LayoutOptions.Center));

			var productsLabel = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Style = (Style)GetResource ("LabelSecondary"),
				Text = "Wheat flour, Sugar, Cooking oil"
			};
			Grid.SetColumn (productsLabel, 1);
			productGrid.Children.Add (productsLabel);

			// Attachments
			var attachmentGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			Grid.SetRow (attachmentGrid, 3);
			attachmentGrid.Children.Add (CreateCaption ("Attachment", LayoutOptions.Start));

			var attachmentsLayout = new StackLayout
			{
				Spacing = 10,
				AutomationId = "btnAttachedImageOrderPage"
			};
			Grid.SetColumn (attachmentsLayout, 1);
			// BindableLayout creates one child per entry in MediaAttachments and picks each
			// child's template with the selector resource.
			attachmentsLayout.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("MediaAttachments"));
			attachmentsLayout.SetValue (BindableLayout.ItemTemplateSelectorProperty, GetResource ("MediaAttachmentTemplateSelector"));
			attachmentsLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
			attachmentsLayout.Orientation = StackOrientation.Horizontal;
			attachmentGrid.Children.Add (attachmentsLayout);

			var separator = new BoxView
			{
				Style = (Style)GetResource ("Separator"),
				Margin = new Thickness (0)
			};
			Grid.SetRow (separator, 4);

			var contentGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			contentGrid.Children.Add (headerGrid);
			contentGrid.Children.Add (validDateGrid);
			contentGrid.Children.Add (productGrid);
			contentGrid.Children.Add (attachmentGrid);
			contentGrid.Children.Add (separator);

			// The 12-unit top margin spaces rows apart, and the white background covers the delete
			// button until the row is swiped.
			var swipeView = new SwipeView
			{
				BackgroundColor = Color.White,
				Margin = new Thickness (0, 12, 0, 0),
				RightItems = rightItems,
				Content = contentGrid
			};
			return swipeView;
		}

		/// <summary>
		/// Places the chip in column 0 and leaves the row to the parent grid; textKey is a
		/// translation key, not display text.
		/// </summary>
		private SfBorder CreateCaption (string textKey, LayoutOptions verticalOptions)
		{
			var caption = new SfBorder
			{
				VerticalOptions = verticalOptions,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn (caption, 0);
			// The corner radius is given as a Thickness, so all four corners get a radius of 2.
			caption.SetValue (SfBorder.CornerRadiusProperty, new Thickness (2));
			caption.Padding = new Thickness (4, 0);
			caption.Style = (Style)GetResource ("SFBorderImage");
			caption.Content = new Label
			{
				Style = (Style)GetResource ("LabelSKU"),
				Text = Translate (textKey)
			};
			return caption;
		}

		/// <summary>
		/// Looks in this view's resources first, then in the application's, so a local key with the
		/// same name wins. It returns null when neither has the key, and the (Color) casts in
		/// callers then throw on unboxing.
		/// </summary>
		private object GetResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			return null;
		}

		private static string Translate (string text)
		{
			// Reuses the XAML translate markup extension outside XAML by calling ProvideValue with
			// a null service provider and casting the result to string.
			return (string)((IMarkupExtension)new TranslateExtension { Text = text }).ProvideValue (null);
		}
	}
}
