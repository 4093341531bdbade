/*
 * Gathers fixed values shared across the app. These are log marker strings, key names for
 * search-text, tab-index, auto-navigation and diagnostics presets, and a set of Dummy-prefixed
 * feature flags, delays and default values. Public members can be read from other assemblies,
 * while internal ones stay within this one. The preset keys are plain strings, so every reader and
 * writer of a preset must use the same constant.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core
{
    public static class DebugConstant
    {
        /// <summary>
        /// Marker text written around API calls; internal, so only code in this assembly can use
        /// it.
        /// </summary>
        internal const string BeforeInvokingApi = "BEFORE INVOKING API";
        internal const string AfterInvokingApi = "AFTER INVOKING API";

        /// <summary>
        /// A suffix that starts with the at sign, so it can be appended directly to a local part to
        /// form an address.
        /// </summary>
        public const string PlaceHolderEmailDomainEnding = "@placeholder.example";
        /// <summary>
        /// Each Is… key is separate from its value key, for example IsSearchTextPreset beside
        /// SearchTextPreset, so a flag and its value are stored under two different names.
        /// </summary>
        public const string SearchTextPreset = "SearchTextPreset";
        public const string IsSearchTextPreset = "IsSearchTextPreset";
        public const string IsAutoNavigate = "IsAutoNavigate";
        public const string AutoNavigateSubdomain = "AutoNavigateSubdomain";
        public const string TabIndexPreset = "TabIndexPreset";
        public const string IsTabIndexPreset = "IsTabIndexPreset";
        public const string IsDiagnosticsEnabled = "IsDiagnosticsEnabled";

        public const bool DummyIsUsingNewHistoryTemplate = true;
        internal const string DummyNewHomePageUserName = "demo.user+homepage@placeholder.example";
        internal const bool DummyIsCappedAtSupportedForB2C = false;
        internal const string DummyPhoneForChangingPhoneNumber = "60100000000";
        internal const string DummySupportPhoneForB2C = "60100000000";
        /// <summary>
        /// The count is fixed at 10.
        /// </summary>
        internal const int DebugViewModelCount = 10;
        internal const bool DebugEnforceFilter = true;
        /// <summary>
        /// 2000 milliseconds is a two-second wait.
        /// </summary>
        internal const int DummyDelayBeforeCheckingCouponStatusInMilliseconds = 2000;
        /// <summary>
        /// 61 seconds is one minute plus one second.
        /// </summary>
        internal const int DummyIntervalResendOtpInSeconds = 61;
        public const bool DummyCanEditQuantityInSubmissionCart = true;
        internal const bool DummyAutoClickSendVerificationAfterRegistrationForB2C = false;
        internal const string DummyDefaultCreateUserRole = "consumer";
        /// <summary>
        /// Declared static readonly rather than const because arrays cannot be constants; only the
        /// reference is fixed, so the single shared WpRole element can still be changed by any
        /// caller in this assembly.
        /// </summary>
        internal static readonly WpRole[] DummyConsumerRoles = new[] { new WpRole { Id = "consumer", Name = "Consumer" } };
        internal const bool DummyCanSeeCurrentUser = true;
        internal const bool DummyCanSelectCustomerInSupplierHomePageForB2B = false;
        internal const bool DummyCanSelectCustomerInSupplierHomePageForB2C = false;
        internal const bool DummyIsPushNotificationVisibleInSupplierHomePageForB2C = false;
        internal const bool DummyNotEnoughStock = true;
        internal const bool DummyHasManufactureTask = true;
        internal const bool DummyIsOverflowVisibleInSubmissionB2C = false;
        internal const bool DummyMustShowSelectOutletInB2B = false;
        internal const bool DummyMustHideExpiryDate = true;
        internal const bool DummyMustHaveUniquePhone = true;
        public const bool DummyIsEmailVisibleInUpgradePremium = false;
        internal const bool DummyIsStockItemAssemblySupportMultiFinishGood = false;
        internal const bool DummyIsSupportingGuidedByJobOrder = false;
        public const bool DummyIsSupportingManufactureBottomTab = false;
        /// <summary>
        /// A public readonly array whose contents remain writable; a change made by any caller is
        /// seen by every other caller, because they all share the same instance.
        /// </summary>
        public static readonly string[] DummyExcludedObjectTypesInB2C = new[] { "redemption" };
        public static readonly string[] DummyRolesForSubUser = new string[] { "customer" };
        internal const bool DummyInventoryRequestIsVisible = false;
        internal const bool DummyStockItemAssemblyAttachmentIsVisible = false;
    }
}
