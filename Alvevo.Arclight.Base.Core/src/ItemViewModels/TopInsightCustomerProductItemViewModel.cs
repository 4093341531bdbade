/*
 * Presents one customer or product row of an insight list, with IsProduct telling which. It
 * exposes formatted amount text and visibility flags derived from a growth state string, a growth
 * value and an image address. Each setter also raises change notifications for the derived
 * properties that read it, so bound views refresh them too.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class TopInsightCustomerProductItemViewModel : BaseItemViewModel
	{
		private string _name;
		private string _currencySymbol;
		private decimal _totalAmount;
		private string _growthState;
		private string _growthValue;
		private string _imageUrl;
		private bool _isProduct;
		private int _indexNumber;

		public string Name
		{
			get => _name;
			set
			{
				if (string.Equals(_name, value))
					return;
				_name = value;
				RaisePropertyChanged(() => Name);
			}
		}

		public string CurrencySymbol
		{
			get => _currencySymbol;
			set
			{
				if (string.Equals(_currencySymbol, value))
					return;
				_currencySymbol = value;
				RaisePropertyChanged(() => CurrencySymbol);
			}
		}

		public decimal TotalAmount
		{
			get => _totalAmount;
			set
			{
				if (Equals(_totalAmount, value))
					return;
				_totalAmount = value;
				RaisePropertyChanged(() => TotalAmountText);
				RaisePropertyChanged(() => TotalAmount);
			}
		}
		
		/// <summary>
		/// The "N" format uses the current culture and its default decimal places, so 1234.5
		/// becomes "1,234.50" under an en-US culture.
		/// </summary>
		public string TotalAmountText => TotalAmount.ToString("N");

		public string GrowthState
		{
			get => _growthState;
			set
			{
				if (string.Equals(_growthState, value))
					return;
				_growthState = value;
				RaisePropertyChanged(() => IsIncreaseVisible);
				RaisePropertyChanged(() => IsDecreaseVisible);
				RaisePropertyChanged(() => IsRemainVisible);
				RaisePropertyChanged(() => IsNoneVisible);
				RaisePropertyChanged(() => GrowthState);
			}
		}

		public string GrowthValue
		{
			get => _growthValue;
			set
			{
				if (string.Equals(_growthValue, value))
					return;
				_growthValue = value;
				RaisePropertyChanged(() => IsNewVisible);
				RaisePropertyChanged(() => GrowthValue);
			}
		}

		/// <summary>
		/// The growth flags compare exact, case-sensitive strings. A null or unrecognised state,
		/// such as "increase", leaves all four flags false.
		/// </summary>
		public bool IsIncreaseVisible => GrowthState == "Increase";

		public bool IsDecreaseVisible => GrowthState == "Decrease";

		public bool IsRemainVisible => GrowthState == "Remain";

		public bool IsNoneVisible => GrowthState == "None";

		/// <summary>
		/// Matches "New" anywhere in the value, case-sensitively. The empty check keeps Contains
		/// from being called on null.
		/// </summary>
		public bool IsNewVisible => !string.IsNullOrEmpty(GrowthValue) && GrowthValue.Contains("New");

		public string ImageUrl
		{
			get => _imageUrl;
			set
			{
				if (string.Equals(_imageUrl, value))
					return;
				_imageUrl = value;
				RaisePropertyChanged(() => HasImageUrl);
				RaisePropertyChanged(() => ImageUrl);
			}
		}

		public bool IsProduct
		{
			get => _isProduct;
			set
			{
				if (_isProduct == value)
					return;
				_isProduct = value;
				RaisePropertyChanged(() => HasImageUrl);
				RaisePropertyChanged(() => IsProduct);
			}
		}

		/// <summary>
		/// An image counts only for product rows, so a customer row that has an address still
		/// reports false.
		/// </summary>
		public bool HasImageUrl => IsProduct && !string.IsNullOrEmpty(ImageUrl);

		public int IndexNumber
		{
			get => _indexNumber;
			set
			{
				if (_indexNumber == value)
					return;
				_indexNumber = value;
				RaisePropertyChanged(() => IndexNumber);
			}
		}
	}
}
