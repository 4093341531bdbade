/*
 * Turns orders, payments and trip data into printer command bytes for receipts and reports. Each
 * public method starts a fresh PrintCommandBuilder and usually frames its body with header and
 * footer layouts taken from the cloud hardware settings. It then writes fixed-width text lines and
 * returns GetBytes(). SetInvoicePaymentFormat prints line items and totals, both for a B2B order
 * and for each knocked-off document on a payment receipt. FindDocumentLayout chooses header or
 * footer text by section type, order status slug and the current user's first department. Display
 * choices are read from the settings service each time a method runs.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.Services
{
	/// <summary>
	/// Each call builds its own builder, so the only state kept between calls is the injected
	/// services and the trip summary factory.
	/// </summary>
	public class PrintingFormatProvider : IPrintingFormatProvider
	{
		/// <summary>
		/// Line-item price row: quantity text left-aligned in 11 characters, unit price
		/// right-aligned in 8, discount in 7 and total in 7. With the three separating spaces the
		/// row is at least 36 characters, and it is printed right-aligned.
		/// </summary>
		const string UnitPriceTextFormat = "{0,-11} {1,8} {2,7} {3,7}";
		/// <summary>
		/// Column caption printed right-aligned once, above the price rows, when those rows are in
		/// use.
		/// </summary>
		const string UnitPriceHeaderTextFormat = "Sku     Name   Qty UOM   U.Price    Disc   Total";
		/// <summary>
		/// Inventory row: order label in 10 left-aligned characters, ordered quantity in 5, pickup
		/// label in 7 and picked-up quantity in 7, all right-aligned except the first.
		/// </summary>
		const string QuantityShippedTextFormat = "{0,-10} {1,5} {2,7} {3,7}";

		/// <summary>
		/// Passed to GetEffectiveDiscountPercentText; because it is true, discount text is computed
		/// for every printed line item.
		/// </summary>
		const bool IsPrintingDiscount = true;
		/// <summary>
		/// Printed in place of a missing order number, agent code, billing address or delivery
		/// address.
		/// </summary>
		const string NotApplicable = "N/A";
		/// <summary>
		/// Group key for payments whose method name is null. The summary prints this group after
		/// all the others, so a method really named "Others" also ends up in that last line.
		/// </summary>
		const string DefaultPaymentMethodName = "Others";

		readonly ICheckoutAddonService _checkoutAddon;
		readonly IUserRepository _userRepository;
		readonly ISessionService _session;
		readonly ISettingsService _settings;
		readonly IProductRepository _productRepository;
		readonly IBranchRepository _branchRepository;
		readonly IAppConfigurationService _appConfiguration;
		readonly IOrderIntegrityService _orderIntegrityService;
		readonly IProductIntegrityService _productIntegrityService;
		/// <summary>
		/// Maps the labels chosen on the trip summary screen to section printers.
		/// GetTripSummaryFormat uses it to look up each checked label.
		/// </summary>
		private readonly TripSummaryTemplateOutputFactory tripSummaryTemplateOutputFactory = new TripSummaryTemplateOutputFactory();

		/// <summary>
		/// Stores the injected services without checking them. Every print method relies on
		/// _settings and _session being usable.
		/// </summary>
		public PrintingFormatProvider(ICheckoutAddonService checkoutAddon, ISessionService session,
			IUserRepository userRepository, ISettingsService settings,
			IProductRepository productRepository, IBranchRepository branchRepository,
			IAppConfigurationService appConfiguration, IOrderIntegrityService orderIntegrityService,
			IProductIntegrityService productIntegrityService)
		{
			_checkoutAddon = checkoutAddon;
			_userRepository = userRepository;
			_session = session;
			_settings = settings;
			_productRepository = productRepository;
			_branchRepository = branchRepository;
			_appConfiguration = appConfiguration;
			_orderIntegrityService = orderIntegrityService;
			_productIntegrityService = productIntegrityService;
		}

		/// <summary>
		/// Prints one B2B order: header, order number and local date, document numbers chosen by
		/// DocumentTypeSlug, branches, customer lines, optional hardware-driven blocks, then line
		/// items with totals through SetInvoicePaymentFormat, and finally the footer layout for the
		/// order's status.
		/// </summary>
		public byte[] GetB2bOrderFormat(WpOrder order, Supplier supplier)
		{
			// Agent lookup uses the session supplier, while branch lookup uses the supplier
			// argument.
			var currentSupplier = _session.Supplier;
			var builder = PrintCommandBuilder.NewCommand();

			BuildHeader(builder, order.StatusSlug);
			// An Id of zero or below prints "Order #N/A". The number is left-aligned in 16
			// characters and followed by 4 spaces, so the date starts at the same column for
			// numbers of up to 16 characters.
			var documentNumber = order.Id <= 0 ? NotApplicable : order.Id.ToString();
			builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine($"Order #{documentNumber,-16}{string.Empty,4}{order.CreatedAt.ToLocalTime():dd MMM yyyy h:mm tt}")
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);
			// InvoiceId is preferred and DocumentNumber is the fallback. The line appears only for
			// documents whose type slug is exactly "invoice".
			var invoiceId = !string.IsNullOrEmpty(order.InvoiceId) ? order.InvoiceId : order.DocumentNumber;
			if (!invoiceId.IsNullOrEmpty() && order.DocumentTypeSlug == "invoice")
			{
				builder
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine($"Invoice No: {invoiceId}");
			}

			// The credit note line appears only for the "credit_note" slug and a non-empty
			// CreditNoteId.
			var creditNote = order.CreditNoteId ?? "";
			if (!creditNote.IsNullOrEmpty() && order.DocumentTypeSlug == "credit_note")
			{
				builder
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine($"Credit Note No: {creditNote}");
			}
			// Printing depends on HasExternalDocumentNumber and not on the string itself. A null
			// number then prints as an empty value.
			var externalDocumentNumber = order.ExternalDocumentNumber ?? "";
			if (order.HasExternalDocumentNumber)
			{
				builder
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine($"External Doc. No.: {externalDocumentNumber}");
            }

            // Either branch may be missing; a null result simply leaves out its line.
            var branchFrom = _branchRepository.GetBranch(supplier, order.FromBranchId);
            var branchTo = _branchRepository.GetBranch(supplier, order.ToBranchId);

            if (branchFrom != null)
			{
				builder.PrintLine($"From Location: {branchFrom.Name}");
			}
			if (branchTo != null)
			{
				builder.PrintLine($"To Location: {branchTo.Name}");
			}
			// order.User must be non-null, because both ToString and DebtorCode are read from it.
			var user = order.User;
			var customerText = user.ToString();
			var showOrderedBy = _appConfiguration.IsInventory;

			// The inventory app labels the creator as the one who picked up; other apps use the
			// created-by caption.
			var createdBy = showOrderedBy ? AppResource.PickedUpBy : AppResource.CreatedBy;
			builder
				.PrintLine($"Customer: {customerText}")
				.PrintLine($"{createdBy}: {order.CreatedByName}");
			// Only "days" is pluralised when Terms is above 1. For example, 1 prints "1 day" and 0
			// prints "0 day". Hardware is null-checked here, but the checks that follow read it
			// directly.
			if (_settings.CloudSettings.Hardware?.ShowCreditTerm == true)
			{
				var plural = order.Terms > 1 ? "days" : "day";
				builder.PrintLine($"Credit term: {order.Terms} {plural}");
			}

			// The debtor code is printed alone on its line, and a null code gives an empty line.
			if (_settings.CloudSettings.Hardware.ShowDebtorCode)
			{
				builder.PrintLine($"{user.DebtorCode ?? ""}");
			}
			builder.PrintLine();

			// The representative is matched on the order creator's email and their first agent
			// code is taken. No match, no codes or a blank code all print N/A.
			if (_settings.CloudSettings.Hardware.ShowAgentCode)
			{
				var salesman = _userRepository
					.GetRepresentatives(currentSupplier)
					.FirstOrDefault(r => r.Email == order.CreatedByEmail);
				var agentCode = salesman?.AgentCodes?.FirstOrDefault();

				if (string.IsNullOrWhiteSpace(agentCode))
					agentCode = NotApplicable;
				builder
					.PrintLine($"Agent Code: {agentCode}")
					.PrintLine();
			}

			// The contact line is printed even when the billing phone is null, and then shows just
			// "Contact: ".
			if (_settings.CloudSettings.Hardware.ShowBillingAddress)
			{
				var billingAddressString = order.GetBillingAddressString();
				if (string.IsNullOrWhiteSpace(billingAddressString))
					billingAddressString = NotApplicable;
				builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine("Billing Address:")
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
					.PrintLine(billingAddressString)
					.PrintLine($"Contact: {order.BillingAddress?.Phone}")
					.PrintLine();
			}

			// Only the address part of the shipping address is used here; the phone goes on its
			// own contact line.
			if (_settings.CloudSettings.Hardware.ShowShippingAddress)
			{
				var deliveryAddressString = order.ShippingAddress?.ToAddressOnlyString();
				if (string.IsNullOrWhiteSpace(deliveryAddressString))
					deliveryAddressString = NotApplicable;
				builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine("Delivery Address:")
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
					.PrintLine(deliveryAddressString)
					.PrintLine($"Contact: {order.ShippingAddress?.Phone}")
					.PrintLine();
			}

			builder.PrintLine();

			// Line items, totals and remark come before the footer layout, so the footer is always
			// the last thing printed.
			SetInvoicePaymentFormat(order, builder, isFooterVisible: true);
			BuildFooter(builder, order.StatusSlug);
			return builder.GetBytes();
		}

		/// <summary>
		/// Right-aligns the quantity in 4 characters and adds the UOM meta value, or "x" when there
		/// is none. For example, quantity 2 with no meta gives "   2 x", and quantity 12 with "CTN"
		/// gives "  12 CTN".
		/// </summary>
		static string GetQuantityText(decimal quantity, WpLineItemMeta uomMeta)
		{
			return $"{quantity,4} {uomMeta?.Value ?? "x"}";
		}

		/// <summary>
		/// Yields the discount column text. It is empty when printing is off or there are no
		/// discounts. A single percentage discount uses the integrity service's percent text, and a
		/// single unit discount prints its value. Any other case, such as two discounts, prints the
		/// per-unit difference between the before-discount and after-discount prices. For example,
		/// 10.00 before and 8.50 after gives 1.50. That fallback always returns a non-empty string,
		/// so the caller treats the line as discounted even when the difference is zero.
		/// </summary>
		string GetEffectiveDiscountPercentText(WpLineItem lineItem, bool isPrintingDiscount, bool shouldDisplayPricesInclusiveOfTax)
		{
			if (!isPrintingDiscount) return string.Empty;

			var discounts = lineItem.Discounts;
			if (discounts == null) return string.Empty;
			if (!discounts.Any()) return string.Empty;

			if (discounts.Count == 1)
			{
				var singleDiscount = discounts[0];
				var value = singleDiscount.Value;
				var type = singleDiscount.Type ?? "";
				if (type.Equals("percentage", StringComparison.OrdinalIgnoreCase))
				{
					return _productIntegrityService.GetDiscountPercentText(value);
				}
				else if (type.Equals("unit", StringComparison.OrdinalIgnoreCase))
				{
					return value.ToString(ConstantValues.GetNumberFormat(AppType.Rep));
				}
			}

			// Tax-inclusive prices are used when the store displays prices inclusive of tax, so
			// the difference matches the prices printed on the row.
			var unitPriceAfterDiscount = shouldDisplayPricesInclusiveOfTax
				? lineItem.GetTaxInclusiveUnitPriceAfterDiscount()
				: lineItem.UnitPrice;

			var unitPriceBeforeDiscount = shouldDisplayPricesInclusiveOfTax
				? lineItem.GetTaxInclusiveUnitPriceBeforeDiscount()
				: lineItem.GetUnitPriceBeforeDiscount();

			var discountAmount = unitPriceBeforeDiscount - unitPriceAfterDiscount;

			return discountAmount.ToString(ConstantValues.GetNumberFormat(AppType.Rep));
		}

		/// <summary>
		/// Adds up the Value of each discount that ToDiscount converts. Discounts that convert to
		/// null are skipped, and a null or empty list gives 0.
		/// </summary>
		decimal GetSumOfDiscount(IList<WpDiscount> discounts)
		{
			var sum = 0m;
			if (discounts == null) return sum;
			if (!discounts.Any()) return sum;

			foreach (var discount in discounts)
			{
				var discountModel = discount.ToDiscount();
				if (discountModel != null)
				{
					sum += discountModel.Value;
				}
			}

			return sum;
		}

		/// <summary>
		/// Prints a payment receipt. It shows the payer and payment details, then lists each
		/// knocked-off invoice and credit note with its applied amount. When configured, it also
		/// prints the full line items of those documents, followed by the acknowledgement and
		/// printed-by block. Invoice details are looked up in oweDocuments and credit note details
		/// in haveDocument.
		/// </summary>
		public byte[] GetPaymentReceiptFormat(WpOrder order, IEnumerable<DocumentItem> oweDocuments, IEnumerable<DocumentItem> haveDocument)
		{
			var builder = PrintCommandBuilder.NewCommand();
			builder
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine("=================== PAYMENT ====================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine();

			BuildHeader(builder, order.StatusSlug);
			builder.PrintLine($"Payment No: {GetPaymentNumber(order)}");
			if (order.HasExternalDocumentNumber)
			{
				builder.PrintLine($"External Doc. No.: {order.ExternalDocumentNumber}");
            }

            // order.User and its BillingAddress must be non-null, because BuildAddress reads the
            // address fields directly.
            builder
				.PrintLine($"Date: { order.CreatedAt.ToLocalTime().ToString("dd MMM yyyy")}")
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($@"Paid By: {order.User.DebtorCode}")
				.PrintLine($@"{order.User.GetFullName() ?? ""}");
			BuildAddress(builder, order.User.BillingAddress);
			// A credit term code is printed as is. Without one the days count is used, always with
			// "days", for example "Terms: 30 days".
			var terms = !string.IsNullOrEmpty(order.User.CreditTermCode) ? order.User.CreditTermCode : $"Terms: {order.User.CreditTerms} days";
			builder.PrintLine($"Phone: {order.User.Phone}")
				.PrintLine(terms)
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($"Payment Method: {order.PaymentMethodName}")
				.PrintLine($"Payment Amount: {order.CurrencySymbol}{order.PaymentAmount:N2}");

			// The cheque number and date appear only when the method name equals "cheque",
			// ignoring case.
			if (order.PaymentMethodName?.Equals("cheque", StringComparison.OrdinalIgnoreCase) == true)
			{
				builder
					.PrintLine($"Cheque No: {order.ChequeNumber}")
					.PrintLine($"Cheque Date: {order.ChequeDate:dd MMM yyyy}");
			}

			// This flag moves the amounts. When it is off, the applied amount goes at the end of
			// each document line. When it is on, separate Total and Applied lines follow.
			var showTotalsForKnockedOffDocuments = _settings.CloudSettings.Hardware.ShowTotalsForKnockedOffDocuments;
			if (order.KnockedOffInvoiceIds.Any())
			{
				builder
					.PrintLine()
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine($"Payment for {"invoice".ToQuantity(order.KnockedOffInvoiceIds.Count)}:")
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);

				for (int i = 0; i < order.KnockedOffInvoiceIds.Count; i++)
				{
					// Ids and applied amounts are paired by position, so both lists must be kept
					// in the same order.
					var knockedOffInvoiceId = order.KnockedOffInvoiceIds.SafeGet(i);
					var appliedAmount = order.KnockedOffInvoiceAmounts.SafeGet(i);
					var externalDocumentNumber = order.PayingFor?.FirstOrDefault(pf => pf.DocumentNumber == knockedOffInvoiceId)?.ExternalDocumentNumber;

					var knockedOffInvoice = oweDocuments.FirstOrDefault(d => d.DocumentNumber == knockedOffInvoiceId);
					// A document that is not found in oweDocuments, or that has no order, counts
					// as a total of 0.
					var totalAmount = knockedOffInvoice?.Order?.DocumentTotal ?? 0m;

					// With totals off, applied amount 120.5 and symbol "$", this gives " $
					// 120.50". There is a space after the symbol here, unlike the Total and
					// Applied lines.
					var amountText = showTotalsForKnockedOffDocuments
						? string.Empty
						: $" {order.CurrencySymbol} {appliedAmount:N2}";

					// The bracketed local date is added only when the document was found and
					// carries a real date.
					if (knockedOffInvoice != null && knockedOffInvoice.Date != default(DateTime))
					{
						builder.PrintLine($"- {knockedOffInvoiceId} [{knockedOffInvoice.Date.ToLocalTime().ToString("yyyy-MM-dd")}]{amountText}");
					}
					else
					{
						builder.PrintLine($@"- {knockedOffInvoiceId}{amountText}");
					}

					if (!externalDocumentNumber.IsNullOrEmpty())
					{
						builder.PrintLine($@"  {externalDocumentNumber}");
					}

					if (showTotalsForKnockedOffDocuments)
					{
						// Without an attached order there is no document total, so only the
						// applied amount is shown.
						if (knockedOffInvoice?.Order == null)
						{
							builder.PrintLine($"    Applied: {order.CurrencySymbol}{appliedAmount:N2}");
						}
						else
						{
							builder.PrintLine($"    Total: {order.CurrencySymbol}{totalAmount:N2}");
							builder.PrintLine($"    Applied: {order.CurrencySymbol}{appliedAmount:N2}");
						}
					}
				}
			}
			// Credit notes mirror the invoice block, reading their own id and amount lists and the
			// PayingWith entries.
			if (order.KnockedOffCreditNoteIds.Any())
			{
				builder
					.PrintLine()
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
					.PrintLine($"Deduction from {"credit note".ToQuantity(order.KnockedOffCreditNoteIds.Count)}:")
					.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);

				for (int i = 0; i < order.KnockedOffCreditNoteIds.Count; i++)
				{
					var knockedOffCreditNoteId = order.KnockedOffCreditNoteIds.SafeGet(i);
					var appliedAmount = order.KnockedOffCreditNoteAmounts.SafeGet(i);
					var externalDocumentNumber = order.PayingWith?.FirstOrDefault(pw => pw.DocumentNumber == knockedOffCreditNoteId)?.ExternalDocumentNumber;

					var knockedOffCreditNote = haveDocument.FirstOrDefault(d => d.DocumentNumber == knockedOffCreditNoteId);
					var totalAmount = knockedOffCreditNote?.Order?.DocumentTotal ?? 0m;

					var amountText = showTotalsForKnockedOffDocuments
						? string.Empty
						: $" {order.CurrencySymbol} {appliedAmount:N2}";

					if (knockedOffCreditNote != null && knockedOffCreditNote.Date != default(DateTime))
					{
						// Unlike the invoice loop, this date is printed as stored, without
						// conversion to local time.
						builder.PrintLine($"- {knockedOffCreditNoteId} [{knockedOffCreditNote.Date.ToString("yyyy-MM-dd")}]{amountText}");
					}
					else
					{
						builder.PrintLine($"- {knockedOffCreditNoteId}{amountText}");
					}

					if (!externalDocumentNumber.IsNullOrEmpty())
					{
						builder.PrintLine($"  {externalDocumentNumber}");
					}

					if (showTotalsForKnockedOffDocuments)
					{
						if (knockedOffCreditNote?.Order == null)
						{
							builder.PrintLine($"    Applied: {order.CurrencySymbol}{appliedAmount:N2}");
						}
						else
						{
							builder.PrintLine($"    Total: {order.CurrencySymbol}{totalAmount:N2}");
							builder.PrintLine($"    Applied: {order.CurrencySymbol}{appliedAmount:N2}");
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(order.PaymentRemark))
			{
				builder.PrintLine().PrintLine($"Remark: { order.PaymentRemark}", WidthOption.Width48);
			}

			// Every owed document is printed in full. Credit notes are limited to those whose
			// IsNewPayment is false.
			if (_settings.CloudSettings.Hardware.ShowLineItemsForKnockedOffDocuments)
			{
				if (!oweDocuments.IsNullOrEmpty())
				{
					builder.PrintLine().SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold).PrintLine("=================== INVOICES ===================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine().LeftAlign();
					GetKnockedOffDocumentsFormat(builder, documentsItems: oweDocuments.ToList(), knockedOffIds: order.KnockedOffInvoiceIds, knockedOffAmounts: order.KnockedOffInvoiceAmounts, isInvoice: true);
				}
				var knockedOffCreditNotes = haveDocument.Where(i => i.IsNewPayment == false);
				if (!knockedOffCreditNotes.IsNullOrEmpty())
				{
					builder.PrintLine().SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold).PrintLine("================= CREDIT NOTES =================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine().LeftAlign();
					GetKnockedOffDocumentsFormat(builder, documentsItems: knockedOffCreditNotes.ToList(), knockedOffIds: order.KnockedOffCreditNoteIds, knockedOffAmounts: order.KnockedOffCreditNoteAmounts, isInvoice: false);
				}
			}

			// Five fed lines leave room for a signature. The session's current user must be
			// non-null for the printed-by line.
			builder
				.PrintLine()
				.PrintLine("Acknowledged by:")
				.FeedLines(5)
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($@"Printed Date: {DateTime.Now.ToDateAndTimeDisplay()}")
				.PrintLine($@"Printed By: {_session.CurrentUser.GetFullName()}")
				.PrintLine();

			builder
				.PrintLine()

				.CenterAlign()
				.PrintLine("This is a computer generated receipt.")
				.PrintLine("No signature is required.");

			return builder.GetBytes();
		}

		/// <summary>
		/// For each document, finds its position in knockedOffIds to pick the matching applied
		/// amount. A document missing from that list gives index -1, which is passed to SafeGet as
		/// is. Each document prints its number, local date and optional totals, then its line items
		/// with the knocked-off flags, so the outstanding or unapplied line can appear.
		/// </summary>
		void GetKnockedOffDocumentsFormat(PrintCommandBuilder builder, IList<DocumentItem> documentsItems, IList<string> knockedOffIds, IList<decimal> knockedOffAmounts, bool isInvoice)
		{
			var showTotalsForKnockedOffDocuments = _settings.CloudSettings.Hardware.ShowTotalsForKnockedOffDocuments;
			for (int i = 0; i < documentsItems.Count(); i++)
			{
				var doc = documentsItems[i];
				var indexOfKnockedOffDoc = knockedOffIds.IndexOf(doc.DocumentNumber);
				var appliedAmount = knockedOffAmounts.SafeGet(indexOfKnockedOffDoc);
				var currencySymbol = doc.CurrencySymbol;
				if (isInvoice)
					builder.PrintLine($"Invoice No: {doc.DocumentNumber}");
				else
					builder.PrintLine($"Credit Note No: {doc.DocumentNumber}");

				builder.PrintLine($"Date: {doc.Date.ToLocalTime().ToString("dd MMM yyyy")}");

				if (showTotalsForKnockedOffDocuments)
				{
					builder
						.PrintLine($"Total: {currencySymbol}{doc.DocumentTotal:N2}")
						.PrintLine($"Applied: {currencySymbol}{appliedAmount:N2}")
						.PrintLine();
				}
				else
				{
					builder
						.PrintLine();
				}

				// Documents without an order or without line items get only their heading lines
				// and separator.
				if (doc.Order != null && !doc.Order.LineItems.IsNullOrEmpty())
				{
					SetInvoicePaymentFormat(doc.Order, builder, isFooterVisible: true, isKnockedOffDocument: true, isInvoice: isInvoice);
				}

				builder
					.PrintLine()
					.PrintSeparator(WidthOption.Width48);
			}
		}

		static string GetPaymentNumber(WpOrder paymentOrder)
		{
			return paymentOrder.GetPaymentNumber(true);
		}

		/// <summary>
		/// Prints a list of payments between two dates: header, filter values, one row per payment,
		/// subtotals per payment method, the grand total and printed-by lines. A null list returns
		/// the bytes of a fresh builder with nothing added.
		/// </summary>
		public byte[] GetPaymentSummaryFormat(IEnumerable<WpOrder> orders, DateTime startDate, DateTime endDate, string representative, string paymentMethod, string status)
		{
			var builder = PrintCommandBuilder.NewCommand();

			if (orders == null) return builder.GetBytes();
			var total = orders.Sum(r => r.PaymentAmount);

			builder
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine("=============== PAYMENT SUMMARY ================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine();

			BuildHeader(builder);

			builder
				.PrintLine($"Date: {startDate.ToDateDisplay()} - {endDate.ToDateDisplay()}")
				.PrintLine($"Representative: {representative}")
				.PrintLine($"Payment method: {paymentMethod}")
				.PrintLine($"Status: {status}")
				.PrintLine();

			// The payment number column is the longest payment number plus one, with a minimum of
			// 12. The company column takes the rest of 36, and the amount has 12 more. For
			// example, a longest number of 15 characters gives 16 + 20 + 12 = 48.
			var paymentNumberColumnWidth = Math.Max(orders.Select(order => GetPaymentNumber(order).Length).DefaultIfEmpty(0).Max() + 1, 12);
			var companyNameColumnWidth = 36 - paymentNumberColumnWidth;
			builder
				.PrintLine($"Total Records: {orders.Count()}")
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($"{"Payment No".PadRight(paymentNumberColumnWidth).Substring(0, paymentNumberColumnWidth)}{"Company Name".PadRight(companyNameColumnWidth).Substring(0, companyNameColumnWidth)}{"Amount",12}")
				.PrintSeparator(WidthOption.Width48);

			foreach (var record in orders)
			{
				builder.PrintLine($"{GetPaymentNumber(record).PadRight(paymentNumberColumnWidth).Substring(0, paymentNumberColumnWidth)}{record.User.BillingAddress?.CompanyName?.PadRight(companyNameColumnWidth).Substring(0, companyNameColumnWidth)}{$"{record.CurrencySymbol}{record.PaymentAmount:N2}",12}");
			}

			// Groups are sorted by method name. The currency symbol of the first payment is used
			// for every subtotal and for the grand total.
			var ordersGroupByPaymentMethod = orders.GroupBy(i => i.PaymentMethodName ?? DefaultPaymentMethodName).OrderBy(o => o.Key);
			var currency = orders.FirstOrDefault()?.CurrencySymbol;
			builder.PrintSeparator(WidthOption.Width48);
			//make sure uncategorized always in last
			var uncategorizedSum = string.Empty;
			foreach (var group in ordersGroupByPaymentMethod)
			{
				var paymentMethodName = group.Key;
				var paymentMethodSum = group.Sum(i => i.PaymentAmount);
				var paymentMethodDisplayLine = $"{currency}{paymentMethodSum:N2}";
				// Pads the method label so that the label and the amount together fill the width
				// given by Width48's integer value, which right-aligns every subtotal.
				var paymentMethodDisplayLineWidth = (int)WidthOption.Width48 - paymentMethodDisplayLine.Length;
				// The default group is held back and printed after the loop, so it comes last
				// whatever its sort position.
				if (paymentMethodName == DefaultPaymentMethodName)
				{
					uncategorizedSum = $"{(paymentMethodName + ":").PadRight(paymentMethodDisplayLineWidth)}{currency}{paymentMethodSum:N2}";
				}
				else
				{
					builder.PrintLine($"{(paymentMethodName + ":").PadRight(paymentMethodDisplayLineWidth)}{currency}{paymentMethodSum:N2}");
				}
			}
			if (!uncategorizedSum.IsNullOrEmpty())
			{
				builder.PrintLine(uncategorizedSum);
			}

			builder
				.PrintLine()
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine($"Total Collected Payment: {$"{currency}{total:N2}",23}")
				.PrintLine()
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
				.PrintLine($"Printed Date: {DateTime.Now.ToDateAndTimeDisplay()}")
				.PrintLine($"Printed By: {_session.CurrentUser.GetFullName()}")
				;

			return builder.GetBytes();
		}

		/// <summary>
		/// Prints the trip summary frame and, between header and acknowledgement, each checked
		/// section in its sequence order. Each section receives the builder and returns the builder
		/// to continue with.
		/// </summary>
		public byte[] GetTripSummaryFormat(IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems,
			IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, WpUser representative, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection)
		{
			var printDate = DateTime.Now;
			var builder = PrintCommandBuilder.NewCommand();
			builder
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine("================= Trip Summary =================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine();

			BuildHeader(builder);

			builder
				.PrintLine()
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine($"{"Salesman".PadRight(24).Substring(0, 16)}:{representative.GetFullName().PadRight(32).Substring(0, 32)}")
				.PrintLine($"{"Date".PadRight(24).Substring(0, 16)}:{printDate.ToDateDisplay().PadRight(32).Substring(0, 32)}")
				.PrintLine($"{"Time".PadRight(24).Substring(0, 16)}:{printDate.ToTimeDisplay().PadRight(32).Substring(0, 32)}")
				;

			// A null selection is treated as empty, so only the frame is printed.
			tripSummarySelection = tripSummarySelection ?? Enumerable.Empty<TripSummarySelectionItemViewModel>();
			var tripSummaryOutputDictionary = new Dictionary<int, ITripSummaryTemplateOutputMethod>();
			foreach (var itemInSelection in tripSummarySelection)
			{
				if(itemInSelection.IsChecked) 
				{
					var tripSummaryOutput = tripSummaryTemplateOutputFactory.GetTripSummaryTemplateOutputFromName(itemInSelection.TripSummarySelectionLabel);
					if (tripSummaryOutput != null)
					{
						// Keys are the sections' sequence numbers. Two checked labels that map to
						// the same number make Add throw an ArgumentException.
						tripSummaryOutputDictionary.Add(tripSummaryOutput.TripSummaryDocumentSequence, tripSummaryOutput);
					}
				}
			}

			// Sorting by key, rather than by the order of the selection, fixes the section order
			// on paper.
			foreach (var tripSummaryKeyValue in tripSummaryOutputDictionary.OrderBy(i => i.Key))
			{
				builder = tripSummaryKeyValue.Value.ShowReceiptTemplate(documents, vanSalesItems, vanStockItems, currencySymbol, _settings, builder);
			}

			builder
				.PrintLine()
				.PrintLine("Acknowledged by:")
				.FeedLines(5)
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($@"Printed Date: {DateTime.Now.ToDateAndTimeDisplay()}")
				.PrintLine($@"Printed By: {_session.CurrentUser.GetFullName()}")
				.PrintLine();

			builder
				.PrintLine()

				.CenterAlign()
				.PrintLine("This is a computer generated receipt.")
				.PrintLine("No signature is required.");

			return builder.GetBytes();
		}


		/// <summary>
		/// Same frame as the trip summary, but the body is only the van sales return table.
		/// </summary>
		public byte[] GetDriveTripSummaryFormat(IEnumerable<InventoryReportItemGroup> vanSalesReturnItems,
			string currencySymbol, WpUser representative)
		{
			var printDate = DateTime.Now;
			var builder = PrintCommandBuilder.NewCommand();
			builder
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine("================= Trip Summary =================").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None).PrintLine();

			BuildHeader(builder);

			builder
				.PrintLine()
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine($"{"Salesman".PadRight(24).Substring(0, 16)}:{representative.GetFullName().PadRight(32).Substring(0, 32)}")
				.PrintLine($"{"Date".PadRight(24).Substring(0, 16)}:{printDate.ToDateDisplay().PadRight(32).Substring(0, 32)}")
				.PrintLine($"{"Time".PadRight(24).Substring(0, 16)}:{printDate.ToTimeDisplay().PadRight(32).Substring(0, 32)}")
				;

			GenerateVanSalesReturnSummary(vanSalesReturnItems, currencySymbol, builder);


			builder
				.PrintLine()
				.PrintLine("Acknowledged by:")
				.FeedLines(5)
				.PrintSeparator(WidthOption.Width48)
				.PrintLine($@"Printed Date: {DateTime.Now.ToDateAndTimeDisplay()}")
				.PrintLine($@"Printed By: {_session.CurrentUser.GetFullName()}")
				.PrintLine();

			builder
				.PrintLine()

				.CenterAlign()
				.PrintLine("This is a computer generated receipt.")
				.PrintLine("No signature is required.");

			return builder.GetBytes();
		}

		/// <summary>
		/// Prints a four-column table of returned products. Each column's width comes from the
		/// longest value plus padding, with a minimum of 10, and the product column gets what
		/// remains of Width48. A total row in bold follows. For example, when every value is short
		/// each numeric column is 10, and with a width of 48 the product column is 18.
		/// </summary>
		void GenerateVanSalesReturnSummary(IEnumerable<InventoryReportItemGroup> itemGroupToPrint, string currencySymbol,
			PrintCommandBuilder builder)
		{
			builder
				.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine("============ Van Sales Return Summary ==========").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
				.PrintLine();

			var totalAmountWidth = Math.Max(itemGroupToPrint.Select(i => i.TotalSalesAmount.ToString().Length).DefaultIfEmpty(0).Max() + 3, 10);
			var totalQuantityWidth = Math.Max(itemGroupToPrint.Select(i => i.TotalSalesQuantity.ToString().Length).DefaultIfEmpty(0).Max() + 1, 10);
			// ProductBaseUom must be non-null for every group, because its Length is read.
			var baseUomWidth = Math.Max(itemGroupToPrint.Select(i => i.ProductBaseUom.Length).DefaultIfEmpty(0).Max() + 1, 10);
			var productSkuNameWidth = (int)WidthOption.Width48 - totalAmountWidth -
				totalQuantityWidth - baseUomWidth;

			builder
				.PrintLine($"{"Product".PadRight(productSkuNameWidth).Substring(0, productSkuNameWidth)}{"Qty".PadRight(totalQuantityWidth).Substring(0, totalQuantityWidth)}{"UOM".PadRight(baseUomWidth).Substring(0, baseUomWidth)}{"Amount".PadRight(totalAmountWidth).Substring(0, totalAmountWidth)}");

			var totalReturnQuantity = itemGroupToPrint.Sum(i => i.TotalReturnQuantity);
			var totalReturnAmount = itemGroupToPrint.Sum(i => i.TotalReturnAmount);
			// An empty list still prints one row of dashes, so the table never appears without a
			// body.
			if (itemGroupToPrint.IsNullOrEmpty())
			{
				builder
				.PrintLine($"{"-".PadRight(productSkuNameWidth).Substring(0, productSkuNameWidth)}{"-".PadRight(totalQuantityWidth).Substring(0, totalQuantityWidth)}{"-".PadRight(baseUomWidth).Substring(0, baseUomWidth)}{"-".PadRight(totalAmountWidth).Substring(0, totalAmountWidth)}");
			}
			else
			{
				foreach (var itemGroup in itemGroupToPrint)
				{
					var returnedAmountString = $"{currencySymbol}{itemGroup.TotalReturnAmount:N2}";

					builder.PrintLine($"{itemGroup.ProductSkuName.PadRight(productSkuNameWidth).Substring(0, productSkuNameWidth)}{itemGroup.TotalReturnQuantity.ToString().PadRight(totalQuantityWidth).Substring(0, totalQuantityWidth)}{itemGroup.ProductBaseUom.ToString().PadRight(baseUomWidth).Substring(0, baseUomWidth)}{returnedAmountString.PadRight(totalAmountWidth).Substring(0, totalAmountWidth)}");
				}
			}

			var returnedTotalAmount = $"{currencySymbol}{totalReturnAmount:N2}";

			// The total quantity spans both the quantity and UOM columns, because a total across
			// units has no single UOM.
			builder.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
				.PrintLine($"{"Total: ".PadRight(productSkuNameWidth).Substring(0, productSkuNameWidth)}{totalReturnQuantity.ToString().PadRight(totalQuantityWidth + baseUomWidth).Substring(0, totalQuantityWidth + baseUomWidth)}{returnedTotalAmount.PadRight(totalAmountWidth).Substring(0, totalAmountWidth)}").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
				;
		}

		/// <summary>
		/// Prints six address lines, leaving blank lines for empty parts. Postcode and country are
		/// joined and trimmed, so a missing one leaves no stray space. address must be non-null.
		/// </summary>
		private void BuildAddress(PrintCommandBuilder builder, WpAddress address)
		{
			builder
				.PrintLine($@"{address.CompanyName}")
				.PrintLine($@"{address.StreetAddressLine1}")
				.PrintLine($@"{address.StreetAddressLine2}")
				.PrintLine($@"{address.City}")
				.PrintLine($@"{address.State}")
				.PrintLine($@"{address.Postcode + " " + address.Country}".Trim())
				;
		}

		/// <summary>
		/// Prints the chosen header or footer layout, with each "&lt;br&gt;"-separated part on its
		/// own line. Nothing is printed when no layout matches or its content is blank.
		/// </summary>
		void BuildDocumentLayout(PrintCommandBuilder builder, string orderStatusSlug, string sectionType)
		{
			var documentLayout = FindDocumentLayout(orderStatusSlug, sectionType);
			// FixUnicode works on a clone, so the layout held in settings keeps its original
			// content.
			documentLayout = documentLayout == null ? documentLayout : FixUnicode(documentLayout);
			var content = documentLayout?.Content;

			if (string.IsNullOrWhiteSpace(content))
				return;

			var lines = content.Split("<br>").ToList();
			builder.PrintLines(lines);
		}

		/// <summary>
		/// Looks for a layout in four tiers, taking the first match in settings order: matching
		/// status and department, then matching status with no departments, then no statuses with a
		/// matching department, then neither. A user without departments can only match the
		/// department-free tiers. A null status slug, as from BuildHeader with no argument, only
		/// matches layouts whose status list contains null or is empty.
		/// </summary>
		WpCloudDocumentLayout FindDocumentLayout(string orderStatusSlug, string sectionType)
		{
			var layouts = _settings.CloudSettings.Hardware.DocumentLayouts;
			// Only the user's first department takes part in matching.
			var userDepartment = _session.CurrentUser.Departments?.FirstOrDefault();

			if (layouts.IsNullOrEmpty()) return null;

			var matchingLayouts = layouts
				.Where(l => l.SectionType == sectionType &&
					l.OrderStatusSlugs?.Contains(orderStatusSlug) == true &&
					!l.Departments.IsNullOrEmpty() &&
					l.Departments.Any(d => d.Equals(userDepartment))
				);
			if (!matchingLayouts.IsNullOrEmpty())
				return matchingLayouts.FirstOrDefault();

			matchingLayouts = layouts
				.Where(l => l.SectionType == sectionType &&
					l.OrderStatusSlugs?.Contains(orderStatusSlug) == true &&
					l.Departments.IsNullOrEmpty()
				);
			if (!matchingLayouts.IsNullOrEmpty())
				return matchingLayouts.FirstOrDefault();

			matchingLayouts = layouts
				.Where(l => l.SectionType == sectionType &&
					l.OrderStatusSlugs.IsNullOrEmpty() &&
					!l.Departments.IsNullOrEmpty() &&
					l.Departments.Any(d => d.Equals(userDepartment))
				);
			if (!matchingLayouts.IsNullOrEmpty())
				return matchingLayouts.FirstOrDefault();

			matchingLayouts = layouts
				.Where(l => l.SectionType == sectionType &&
					l.OrderStatusSlugs.IsNullOrEmpty() &&
					l.Departments.IsNullOrEmpty()
				);
			if (!matchingLayouts.IsNullOrEmpty())
				return matchingLayouts.FirstOrDefault();

			return null;
		}

		/// <summary>
		/// Returns a deep copy with non-breaking spaces turned into plain spaces. The layout's
		/// Content must be non-null, since Replace is called on it before the caller's blank check.
		/// </summary>
		WpCloudDocumentLayout FixUnicode(WpCloudDocumentLayout documentLayout)
		{
			var newDocumentLayout = documentLayout.DeepClone();

			Dictionary<string, string> replacements = new Dictionary<string, string>();
			replacements.Add("\u00a0", " ");

			foreach (var replacement in replacements)
			{
				newDocumentLayout.Content = newDocumentLayout.Content.Replace(replacement.Key, replacement.Value);
			}

			return newDocumentLayout;
		}

		/// <summary>
		/// The blank line comes before the footer text and separates it from the body.
		/// </summary>
		void BuildFooter(PrintCommandBuilder builder, string orderStatusSlug = null)
		{
			builder.PrintLine();
			BuildDocumentLayout(builder, orderStatusSlug, "footer");
		}

		/// <summary>
		/// The blank line comes after the header text and separates it from the body.
		/// </summary>
		void BuildHeader(PrintCommandBuilder builder, string orderStatusSlug = null)
		{
			BuildDocumentLayout(builder, orderStatusSlug, "header");

			builder.PrintLine();
		}

		/// <summary>
		/// Prints the body and totals of one order. Composite parents are skipped. Each other line
		/// gets name lines, either a wrapped SKU and name or the configured line-1 template, then a
		/// quantity row whose layout depends on the app mode, then remarks, return reason, target
		/// location and serial numbers. When isFooterVisible is set, it prints the rounding
		/// adjustment and total, the outstanding or unapplied amount, the checkout remark and the
		/// UOM summary.
		/// </summary>
		void SetInvoicePaymentFormat(WpOrder order, PrintCommandBuilder builder, bool isFooterVisible = true, bool isKnockedOffDocument = false, bool isInvoice = false)
		{
			var supplier = _session.Supplier;
			var showOrderedBy = _appConfiguration.IsInventory;
			// Any non-empty status slug counts as driver details, turning on the price columns and
			// totals.
			var showDriverDetails = !string.IsNullOrEmpty(order.StatusSlug);
			var getDriverMode = _appConfiguration.IsDrive;
			var showRoundingAdjustment = _settings.CloudSettings.Hardware.ShowDisplayOnlyFiveCentRoundingAdjustments;
			var shouldDisplayPricesInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
			var hasOrderLineItemLine1Format = !string.IsNullOrWhiteSpace(_settings.CloudSettings?.Hardware?.OrderLineItemLine1Format);
			var showOutstandingForKnockedOffDocuments = _settings.CloudSettings.Hardware.ShowDocumentOutstanding;

			var uomSummary = new Dictionary<string, decimal>();

			if (showDriverDetails || getDriverMode)
			{
				var lineItemHeader = string.Format(UnitPriceHeaderTextFormat);
				builder.RightAlign().PrintLine(lineItemHeader).LeftAlign();
			}

			foreach (var lineItem in order.LineItems)
			{
				// Composite parents are left out, while their children are printed as separate
				// lines.
				if (lineItem.IsCompositeParent)
				{
					continue;
				}
				else
				{
					var total = shouldDisplayPricesInclusiveOfTax ? lineItem.GetTaxInclusiveTotalAfterDiscount() : lineItem.Total;
					var unitPriceAfterDiscount = shouldDisplayPricesInclusiveOfTax
						? lineItem.GetTaxInclusiveUnitPriceAfterDiscount()
						: lineItem.UnitPrice;

					var unitPriceBeforeDiscount = shouldDisplayPricesInclusiveOfTax
						? lineItem.GetTaxInclusiveUnitPriceBeforeDiscount()
						: lineItem.GetUnitPriceBeforeDiscount();

					var discountPercentText = GetEffectiveDiscountPercentText(lineItem, IsPrintingDiscount, shouldDisplayPricesInclusiveOfTax);
				
					var itemNameAndSku = lineItem.GetDisplaySku() + "  " + lineItem.GetDisplayName();
					string skuString = lineItem.GetDisplaySku();
					string displayNameString = lineItem.GetDisplayName(); 
					var skuList = new List<string>();
					var displayNameList = new List<string>();
					var mergeSkuAndDisplayName = new List<string>();
					// Wrapping happens only without a template and when both SKU and name are
					// non-empty. Otherwise the merged list stays empty, and without a template no
					// name line is printed.
					if(!string.IsNullOrEmpty(skuString) && !(string.IsNullOrEmpty(displayNameString)) && !hasOrderLineItemLine1Format)
					{
						// The SKU is cut into 6-character pieces and the name into 40-character
						// pieces, then paired line by line. For example, SKU "ABCDEFGH" and a
						// 50-character name give "ABCDEF  " plus name characters 1–40, then "GH
						// " plus characters 41–50.
						skuList = Enumerable.Range(0, skuString.Length / 6).Select(i => skuString.Substring(i * 6, 6)).ToList();
						if(skuString.Length % 6 != 0 )
							skuList.Add(skuString.Substring(skuString.Length / 6 * 6));


						displayNameList = Enumerable.Range(0, displayNameString.Length / 40).Select(i => displayNameString.Substring(i * 40, 40)).ToList();
						if(displayNameString.Length % 40 != 0)
							displayNameList.Add(displayNameString.Substring(displayNameString.Length / 40 * 40));

						for (int i = 0; i < (skuList.Count() < displayNameList.Count() ? (skuList.Count()) : (displayNameList.Count())); i++)
						{
							mergeSkuAndDisplayName.Add($"{skuList[i],-6}" +"  "+ $"{displayNameList[i]}" );
						}

						// Leftover SKU pieces print alone.
						if(skuList.Count() > displayNameList.Count())
						{
							for (int i = displayNameList.Count(); i < skuList.Count(); i++)
							{	
								mergeSkuAndDisplayName.Add(skuList[i]);
							}
						}

						// Leftover name pieces are indented 8 spaces to line up under the name
						// column.
						if(skuList.Count() < displayNameList.Count())
						{
							for(int i = skuList.Count(); i < displayNameList.Count(); i++)
							{
								mergeSkuAndDisplayName.Add($"        " + displayNameList[i]);
							}
						}
					}

					// Fills the {AttributeOptions}, {Barcode}, {ChildIndentation}, {Name} and
					// {Sku} placeholders. A null barcode makes Replace remove its placeholder.
					if (hasOrderLineItemLine1Format)
					{
						var variationSkuSeparator = "-";

						var variationSku = lineItem.GetVariationSku(variationSkuSeparator);
						// The product is found through the session supplier by SKU and variation
						// parts joined with "-". The first comma-separated barcode of the matching
						// variation is used.
						var product = _productRepository.GetProductBySkuOrVariationSku(supplier, variationSku, false);
						var variation = product?.Variations.FirstOrDefault(variation => variation.Sku == variationSku);
						// Ignored attributes are dropped and the rest are humanised as "Name:
						// Option". For example, size "large" becomes "Size: Large".
						var productAttributeOptions = lineItem.GetAttributeOptions()
							.Where(attributeOption => !WpVariationAttribute.AttributesToIgnore.Contains(attributeOption.Name))
							.Select(attributeOption => $"{attributeOption.Name.Humanize()}: {attributeOption.Option.Humanize()}").ToList();
						var attributeOptionsText = string.Join(", ", productAttributeOptions);
						if (string.IsNullOrWhiteSpace(attributeOptionsText) && lineItem.IsGenericProduct())
						{
							var uomText = "UOM: " + lineItem.GetGenericProductUom()?.Humanize();
							attributeOptionsText = uomText;
						}
						if (!string.IsNullOrWhiteSpace(attributeOptionsText))
						{
							// The options are wrapped as " (Size: Large)" so they can follow the
							// name directly in the template.
							attributeOptionsText = " (" + attributeOptionsText + ")";
						}

						var barcode = variation?.Barcode?.Split(',')?.FirstOrDefault();

						var childIndentation = lineItem.IsChild ? "- " : string.Empty;

						itemNameAndSku = _settings.CloudSettings.Hardware.OrderLineItemLine1Format
							.Replace("{AttributeOptions}", attributeOptionsText)
							.Replace("{Barcode}", barcode)
							.Replace("{ChildIndentation}", childIndentation)
							.Replace("{Name}", lineItem.GetDisplayName())
							.Replace("{Sku}", lineItem.GetDisplaySku())
							.RemoveExtraSpaces();
					}

					// Meta must be non-null. The UOM comes from either a "uom" or a "pa_uom"
					// entry.
					var uomMeta = lineItem.Meta.FirstOrDefault(m => m.Key == "uom" || m.Key == "pa_uom");
					var quantityText = GetQuantityText(lineItem.Quantity, uomMeta);

					var quantityDisplay = string.Empty;

					// The inventory app shows ordered and picked-up quantities side by side
					// instead of prices.
					if (showOrderedBy)
					{
						var orderString = $"{AppResource.Order}:";
						var shippedString = $"{AppResource.Pickup}:";
						var quantityShippedText = GetQuantityText(lineItem.TotalShippedQuantity, uomMeta);
						quantityDisplay = string.Format(QuantityShippedTextFormat, orderString, quantityText,
							shippedString, quantityShippedText);
					}
					else if (showDriverDetails || getDriverMode)
					{
						// A discounted line shows the before-discount unit price and a
						// minus-prefixed discount. An undiscounted line shows the after-discount
						// price and leaves the discount column blank.
						var hasNoDiscount = string.IsNullOrEmpty(discountPercentText);
						var unitPriceText = hasNoDiscount ? unitPriceAfterDiscount : unitPriceBeforeDiscount;
						var unitPrice = unitPriceText.ToString(ConstantValues.GetNumberFormat(AppType.Rep));
						var discountText = hasNoDiscount ? string.Empty : "-" + discountPercentText;
						var totalText = total.ToString(ConstantValues.GetNumberFormat(AppType.Rep));

						quantityDisplay = string.Format(UnitPriceTextFormat, quantityText, unitPrice,
							discountText, totalText);
					}

					if (!(hasOrderLineItemLine1Format))
					{
						foreach (var mergeitem in mergeSkuAndDisplayName)
						{
							builder.PrintLine(mergeitem, WidthOption.Width48);
						}
					}                    
					else
					{
						builder.PrintLine(itemNameAndSku, WidthOption.Width48);
					}

                    // When neither branch set a quantity row, this prints an empty line.
                    builder.RightAlign().PrintLine(quantityDisplay ?? "").LeftAlign();
					var lineItemRemark = lineItem.GetLineItemRemark();
					if (!string.IsNullOrWhiteSpace(lineItemRemark))
					{
						builder.PrintLine($" Remark: {lineItemRemark}");
					}
					var lineItemReturnReason = lineItem.GetLineItemReturnReason();
					if (!string.IsNullOrWhiteSpace(lineItemReturnReason))
					{
						builder.PrintLine($" Return reason: {lineItemReturnReason}");
					}
					var lineItemToBranch = lineItem.GetLineItemToLocation();
					if (!string.IsNullOrWhiteSpace(lineItemToBranch))
					{
						var branches = _branchRepository.GetBranches(_session.Supplier);
						// A to-location that does not parse leaves locationId at 0, and the name
						// then comes from any branch with Id 0, or is blank.
						int.TryParse(lineItemToBranch, out int locationId);
						builder.PrintLine($" To location: {branches.FirstOrDefault(x => x.Id == locationId)?.Name }");
					}
					var serialNumbers = lineItem.GetSerialNumbers();
					if (serialNumbers.Any())
					{
						foreach (var serialNumber in serialNumbers)
						{
							builder.PrintLine($" Serial number: {serialNumber}");
						}
					}
					// Quantities are added up per UOM key. A line with an empty key overwrites
					// that entry instead of adding to it. For example, CTN 2 and CTN 3 give CTN 5,
					// but two lines with no UOM, of 4 and then 1, leave 1.
					if (_settings.CloudSettings.Hardware.ShowUOMSummary)
					{
						var uomKey = lineItem.GetGenericProductUom() ?? "";
						if (string.IsNullOrEmpty(uomKey))
						{
							uomKey = lineItem.GetGenericProductAttributeUom() ?? "";
						}

						if (!uomSummary.ContainsKey(uomKey) || string.IsNullOrEmpty(uomKey))
						{
							uomSummary[uomKey] = lineItem.Quantity;
						}
						else
						{
							uomSummary[uomKey] += lineItem.Quantity;
						}
					}
				}
			}

			if (isFooterVisible)
			{
				var total = order.GetTotal();

				// The adjustment is the rounded total minus the exact one. If 10.02 rounds to
				// 10.00, it is -0.02.
				var totalRoundToFiveCents = total.RoundToFiveCents();
				var roundingAdjustmentAmount = totalRoundToFiveCents - total;
				var hasRoundingAdjustment = roundingAdjustmentAmount != 0m;

				// Totals are printed only in price-showing modes and never in the inventory app.
				if ((showDriverDetails || getDriverMode) && !showOrderedBy)
				{
					// The rounded total replaces the exact one only when the setting is on and the
					// adjustment is non-zero. The adjustment itself is printed as a raw decimal,
					// without a currency symbol.
					if (showRoundingAdjustment && hasRoundingAdjustment)
					{
						total = totalRoundToFiveCents;
						builder
							.PrintLine()
							.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
							.PrintLine($"Rounding adjustment {$"{roundingAdjustmentAmount}", 28}")
							.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);
					}
					else
					{
						builder.PrintLine();
					}
					builder
						.PrintSeparator(WidthOption.Width48)
						.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
						.PrintLine($"Total {$"{order.CurrencySymbol}{total:N2}",40}")
						.SetStyles(ESCPOS_NET.Emitters.PrintStyle.None)
						.PrintSeparator(WidthOption.Width48)
						;
				}

				// Both labels and widths add up to 46 characters, the same as "Total " plus 40, so
				// the amounts line up under the total.
				if (showOutstandingForKnockedOffDocuments && isKnockedOffDocument)
				{
					var docType = isInvoice ? "Outstanding" : "Unapplied";
					var amount = isInvoice ? order.Outstanding : order.UnappliedAmount;
					var amountDisplay = isInvoice ?
						$"{$"{order.CurrencySymbol}{amount:N2}",34}" :
						$"{$"{order.CurrencySymbol}{amount:N2}",36}";

					builder.PrintLine($"{docType} {amountDisplay}");
				}

				var remarkCheckoutAddOnValue = _checkoutAddon.GetRemarkCheckoutAddOnValue(order);
				if (!string.IsNullOrWhiteSpace(remarkCheckoutAddOnValue))
				{
					builder
						.PrintLine()
						.PrintLine()
						.PrintLine($"Remark: {remarkCheckoutAddOnValue}")
						;
				}

				// Entries are sorted by UOM key. The first line starts with "Summary: " and later
				// lines with 9 spaces, so the units form one column.
				if (uomSummary.Any())
				{
					int itemCounter = 0;
					foreach (var uomSummaryItem in uomSummary.OrderBy(i => i.Key))
					{
						if (itemCounter == 0)
						{
							builder
								.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
								.PrintLine($"Summary: {uomSummaryItem.Key} x {uomSummaryItem.Value:N2}").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);

							itemCounter++;
						}
						else
						{
							builder
								.SetStyles(ESCPOS_NET.Emitters.PrintStyle.Bold)
								.PrintLine($"         {uomSummaryItem.Key} x {uomSummaryItem.Value:N2}").SetStyles(ESCPOS_NET.Emitters.PrintStyle.None);
						}
					}
				}
			}
		}
	}
}
