/*
 * Builds a temporary document number for offline work from a template that may hold an [agentCode]
 * token, [date:...] tokens and one bracketed digit run such as [0001]. GetOfflineTemporaryNumber
 * drops braces, fills in the agent code and today's date, then scans document numbers already
 * known for the same kind of document for the highest running number that fits the filled
 * template. Those numbers come from the order fetching manager plus pending offline orders in the
 * repository. The result is one past that highest number, or the template's own start number,
 * padded to the bracket's width. The text tokens must be filled before the scan, because the scan
 * matches the rest of the template literally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Utils;

namespace Alvevo.Arclight.Base.Core.Services
{
	public class RunningNumberParserService : IRunningNumberParserService
	{
		/// <summary>
		/// Literal token that is swapped for the user's agent code before numbering starts.
		/// </summary>
		private const string AgentCodeVariable = "[agentCode]";

		private readonly IOrderRepository _orderRepository;
		private readonly IOrderFetchingManager _orderFetchingManager;
		private readonly ISessionService _session;
		private readonly IAppConfigurationService _appConfiguration;

		public RunningNumberParserService(
			IOrderRepository orderRepository,
			IOrderFetchingManager orderFetchingManager,
			ISessionService session,
			IAppConfigurationService appConfiguration)
		{
			_orderRepository = orderRepository;
			_orderFetchingManager = orderFetchingManager;
			_session = session;
			_appConfiguration = appConfiguration;
		}

		/// <summary>
		/// The steps run in this order because the running-number search compares against the
		/// finished prefix. For example, "SO-[agentCode]-[0001]" becomes "SO-A1-[0001]" before it
		/// is matched against an existing "SO-A1-0042".
		/// </summary>
		public string GetOfflineTemporaryNumber(
			string temporaryNumberFormat,
			PaymentRelatedDocumentType documentType)
		{
			var temporaryNumber = GetRemovedCurlyBracesTemporaryNumber(temporaryNumberFormat);
			temporaryNumber = GetReplacedAgentCodeTemporaryNumber(temporaryNumber);
			temporaryNumber = GetReplacedDateComponentTemporaryNumber(temporaryNumber);

			var incrementalNumber = GetNextRunningNumberForTemporaryNumber(
				temporaryNumber, 
				documentType);

			return GetReplacedRunningNumberTemporaryNumber(temporaryNumber, incrementalNumber);
		}

		private string GetRemovedCurlyBracesTemporaryNumber(string temporaryNumber)
		{
			temporaryNumber = temporaryNumber
				.Replace("{", string.Empty)
				.Replace("}", string.Empty);

			return temporaryNumber;
		}

		private string GetReplacedAgentCodeTemporaryNumber(string numberFormat)
		{
			// Only rep or drive configurations get an agent code, the first in the user's list.
			// Otherwise, or when that list is null or empty, agentCode is null, and Replace with a
			// null replacement removes the token.
			var agentCode =
				_appConfiguration.IsRepOrDrive
				? _session.CurrentUser.AgentCodes?.FirstOrDefault()
				: null;

			numberFormat = numberFormat.Replace(AgentCodeVariable, agentCode);
			return numberFormat;
		}

		private string GetReplacedDateComponentTemporaryNumber(string temporaryNumber)
		{
			// The lazy group stops at the first closing bracket, so each [date:...] token is
			// replaced on its own with today's date at midnight.
			var regex = new Regex(@"\[date:(.*?)\]");
			// If formatting throws, the string comes back unchanged, with every date token still
			// in place.
			try
			{
				return regex.Replace(temporaryNumber, m =>
				{
					var date = DateTime.Now;
					date = date.Date;

					return date.ToString(GetDotNetDateTimeFormatFromPhpFormat(m.Groups[1].Value));
				});
			}
			catch
			{
				// Ignored
				return temporaryNumber;
			}
		}

		private int GetNextRunningNumberForTemporaryNumber(
			string temporaryNumberWithNoPlaceholderExceptRunningNumber, 
			PaymentRelatedDocumentType documentType)
		{
			var incrementalRunningNumber = 1;
			var digits = 1;
			var regex = new Regex($@"\[(\d+)\]");

			var runningNumberMatch = regex.Match(temporaryNumberWithNoPlaceholderExceptRunningNumber);
			// digits is the width of the first bracketed run, for example 4 for [0001]. With no
			// match the group is empty and digits is 0.
			digits = runningNumberMatch.Groups[1].Length;

			// The number written in the placeholder is the starting value, so [0050] yields at
			// least 50 even when no existing number is higher.
			incrementalRunningNumber = IntUtil.ParseOrDefault(runningNumberMatch.Groups[1].Value, incrementalRunningNumber);

			IList<string> temporaryNumbers;
			switch (documentType)
			{
				case PaymentRelatedDocumentType.SalesOrder:
					temporaryNumbers = GetSalesOrderRunningNumbers();
					break;
				case PaymentRelatedDocumentType.Invoice:
					temporaryNumbers = GetInvoiceRunningNumbers();
					break;
				case PaymentRelatedDocumentType.CreditNote:
					temporaryNumbers = GetCreditNoteRunningNumbers();
					break;
				case PaymentRelatedDocumentType.Payment:
					temporaryNumbers = GetPaymentRunningNumbers();
					break;
				// Unlisted document types fall back to the payment numbers.
				default:
					temporaryNumbers = GetPaymentRunningNumbers();
					break;
			}
			
			// Each candidate yields one past its own number, and the loop keeps the largest. For
			// example, with template [0001], existing 0007 and 0003 give 8.
			foreach (string temporaryNumber in temporaryNumbers)
			{
				if (temporaryNumber == null)
				{
					continue;
				}

				var extractedRunningNumber = GetNextRunningNumber(
					temporaryNumberWithNoPlaceholderExceptRunningNumber, 
					digits, 
					regex, 
					temporaryNumber);

				if (extractedRunningNumber < 0 || extractedRunningNumber <= incrementalRunningNumber)
				{
					continue;
				}

				incrementalRunningNumber = extractedRunningNumber;
				
			}

			return incrementalRunningNumber;
			
		}

		private string GetReplacedRunningNumberTemporaryNumber(
			string temporaryNumber, 
			int runningNumber)
		{
			// The width comes from the first match, and every match is replaced by the same padded
			// value. PadLeft never truncates, so 8 with width 4 gives 0008, but 12345 stays 12345.
			var regex = new Regex($@"\[(\d+)\]");
			Match runningNumberMatch = regex.Match(temporaryNumber);

			// On any failure the template is returned with its bracketed digits left as they are.
			try
			{
				var digits = runningNumberMatch.Groups[1].Length;

				return regex.Replace(temporaryNumber, m =>
				{
					return runningNumber
						.ToString()
						.PadLeft(digits, '0');

				});
			}
			catch
			{
				// Ignored
				return temporaryNumber;
			}
		}

		/// <summary>
		/// Collects payment numbers known online for the current supplier. It then adds pending
		/// offline orders in a payment status whose submission didn't fail, preferring the
		/// temporary receipt number and falling back to the document number.
		/// </summary>
		private IList<string> GetPaymentRunningNumbers()
		{
			var documentNumbers = new List<string>();

			IList<string> existingPaymentCreditNoteDocumentNumbers =
				_orderFetchingManager.GetPaymentDocumentNumbers(_session.Supplier);

			documentNumbers.AddRange(existingPaymentCreditNoteDocumentNumbers);

			var offlinePaymentOrders = _orderRepository
				.GetOfflineOrders(_session.Supplier, "Pending", null, null)
				?.Where(i => WpOrderStatuses.PaymentRelatedStatusSlugs.Contains(i.StatusSlug) && !i.IsSubmissionFailed)
				?.OrderBy(o => o.Id);

			if (!offlinePaymentOrders.IsNullOrEmpty())
			{
				documentNumbers.AddRange(
					offlinePaymentOrders
						.Select(p => string.IsNullOrEmpty(p.TemporaryReceiptNumber) ? p.DocumentNumber : p.TemporaryReceiptNumber)
						.ToList()
					);
			}

			return documentNumbers;
		}

		/// <summary>
		/// Works like the payment list, but an offline order also counts when its document type is
		/// sales_order, and its sales order id is preferred over the document number.
		/// </summary>
		private IList<string> GetSalesOrderRunningNumbers()
		{
			var documentNumbers = new List<string>();

			IList<string> existingTemporaryNumbers = 
				_orderFetchingManager.GetSalesOrderDocumentNumbers(_session.Supplier);

			documentNumbers.AddRange(existingTemporaryNumbers);

			var offlinePaymentOrders = _orderRepository.GetOfflineOrders(_session.Supplier, "Pending", null, null)
				?.Where(i => (WpOrderStatuses.SalesOrderStatusSlugs.Contains(i.StatusSlug) || i.DocumentTypeSlug == "sales_order") && !i.IsSubmissionFailed)
				?.OrderBy(o => o.Id);
			if (!offlinePaymentOrders.IsNullOrEmpty())
			{
				documentNumbers.AddRange(
					offlinePaymentOrders
						.Select(p => string.IsNullOrEmpty(p.SalesOrderId) ? p.DocumentNumber : p.SalesOrderId)
						.ToList()
					);
			}

			return documentNumbers;
		}

		/// <summary>
		/// Invoice variant: offline orders match by invoice status or the invoice document type,
		/// and the invoice id is preferred over the document number.
		/// </summary>
		private IList<string> GetInvoiceRunningNumbers()
		{
			var documentNumbers = new List<string>();

			IList<string> existingTemporaryNumbers =
				_orderFetchingManager.GetInvoiceDocumentNumbers(_session.Supplier);

			documentNumbers.AddRange(existingTemporaryNumbers);

			var offlinePaymentOrders = _orderRepository.GetOfflineOrders(_session.Supplier, "Pending", null, null)
				?.Where(i => (WpOrderStatuses.InvoiceRelatedStatusSlugs.Contains(i.StatusSlug) || i.DocumentTypeSlug == "invoice") && !i.IsSubmissionFailed)
				?.OrderBy(o => o.Id);
			if (!offlinePaymentOrders.IsNullOrEmpty())
			{
				documentNumbers.AddRange(
					offlinePaymentOrders
						.Select(p => string.IsNullOrEmpty(p.InvoiceId) ? p.DocumentNumber : p.InvoiceId)
						.ToList()
					);
			}

			return documentNumbers;
		}

		/// <summary>
		/// Credit note variant: offline orders match by credit note status or the credit_note
		/// document type, and the credit note id is preferred over the document number.
		/// </summary>
		private IList<string> GetCreditNoteRunningNumbers()
		{
			var documentNumbers = new List<string>();

			IList<string> existingTemporaryNumbers =
				_orderFetchingManager.GetCreditNoteDocumentNumbers(_session.Supplier);

			documentNumbers.AddRange(existingTemporaryNumbers);

			var offlinePaymentOrders = _orderRepository.GetOfflineOrders(_session.Supplier, "Pending", null, null)
				?.Where(i => (WpOrderStatuses.CreditNoteRelatedStatusSlugs.Contains(i.StatusSlug) || i.DocumentTypeSlug == "credit_note") && !i.IsSubmissionFailed)
				?.OrderBy(o => o.Id);
			if (!offlinePaymentOrders.IsNullOrEmpty())
			{
				documentNumbers.AddRange(
					offlinePaymentOrders
						.Select(p => string.IsNullOrEmpty(p.CreditNoteId) ? p.DocumentNumber : p.CreditNoteId)
						.ToList()
					);
			}

			return documentNumbers;
		}

		private int GetNextRunningNumber(
			string temporaryNumberWithNoPlaceholderExceptRunningNumber, 
			int digits, 
			Regex regex, 
			string temporaryNumberToExtract)
		{
			// Turns the filled template into a pattern by swapping the running-number token for a
			// digit group of at least the placeholder width. For example, "SO-240105-[0001]" becomes
			// "SO-240105-(\d{4,})", which matches "SO-240105-0007", extracts 7 and returns 8. The
			// rest of the template text is escaped so it matches only as literal text.
			var altRegex = new Regex(Regex.Replace(Regex.Escape(temporaryNumberWithNoPlaceholderExceptRunningNumber), @"\\\[\d+]", $"(\\d{{{digits},}})"));
			// A candidate that doesn't fit the pattern leaves the group empty and gets -1 as the
			// default. Negative values are returned unchanged so the caller skips them.
			var extractedRunningNumber = IntUtil.ParseOrDefault(altRegex.Match(temporaryNumberToExtract).Groups[1].Value, -1);
			
			if (extractedRunningNumber >= 0)
			{
				return extractedRunningNumber + 1;
			}

			return extractedRunningNumber;
		}

		/// <summary>
		/// Converts PHP-style date letters to .NET custom format specifiers by replacing each key
		/// across the whole string in turn. A letter produced by one replacement can therefore be
		/// seen by later ones, and letters not in the map pass through unchanged.
		/// </summary>
		private string GetDotNetDateTimeFormatFromPhpFormat(string value)
		{
			foreach (var phpToDotNetMap in new Dictionary<string, string>()
			{
				{"d", "dd"},
				{"D", "ddd"},
				{"j", "d"},
				{"l", "dddd"},
				{"y", "yy"},
				{"o", "yyyy"},
				{"Y", "yyyy"},
				{"M", "MMM"},
				{"n", "M"},
				{"m", "MM"},
				{"i", "mm"},
				{"h", "hh"},
				{"g", "h"},
				{"H", "HH"},
				{"G", "H"},
				{"s", "ss"},
			})
			{
				value = value.Replace(phpToDotNetMap.Key, phpToDotNetMap.Value);
			}

			return value;
		}
	}
}
