/*
 * A Xamarin.Forms content view that edits one finished-good item. It exposes a bindable EditedItem
 * and turns that item's operations into commands the XAML can bind to: quantity steps, adding and
 * confirming raw materials, photo and file picking, showing and hiding the file picker, and
 * closing the popup. Each handler forwards to EditedItem, so EditedItem must be set before a
 * command fires. Each read of a command property builds a new Command.
 */
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditFinishGoodItemView : ContentView
	{
		/// <summary>
		/// No default value is given, so EditedItem stays null until it is bound or assigned.
		/// </summary>
		public static readonly BindableProperty EditedItemProperty = BindableProperty.Create(
			propertyName: nameof(EditedItem),
			returnType: typeof(FinishGoodItemViewModel),
			declaringType: typeof(EditFinishGoodItemView));
		public Command PickPhotoCommand => new Command(() => OnPickingPhoto());
		public ICommand TakePhotoCommand => new Command(() => OnClickingPhoto());
		public Command HideFilePickerCommand => new Command(OnHidingFilePicker);
		public IFinishGoodItemViewModel EditedItem
		{
			set
			{
				SetValue(EditedItemProperty, value);
			}
			get
			{
				return (FinishGoodItemViewModel)GetValue(EditedItemProperty);
			}
		}
		public ObservableCollection<string> TabHeaders => ConstantValues.ManufactureTabHeaderList;
		public Command ConfirmRawMaterialsCommand => new Command(async () => await OnSavingRawMaterialsToCurrentCartAsync());
		public Command SubtractQuantityCommand => new Command(OnSubtractingQuantity);
		public Command AddQuantityCommand => new Command(OnAddingQuantity);
		public ICommand ShowFilePickerCommand => new Command<CheckoutAddonFileItemViewModel>(
			(addon) => OnShowingFilePickerOnTheViewModel(addon));

		public Command AddRawMaterialCommand =>
			new Command(async () => await EditedItem.AddRawMaterialViaProductSelectionAsync());

		public Command ClosePopupCommand => new Command(OnClosingFinishGoodPopup);

		/// <summary>
		/// Reads and writes go straight to EditedItem.Quantity, so this view raises no change
		/// notification of its own.
		/// </summary>
		public decimal Quantity
		{
			set
			{
				EditedItem.Quantity = value;
			}
			get
			{
				return EditedItem.Quantity;
			}
		}

		public ICommand PickFilesCommand => new Command(
			() => OnPickingFiles());
		public EditFinishGoodItemView()
		{
			InitializeComponent ();
		}

		private void OnPickingFiles()
		{
			this.EditedItem.PickFiles();
		}

		private void OnSubtractingQuantity(object obj)
		{
			// Decrements only while the quantity is positive, so 1 becomes 0 and 0 stays 0.
			if (EditedItem.Quantity > 0)
			{
				EditedItem.Quantity--;
			}
		}

		private void OnAddingQuantity(object obj)
		{
			EditedItem.Quantity++;
		}
		private void OnClosingFinishGoodPopup(object obj)
		{
			// Exceptions from closing are logged and swallowed, so the view keeps running.
			try
			{
				EditedItem.ClosePopupAndRevertChanges();
			}
			catch (Exception e)
			{
				PrintingService.PrintDebugInfo(e);
			}
		}

		/// <summary>
		/// The bound command awaits this call and discards its bool result.
		/// </summary>
		private async Task<bool> OnSavingRawMaterialsToCurrentCartAsync()
		{
			return await EditedItem.ConfirmRawMaterialsAsync();
		}

		/// <summary>
		/// Returns false when no item is bound or when showing the picker throws; otherwise returns
		/// the item's own result.
		/// </summary>
		private bool OnShowingFilePickerOnTheViewModel(CheckoutAddonFileItemViewModel fileAddon)
		{
			try
			{
				if (EditedItem == null)
				{
					return false;
				}

				return EditedItem.ShowFilePicker(fileAddon);
			}
			catch (Exception e)
			{
				PrintingService.PrintDebugInfo(e);
			}

			return false;
		}

		
		private void OnHidingFilePicker(object obj)
		{
			EditedItem.CloseRawMaterialMetaPopup();
		}

		private void OnClickingPhoto()
		{
			EditedItem.TakePhoto();
		}

		private void OnPickingPhoto()
		{
			EditedItem.PickPhoto();
		}
	}
}
