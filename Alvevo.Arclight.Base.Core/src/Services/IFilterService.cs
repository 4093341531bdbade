using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IFilterService
	{
		/// <summary>
		/// Fills the caller's list with the filters that GetFilters builds for these arguments.
		/// </summary>
		void SetBaseFilters(IList<BaseFilter> filters, string documentViewGroupCodeStatus, DateTime? filterFrom, DateTime? filterTo);
		/// <summary>
		/// Builds the filters of the document view in this status group, with the date range as
		/// defaults.
		/// </summary>
		IList<BaseFilter> GetFilters(string documentViewGroupCodeStatus, DateTime? filterFrom, DateTime? filterTo);
		/// <summary>
		/// Builds one filter from a document view annotation; the start and end dates are only
		/// defaults and may be null.
		/// </summary>
		BaseFilter CreateFilters(WpCloudDocumentViewAnnotation filter, IList<WpCloudDocumentViewStatus> statuses, IList<IPaymentMethod> paymentMethods, DateTime? defaultStartDate, DateTime? defaultEndDate);
		string GetStatusDisplayName(string slug);
		void SetLastDisplaySelectedOption(string annotationKey, bool optionIsSelected);
		/// <summary>
		/// Reports whether the option under this annotation key was selected the last time it was
		/// shown.
		/// </summary>
		bool IsOptionSelectedLastTime(string annotationKey);
	}
}
