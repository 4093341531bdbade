/*
 * Holds one wholesale stock-count line: the counted quantity, the damaged quantity and a list of
 * photos of damaged items, with change notifications for bound views. Adding a photo replaces the
 * whole photo collection, while deleting one from the image viewer removes it from the current
 * collection. Whenever the damaged quantity or the photos change, CanAddDamageItemPhotos and
 * IsValidStockCountDamage are re-announced, so the view can re-check whether the line is
 * consistent.
 */
namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
	using Alvevo.Arclight.Base.Core.Resources;
	using Alvevo.Arclight.Base.Core.Services;
	using Alvevo.Arclight.Base.Core.ViewModels;
	using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
	using MvvmCross.Navigation;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using Xamarin.Forms;

	public class WholesaleStockCountLineItemViewModel : WholesaleLineItemViewModel
	{
		#region Fields

		private readonly IProductIntegrityService _productIntegrity;

		private readonly IMvxNavigationService _navigation;
		
		private decimal stockCountQuantity;
		
		private decimal stockCountDamagedQuantity;

		private ObservableCollection<MediaAttachmentItemViewModel> damagedItemPhotos = new ObservableCollection<MediaAttachmentItemViewModel>();

		#endregion

		#region Lifecyle

		public WholesaleStockCountLineItemViewModel(IProductIntegrityService productIntegrity, IMvxNavigationService navigation, ISettingsService settingsService): base(productIntegrity, settingsService)
		{
			_productIntegrity = productIntegrity;
			_navigation = navigation;

			// This subscription raises the same two notifications as the StockCountDamagedQuantity
			// setter, so a change to the damaged quantity can announce them twice.
			this.OnChanged(this, () => StockCountDamagedQuantity, () =>
			{
				RaisePropertyChanged(() => CanAddDamageItemPhotos);
				RaisePropertyChanged(() => IsValidStockCountDamage);
			});
		}

		#endregion

		#region Properties

		public ObservableCollection<MediaAttachmentItemViewModel> DamagedItemPhotos
		{
			get { return this.damagedItemPhotos; }
			set
			{
				// ObservableCollection does not override Equals, so this compares references.
				// Assigning a new collection passes the check; assigning the same instance returns
				// early.
				if (Equals(DamagedItemPhotos, value))
				{
					return;
				}

				this.damagedItemPhotos = value;

				RaisePropertyChanged(nameof(HasDamagedItemPhotos));
				RaisePropertyChanged(nameof(AddNewImageFileCommand));
				RaisePropertyChanged(nameof(DamagedItemPhotosCount));
				RaisePropertyChanged(nameof(IsValidStockCountDamage));
				RaisePropertyChanged(nameof(DamagedItemPhotos));
			}
		}

		/// <summary>
		/// Photos can be attached only once some damaged quantity has been entered, for example 1,
		/// not 0.
		/// </summary>
		public bool CanAddDamageItemPhotos => StockCountDamagedQuantity > 0;

		public bool HasDamagedItemPhotos => !DamagedItemPhotos.IsNullOrEmpty();

		public int DamagedItemPhotosCount => DamagedItemPhotos.Count;

		public decimal StockCountQuantity
		{
			get { return this.stockCountQuantity; }
			set
			{
				if (decimal.Equals(this.stockCountQuantity, value))
				{
					return;
				}

				this.stockCountQuantity = value;

				RaisePropertyChanged(nameof(this.StockCountQuantity));
			}
		}

		public decimal StockCountDamagedQuantity
		{
			get { return this.stockCountDamagedQuantity; }
			set
			{
				if (decimal.Equals(this.stockCountDamagedQuantity, value))
				{
					return;
				}

				this.stockCountDamagedQuantity = value;

				RaisePropertyChanged(nameof(CanAddDamageItemPhotos));
				RaisePropertyChanged(nameof(IsValidStockCountDamage));
				RaisePropertyChanged(nameof(this.StockCountDamagedQuantity));
			}
		}

		/// <summary>
		/// The line is invalid only when photos exist but no damage is counted. For example, 2
		/// photos with a damaged quantity of 0 gives false, and 0 photos with 0 gives true.
		/// </summary>
		public bool IsValidStockCountDamage => DamagedItemPhotosCount <= 0 || StockCountDamagedQuantity > 0;

		#endregion

		#region Commands

		/// <summary>
		/// Each read of this property builds a new Command instance.
		/// </summary>
		public ICommand AddNewImageFileCommand => new Command<string>((item) =>
		{
			AddNewImageFile(item);
		});

		public ICommand NavigateToImageViewAsyncCommand => new Command<MediaAttachmentItemViewModel>(async (item) =>
		{
			await NavigateToImageViewAsync(item);
		});

		#endregion

		#region Methods

		private void AddNewImageFile(string filePath)
		{
			// The new attachment has only a local file path; the image argument and the third
			// argument are null.
			var attachment = new MediaAttachmentItemViewModel((WpTaskDataImage)null, filePath, null);

			// Copying into a new list makes the later assignment a different instance, so the
			// setter raises its notifications. For example, 1 photo becomes a new collection of 2,
			// and DamagedItemPhotosCount becomes 2.
			var items = HasDamagedItemPhotos ? DamagedItemPhotos.ToList() : new List<MediaAttachmentItemViewModel>();

			items.Add(attachment);

			DamagedItemPhotos = items.ToObservableCollection();

			RaisePropertyChanged(() => DamagedItemPhotos);
			RaisePropertyChanged(() => HasDamagedItemPhotos);
		}

		private async Task NavigateToImageViewAsync(MediaAttachmentItemViewModel attachment)
		{
			await EnsureSingleNavigationAsync(async () =>
			{
				var attachmentSource = attachment.ImageToUploadPath;

				// Opens the viewer on the local file with sharing off and deletion on. The code
				// treats a true result as the image having been deleted.
				var isImageDeleted = await _navigation.Navigate<ViewImageAttachmentViewModel, ViewImageAttachmentParameter, bool>(new ViewImageAttachmentParameter()
				{
					ImageUrlAttachment = attachmentSource,
					ImageTitle = AppResource.Attachment,
					EnableImageSharing = false,
					EnableDeletion = true
				});

				if (isImageDeleted)
				{
					// DamagedItemPhotos is the same instance here, so the setter below sees an
					// equal value and returns early. The DamagedItemPhotos, count,
					// HasDamagedItemPhotos and validity notifications are therefore raised
					// explicitly after it.
					var items = DamagedItemPhotos;
					// Removing from the bound collection raises CollectionChanged for the views.
					// If the attachment is not in the list, nothing changes.
					items.Remove(attachment);

					DamagedItemPhotos = items;
					RaisePropertyChanged(() => DamagedItemPhotos);
					RaisePropertyChanged(() => DamagedItemPhotosCount);
					RaisePropertyChanged(() => HasDamagedItemPhotos);
					RaisePropertyChanged(() => IsValidStockCountDamage);
				}
			});
		}

		#endregion
	}
}
