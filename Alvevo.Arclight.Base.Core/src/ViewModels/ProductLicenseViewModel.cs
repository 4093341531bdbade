/*
 * Drives the page for creating or editing a product license for a chosen customer. It loads the
 * supplier's license types and, in edit mode, pre-fills the form from the passed-in license. The
 * user picks a type, its product groups, a valid date and attachments; the code then validates,
 * uploads new files and posts a create or update. Initialize and ReloadAsync both run
 * ProductLicenseInitialInitializeAsync, which must fill ProductLicenseType before edit-mode setup
 * because that setup looks the stored type up in it. IsSavedButtonEnable records whether any
 * license type loaded and gates date picking, adding attachments and saving.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	/// <summary>
	/// The parameter carries IsEditMode, the license to edit and the selected user; all are read
	/// through InitialParameter.
	/// </summary>
	public class ProductLicenseViewModel : BaseViewModel<ProductLicenseParameter, ProductLicenseModel>
	{
		private readonly IAttachmentService _attachment;
		private readonly IFetchService _fetch;
		private readonly IProductRepository _productRepository;
		/// <summary>
		/// Set true once edit-mode setup has restored the saved groups; any change of license type
		/// resets it to false.
		/// </summary>
		private bool _isProductGroupSelectedInEditMode;
		private bool _isLicenseTypeRequiredVisible;
		private bool _isProductGroupRequiredVisible;
		private bool _isValidDateRequiredVisible;
		private bool _isAttachmentRequiredVisible;
		private bool _isSavedButtonEnable;
		/// <summary>
		/// Starts as a new model, so in create mode the Id sent on save is whatever a new model
		/// holds; edit mode replaces it with the parameter's license.
		/// </summary>
		private Models.Alvevo.ProductLicenseModel _productLicense = new Models.Alvevo.ProductLicenseModel();
		private ProductLicenseTypeModel _selectedProductLicenseType;
		/// <summary>
		/// Text summary of the chosen groups; empty means none chosen, which fails validation.
		/// </summary>
		private string _selectedProductGroupItem;
		private string _productLicenseName;
		private ObservableCollection<MediaAttachmentItemViewModel> _productLicenseAttachment = new ObservableCollection<MediaAttachmentItemViewModel>();
		private ObservableCollection<ProductLicenseTypeModel> _productLicenseType = new ObservableCollection<ProductLicenseTypeModel>();
		private ObservableCollection<ProductGroupItemViewModel> _productGroupItems = new ObservableCollection<ProductGroupItemViewModel>();
		private ObservableCollection<string> _productGroups = new ObservableCollection<string>();
		private IList<string> _selectedProductGroups = new List<string>();
		private DateTime? _validDate;

		public ProductLicenseViewModel(IAttachmentService attachment, IFetchService fetch, IProductRepository productRepository
										)
		{
			_attachment = attachment;
			_fetch = fetch;
			_productRepository = productRepository;            
		}

		public override string Title => IsEditMode ? AppResource.EditProductLicense : AppResource.CreateNewProductLicense;

		public bool IsEditMode => InitialParameter.IsEditMode;

		public bool IsProductGroupSelectedInEditMode
		{
			get => _isProductGroupSelectedInEditMode;
			set
			{
				if (_isProductGroupSelectedInEditMode == value)
					return;

				_isProductGroupSelectedInEditMode = value;
				RaisePropertyChanged(() => IsProductGroupSelectedInEditMode);
			}
		}

		public bool IsLicenseTypeRequiredVisible
		{
			get => _isLicenseTypeRequiredVisible;
			set
			{
				if (_isLicenseTypeRequiredVisible == value)
					return;

				_isLicenseTypeRequiredVisible = value;
				RaisePropertyChanged(() => IsLicenseTypeRequiredVisible);
			}
		}

		public bool IsProductGroupRequiredVisible
		{
			get => _isProductGroupRequiredVisible;
			set
			{
				if (_isProductGroupRequiredVisible == value)
					return;

				_isProductGroupRequiredVisible = value;
				RaisePropertyChanged(() => IsProductGroupRequiredVisible);
			}
		}

		public bool IsValidDateRequiredVisible
		{
			get => _isValidDateRequiredVisible;
			set
			{
				if (_isValidDateRequiredVisible == value)
					return;

				_isValidDateRequiredVisible = value;
				RaisePropertyChanged(() => IsValidDateRequiredVisible);
			}
		}

		public bool IsAttachmentRequiredVisible
		{
			get => _isAttachmentRequiredVisible;
			set
			{
				if (_isAttachmentRequiredVisible == value)
					return;

				_isAttachmentRequiredVisible = value;
				RaisePropertyChanged(() => IsAttachmentRequiredVisible);
			}
		}

		public bool IsSavedButtonEnable
		{
			get => _isSavedButtonEnable;
			set
			{
				if (_isSavedButtonEnable == value)
					return;

				_isSavedButtonEnable = value;
				// Commands are built anew on every get, so raising change for AddAttachmentCommand
				// and SaveFileCommand makes bindings fetch fresh instances whose can-execute state
				// reflects the new value; the license type watermark also depends on this flag.
				RaisePropertyChanged(() => LicenseTypeComboBoxWatermark);
				RaisePropertyChanged(() => AddAttachmentCommand);
				RaisePropertyChanged(() => SaveFileCommand);
				RaisePropertyChanged(() => IsSavedButtonEnable);
			}
		}

		/// <summary>
		/// True only when a type is chosen and it offers at least one product group; a type with
		/// none leaves the group box disabled with the None watermark.
		/// </summary>
		public bool IsProductComboBoxEnable => SelectedProductLicenseType != null && SelectedProductLicenseType.PossibleProductGroups.IsNullOrEmpty() == false;

		public string LicenseTypeComboBoxWatermark => IsSavedButtonEnable ? AppResource.Select : AppResource.None;

		public string ProductGroupComboBoxWatermark => IsProductComboBoxEnable ? AppResource.Select : AppResource.None;

		public Models.Alvevo.ProductLicenseModel ProductLicense
		{
			get => _productLicense;
			set
			{
				if (Equals(_productLicense, value))
					return;

				_productLicense = value;
				RaisePropertyChanged(() => ProductLicense);
			}
		}

		public ProductLicenseTypeModel SelectedProductLicenseType
		{
			get => _selectedProductLicenseType;
			set
			{
				if (Equals(_selectedProductLicenseType, value))
					return;

				_selectedProductLicenseType = value;
				RaisePropertyChanged(() => IsProductComboBoxEnable);
                RaisePropertyChanged(() => ProductGroupComboBoxWatermark);
				RaisePropertyChanged(() => SelectedProductLicenseType);				
				// The rebuild clears the group selection and license name, so any group state set
				// before choosing a type is lost.
				InitializeProductGroupItems(_selectedProductLicenseType);
			}
		}
		
		public string SelectedProductGroupItem
		{
			get => _selectedProductGroupItem;
			set
			{
				if (string.Equals(_selectedProductGroupItem, value, StringComparison.Ordinal))
					return;

				_selectedProductGroupItem = value;
				RaisePropertyChanged(() => SelectedProductGroupItem);

                // Reset back to uncheck state
                if (string.IsNullOrEmpty(value))
                {
                    // Clearing the summary text unchecks every item, keeping the checklist in step
                    // with an empty selection; a non-empty value leaves the checks as they are.
                    foreach (var item in ProductGroupItems)
                    {
                        item.IsChecked = false;
                    }
                }
			}
		}

        public string SelectedProductLicenseName
		{
			get => _productLicenseName;
			set
			{
				if (string.Equals(_productLicenseName, value, StringComparison.Ordinal))
					return;

                _productLicenseName = value;
				RaisePropertyChanged(() => SelectedProductLicenseName);
			}
		}

		public string SaveButtonText => IsEditMode ? AppResource.Save : AppResource.Submit;

		public ObservableCollection<MediaAttachmentItemViewModel> ProductLicenseAttachment
		{
			get => _productLicenseAttachment;
			set
			{
				if (Equals(ProductLicenseAttachment, value))
					return;

				_productLicenseAttachment = value;
				RaisePropertyChanged(() => ProductLicenseAttachment);
			}
		}

		public ObservableCollection<ProductLicenseTypeModel> ProductLicenseType
        {
			get => _productLicenseType;
			set
			{
				if (Equals(ProductLicenseType, value))
					return;

				_productLicenseType = value;
				RaisePropertyChanged(() => ProductLicenseType);
			}
		}

		public ObservableCollection<ProductGroupItemViewModel> ProductGroupItems
        {
			get => _productGroupItems;
			set
			{
				if (Equals(ProductGroupItems, value))
					return;

				_productGroupItems = value;
				RaisePropertyChanged(() => ProductGroupItems);
			}
		}

		public ObservableCollection<string> ProductGroups
		{
			get => _productGroups;
			set
			{
				if (Equals(ProductGroups, value))
					return;

				_productGroups = value;
				RaisePropertyChanged(() => ProductGroups);
			}
		}

		public IList<string> SelectedProductGroups
		{
			get => _selectedProductGroups;
			set
			{
				if (Equals(SelectedProductGroups, value))
					return;

				_selectedProductGroups = value;
				RaisePropertyChanged(() => SelectedProductGroups);
			}
		}

		public DateTime? ValidDate
		{
			get => _validDate;
			set
			{
				if (Nullable.Equals(ValidDate, value))
					return;

				_validDate = value;
				// ValidDateString is derived from this value, so its change is raised too.
				RaisePropertyChanged(() => ValidDateString);
				RaisePropertyChanged(() => ValidDate);
			}
		}

		/// <summary>
		/// Shows a two-digit day, abbreviated month name and four-digit year in the current
		/// culture; with no date it shows the Select prompt.
		/// </summary>
		public string ValidDateString => ValidDate.HasValue ? ValidDate.Value.ToString("dd MMM yyyy") : AppResource.Select;

		public ICommand SelectValidDateCommand => new Command(async () => await SelectValidDateAsync());

		public ICommand ViewAttachmentCommand => new Command<MediaAttachmentItemViewModel>(async mediaAttachment => await ViewSelectedAttachmentAsync(mediaAttachment));

		public ICommand AddAttachmentCommand => new Command(() => AddAttachment());

		public ICommand TakePhotoCommand => new Command(async () => await TakeMediaAsync());

		public ICommand PickPhotoCommand => new Command(async () => await PickMediaAsync());

		public ICommand PickFileCommand => new Command(async () => await PickFilesAsync());

		/// <summary>
		/// Can-execute reads IsSavedButtonEnable; see that setter for how the binding is refreshed.
		/// </summary>
		public ICommand SaveFileCommand => new Command(async () => await SaveFilesCommandFunctionAsync(), () => IsSavedButtonEnable);      

        public ICommand ReloadProductLicenseCommand => new Command(async () => await ReloadAsync());        

        public override async Task Initialize() => await ProductLicenseInitialInitializeAsync();

        /// <summary>
        /// Returning true takes over back handling: the page stays open unless the user confirms
        /// leaving with unsaved changes, and that confirmation runs asynchronously after this
        /// returns.
        /// </summary>
        public override bool OnBack()
        {
            RunInForeground(async () =>
            {
                if (await Dialog.ConfirmAsync(AppResource.ChangesNotSavedWarningMessage, AppResource.LeavePageWarningMessage))
                    await Navigation.Close(this);
            }, false);

            return true;
        }

		public override async Task ReloadAsync() => await ProductLicenseInitialInitializeAsync(isForced: true);

        /// <summary>
        /// IsLoading brackets both steps. The order matters because InitializeEditMode resolves the
        /// stored license type from ProductLicenseType, which is filled first; a forced reload
        /// refetches the types and, in edit mode, reapplies the parameter's license.
        /// </summary>
        private async Task ProductLicenseInitialInitializeAsync(bool isForced = false)
        {
            IsLoading = true;

            // Initialize Product license type
            await InitializeProductLicenseTypeAsync(isForced: isForced);

            // Edit Mode
            if (IsEditMode)
                InitializeEditMode();

            IsLoading = false;
        }

        /// <summary>
        /// Resets all group state before repopulating: the in-edit-mode flag, the checklist, the
        /// selection summary and the license name. With a null type everything stays empty, so name
        /// validation fails; otherwise one unchecked item is added per possible group in the type's
        /// order, e.g. groups A and B give two unchecked rows named A and B.
        /// </summary>
        private void InitializeProductGroupItems(ProductLicenseTypeModel selectedPrductLicenseType)
        {
            IsProductGroupSelectedInEditMode = false;
            ProductGroupItems.Clear();
            SelectedProductGroupItem = string.Empty;
            SelectedProductLicenseName = string.Empty;

            if (selectedPrductLicenseType == null)
                return;

            // Set the name
            SelectedProductLicenseName = selectedPrductLicenseType.Name;

            // Populate ProductGroupItems using the "PossibleProductGroups"
            if (selectedPrductLicenseType != null)
            {
                foreach (var productGroup in selectedPrductLicenseType.PossibleProductGroups)
                {
                    ProductGroupItems.Add(new ProductGroupItemViewModel
                    {
                        IsChecked = false,
                        ProductGroupName = productGroup
                    });
                }
            }            
        }

		private async Task InitializeProductLicenseTypeAsync(bool isForced = false)
		{
            // A forced reload clears existing types so the refetched list replaces the old one
            // instead of being appended to it.
            if (isForced)
                ProductLicenseType.Clear();

			try
            {
                // Fetch and cache product license type
                var productLicenseTypeList = await _productRepository.FetchAndCacheProductLicenseTypeAsync(Session.Supplier, isForced: isForced);

                // Display error message if product license type not found
                if (productLicenseTypeList.IsNullOrEmpty())
                {
                    // An empty result and any exception both end in the same toast with
                    // IsSavedButtonEnable false, which blocks date, attachment and save actions.
                    Dialog.ShowToast(AppResource.UnableToCreateProductLicenseWithoutAnyLicenseType);
                    IsSavedButtonEnable = false;
                    return;
				}

                // Add to the product license type collection
				ProductLicenseType.AddRange(productLicenseTypeList);
                IsSavedButtonEnable = true;
			}
            catch
            {
                Dialog.ShowToast(AppResource.UnableToCreateProductLicenseWithoutAnyLicenseType);
                IsSavedButtonEnable = false;
            }
        }

        /// <summary>
        /// Order matters. The parameter's license is annotated first so its
        /// SelectedProductLicenseType is resolved. Assigning that type then rebuilds the checklist
        /// through the setter, which wipes the selection and clears the in-edit flag. The checks,
        /// the selection summary and the flag are therefore restored only afterwards.
        /// </summary>
        private void InitializeEditMode()
        {
            ProductLicense = InitialParameter.ProductLicense;
            AnnotateProductLicenseInEditMode(ProductLicense);
            SelectedProductLicenseType = ProductLicense.SelectedProductLicenseType;

            foreach (var productGroup in ProductGroupItems)
            {
                // An item takes the saved checked state of the first saved item whose name
                // contains its name as a substring, e.g. item Tools matches a saved Power Tools
                // entry.
                var selected = ProductLicense.ProductGroupItems.FirstOrDefault(i => i.ProductGroupName.Contains(productGroup.ProductGroupName));

                if (selected != null)
                    productGroup.IsChecked = selected.IsChecked;
            }

            // Selected Product Groups
            var productGroups = ProductLicense.ProductGroupString;
            // A summary containing the dash resource counts as no selection, leaving the field
            // empty for validation.
            SelectedProductGroupItem = productGroups.Contains(AppResource.Dash) ? string.Empty : ProductLicense.ProductGroupString;
            IsProductGroupSelectedInEditMode = true;

            // Valid Date
            ValidDate = ProductLicense.ExpiryDate ?? null;

            // An empty collection is used when the license has no media items, so later Add calls
            // have a list to work on.
            ProductLicenseAttachment = ProductLicense.MediaAttachments.IsNullOrEmpty()
                ? new ObservableCollection<MediaAttachmentItemViewModel>()
                : ProductLicense.MediaAttachments.ToObservableCollection();
        }

        /// <summary>
        /// Looks the type up by LicenseTypeId in the loaded types; if none matches, nothing on the
        /// model changes. Otherwise it builds one checklist item per possible group, checked when
        /// any stored ProductGroups entry contains that group name.
        /// </summary>
        private void AnnotateProductLicenseInEditMode(Models.Alvevo.ProductLicenseModel productLicense)
        {
            // Product License Data
            var productLicenseType = ProductLicenseType?.FirstOrDefault(i => i.Id == productLicense.LicenseTypeId);
            if (productLicenseType != null)
            {
                productLicense.SelectedProductLicenseType = productLicenseType;

                // Product Group
                var possibleProductGroups = productLicenseType.PossibleProductGroups;
                productLicense.ProductGroupItems = new List<ProductGroupItemViewModel>();

                foreach (var productGroupName in possibleProductGroups)
                {
                    productLicense.ProductGroupItems.Add(new ProductGroupItemViewModel
                    {
                        IsChecked = productLicense.ProductGroups.Any(i => i.Contains(productGroupName)),
                        ProductGroupName = productGroupName
                    });
                }

                // Media Attachments
                if (productLicense.Attachments.IsNullOrEmpty() == false && productLicense.MediaAttachments.IsNullOrEmpty())
                {
                    // Server attachments become media items with no local path and the server
                    // image URL, keeping their Id as ExistingMediaId so the upload step references
                    // them instead of uploading again. This runs only while MediaAttachments is
                    // empty, so annotating again on reload does not duplicate them.
                    productLicense.MediaAttachments = new List<MediaAttachmentItemViewModel>();

                    foreach (var attachment in productLicense.Attachments)
                    {
                        productLicense.MediaAttachments.Add(new MediaAttachmentItemViewModel(null, attachment.ImageUrl)
                        {
                            ExistingMediaId = attachment.Id
                        });
                    }
                }
            }
        }

        private async Task SelectValidDateAsync()
        {
            // Without license types the picker is refused with a toast. A cancelled dialog leaves
            // the date unchanged; an accepted one keeps only the date part, dropping any time of
            // day.
            if (!IsSavedButtonEnable)
            {
                Dialog.ShowToast(AppResource.UnableToSelectValidDateWithoutAnyLicenseType);
                return;
            }

            await EnsureOneButtonPressedAsync(async () =>
            {
                var validDateResult = await Dialog.GetDateAsync(ValidDate);

                if (!validDateResult.IsSuccessful)
                    return;

                ValidDate = new DateTime?(validDateResult.Value.Date);
            });
        }

        private void AddAttachment()
        {
            if (!IsSavedButtonEnable)
            {
                Dialog.ShowToast(AppResource.UnableToSelectAttachmentWithoutAnyLicenseType);
                return;
            }

            // Opens the attachment source popup only when license types have loaded.
            IsPopupVisible = true;
        }

        public async Task TakeMediaAsync()
        {
			// Taking, picking media and picking files all pass their results to
			// InitializeProductLicenseAttachment, where an empty or null result adds nothing.
			var result = await _attachment.TakeMediaAsync();
			InitializeProductLicenseAttachment(result);
		}

		public async Task ViewSelectedAttachmentAsync(MediaAttachmentItemViewModel selectedMediaAttachment)
		{
			// A null selection is ignored.
			if (selectedMediaAttachment == null)
				return;

			await EnsureOneButtonPressedAsync(async () => await _attachment.ViewAttachmentFile(ProductLicenseAttachment, selectedMediaAttachment, true));
		}

        public async Task PickMediaAsync()
        {
			var result = await _attachment.PickMediaAsync();
			InitializeProductLicenseAttachment(result);
		}

		public async Task PickFilesAsync()
		{
			var result = await _attachment.PickFilesAsync();
			InitializeProductLicenseAttachment(result);
		}

        private void InitializeProductLicenseAttachment(string mediaPath)
        {
            if (string.IsNullOrEmpty(mediaPath))
                return;

            // Each new file becomes a media item without ExistingMediaId being set, so on save
            // UploadImagesToCloudAsync treats it by its local path.
            ProductLicenseAttachment.Add(new MediaAttachmentItemViewModel(null, mediaPath));
		}

        /// <summary>
        /// Overloaded for selecting multiple files.
        /// </summary>
        private void InitializeProductLicenseAttachment(IList<string> mediaPaths)
        {
            if (mediaPaths.IsNullOrEmpty())
                return;

            foreach (var mediaPath in mediaPaths)
            {
                ProductLicenseAttachment.Add(new MediaAttachmentItemViewModel(null, mediaPath));
            }
        }

        /// <summary>
        /// Every check runs without stopping at the first failure, so all missing fields show their
        /// required marker together and filled ones clear theirs. For example, a chosen type with
        /// attachments but no group or date shows the group and date markers and returns false.
        /// </summary>
        private bool IsRequiredFieldAnswered()
        {
            var isValid = true;

            // Check License Type 
            if (string.IsNullOrEmpty(SelectedProductLicenseName))
            {
                IsLicenseTypeRequiredVisible = true;
                isValid = false;
            }
            else
            {
                IsLicenseTypeRequiredVisible = false;
            }

            // Check Product Group
            if (string.IsNullOrEmpty(SelectedProductGroupItem))
            {
                IsProductGroupRequiredVisible = true;
                isValid = false;
            }
            else
            {
                IsProductGroupRequiredVisible = false;
            }

            // Check Valid Date
            if (!ValidDate.HasValue)
            {
                IsValidDateRequiredVisible = true;
                isValid = false;
            }
            else
            {
                IsValidDateRequiredVisible = false;
            }

            // Check Attachment
            if (ProductLicenseAttachment.IsNullOrEmpty())
            {
                IsAttachmentRequiredVisible = true;
                isValid = false;
            }
            else
            {
                IsAttachmentRequiredVisible = false;
            }

            return isValid;
        }

        public async Task SaveFilesCommandFunctionAsync()
        {
            await EnsureOneButtonPressedAsync(async () => await SaveFilesAsync());
        }

		public async Task SaveFilesAsync()
		{
            // Validation and the user's confirmation both come before any work; declining returns
            // with the page still open.
            if (!IsRequiredFieldAnswered())
            {
                Dialog.ShowToast(AppResource.AllRequriedFieldsNeedToBeFilled);
                return;
            }

			var savingConfirmationMessage = IsEditMode
                ? AppResource.AreYouSureYouWantToSaveYourChanges
                : AppResource.AreYouSureYouWantToCreateThisProductLicense;
            var isSavingConfirmed = await Dialog.ConfirmAsync(savingConfirmationMessage, AppResource.Confirm);

			if (!isSavingConfirmed)
				return;

            // Only checked groups are sent, by name; an empty checklist gives an empty list.
            var productGroups = ProductGroupItems.IsNullOrEmpty() ? new List<string>() : ProductGroupItems.Where(i => i.IsChecked == true).Select(i => i.ProductGroupName).ToList();
            var selectedUser = InitialParameter.SelectedUser;
            // Id comes from ProductLicense, which is the parameter's license in edit mode and a
            // new model otherwise. Attachments starts empty and is filled by the upload step with
            // the ids of existing and newly uploaded files; LicenseTypeId falls back to 0 when no
            // type is chosen.
            var productLicense = new Models.Alvevo.ProductLicenseModel
            {
                Id = ProductLicense.Id,
                Attachments = new List<LvReferenceImage>(),
                CustomerId = selectedUser.Id,
                ExpiryDate = ValidDate,
                MediaAttachments = ProductLicenseAttachment,
                LicenseName = SelectedProductLicenseName,
                LicenseTypeId = SelectedProductLicenseType?.Id ?? 0,
                ProductGroups = productGroups,
                ProductGroupItems = ProductGroupItems,
                SelectedProductLicenseType = SelectedProductLicenseType
            };            
            
            Dialog.ShowLoading();

            if (IsEditMode)
                try
                {
					// Uploading comes before the post because the post sends the attachment ids
					// gathered here.
					await UploadImagesToCloudAsync(CurrentSupplier, productLicense, ProductLicenseAttachment);

					var result = await _productRepository.PostUpdateProductLicenseAsync(CurrentSupplier, selectedUser, ProductLicense.Id, productLicense);
                    // The local media items are copied onto the returned license before it
                    // replaces the local model, so the result passed on close carries them.
                    AnnotateProductLicenseMediaAttachments(productLicense, result);
                    productLicense = result;
                }
                catch
                {
                    // On failure the loader is hidden, an error alert is shown and the page is
                    // closed with a null result.
                    productLicense = null;
					Dialog.HideLoading();
					Dialog.Alert(AppResource.UpdateProductLicenseErrorMessage, AppResource.Error);
					await Navigation.Close(this, productLicense);
                }
            else
                try
				{
					await UploadImagesToCloudAsync(CurrentSupplier, productLicense, ProductLicenseAttachment);                    

					var result = await _productRepository.PostCreateProductLicenseAsync(CurrentSupplier, selectedUser, productLicense);                    
					AnnotateProductLicenseMediaAttachments(productLicense, result);
					productLicense = result;
				}
                catch
                {
                    productLicense = null;
					Dialog.HideLoading();
					Dialog.Alert(AppResource.CreateProductLicenseErrorMessage, AppResource.Error);
					await Navigation.Close(this, productLicense);
				}

            Dialog.HideLoading();
            await Navigation.Close(this, productLicense);
		}

        /// <summary>
        /// Appends the old license's media items to the new one's list, creating that list if the
        /// server returned none; e.g. 2 old items and a null new list give the new license a list
        /// of those 2. With no old items the new license is left untouched.
        /// </summary>
        private void AnnotateProductLicenseMediaAttachments(Models.Alvevo.ProductLicenseModel oldProductLicense, Models.Alvevo.ProductLicenseModel newProductLicense)
        {
            var oldProductLicenseAttachments = oldProductLicense.MediaAttachments;
            var newProductLicenseAttachments = newProductLicense.MediaAttachments;

            if (!oldProductLicenseAttachments.IsNullOrEmpty())
            {
                newProductLicense.MediaAttachments = newProductLicenseAttachments ?? new List<MediaAttachmentItemViewModel>();
                newProductLicense.MediaAttachments.AddRange(oldProductLicenseAttachments);
            }
        }

        /// <summary>
        /// Builds the reference list for the license. An item with ExistingMediaId above 0 is
        /// referenced by that id without uploading. Any other item's file at ImageToUploadPath is
        /// read in full, uploaded, and referenced by the returned id. For example, an existing item
        /// 15 and a new file ending in .PDF give id 15, then the upload's id, with the upload named
        /// attachment.pdf; item order is kept.
        /// </summary>
        private async Task UploadImagesToCloudAsync(Supplier supplier, Models.Alvevo.ProductLicenseModel productLicense, IList<MediaAttachmentItemViewModel> productLicenseAttachments)
        {
            if (productLicenseAttachments.IsNullOrEmpty())
                return;

            var attachments = new List<LvReferenceImage>();
            int attachmentImageIdInCloud;
            string attachmentImagePath;

            for (int i = 0; i < productLicenseAttachments.Count; i++)
            {
                // Existing
                attachmentImageIdInCloud = productLicenseAttachments[i].ExistingMediaId;

                if (attachmentImageIdInCloud > 0)
                {
                    attachments.Add(new LvReferenceImage
                    {
                        Id = attachmentImageIdInCloud
                    });

                    continue;
                }

                // New
                attachmentImagePath = productLicenseAttachments[i].ImageToUploadPath;
                // The pdf check ignores case and looks only at the ending, so any path ending in
                // pdf is sent as attachment.pdf; other files go up as attachment with no
                // extension.
                var isPdf = attachmentImagePath.EndsWith("pdf", StringComparison.OrdinalIgnoreCase);

                // An empty path adds no reference.
                if (string.IsNullOrEmpty(attachmentImagePath) == false)
                {
                    var fileData = new MemoryStream(File.ReadAllBytes(attachmentImagePath));
                    var fileName = isPdf ? "attachment.pdf" : "attachment";

                    var mediaIdInWordpressMediaLibrary = await _fetch.UploadMedia(supplier, fileName, fileData);
                    attachments.Add(new LvReferenceImage
                    {
                        Id = mediaIdInWordpressMediaLibrary.Id
                    });
                }
            }

            // Nothing is added when no ids were collected, e.g. when every new item had an empty
            // path.
            if (attachments.IsNullOrEmpty())
                return;

            productLicense.Attachments.AddRange(attachments);
        }
	}
}
