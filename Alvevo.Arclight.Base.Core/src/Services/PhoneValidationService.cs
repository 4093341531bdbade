/*
 * Wraps the PhoneNumbers library (libphonenumber) to check, and to format in E.164, phone numbers
 * parsed against a region code. The library instance and both supported-region lists are created
 * on first use and cached in fields. Every parsing method returns a fallback value instead of
 * throwing on blank or unparseable input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhoneNumbers;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PhoneValidationService : IPhoneValidationService
    {
        private PhoneNumberUtil _phoneNumberUtil;
        private IList<RegionInfo> _supportedRegions;
        private IList<string> _supportedRegionCodes;

        private PhoneNumberUtil PhoneNumberUtil
        {
            get
            {
                if (this._phoneNumberUtil == null)
                {
                    // The shared library instance is fetched only on first access. A value given
                    // to the setter is used instead.
                    this._phoneNumberUtil = PhoneNumberUtil.GetInstance();
                }

                return _phoneNumberUtil;
            }
            set => _phoneNumberUtil = value;
        }

        public IList<RegionInfo> SupportedRegions
        {
            get
            {
                if (_supportedRegions == null)
                {
                    this._supportedRegions = this.GetSupportedRegions();
                }

                return this._supportedRegions;
            }
        }

        public IList<string> SupportedRegionCodes
        {
            get
            {
                if (this._supportedRegionCodes == null)
                {
                    // These are the raw region codes reported by the library, unsorted, including
                    // any that GetSupportedRegions drops.
                    this._supportedRegionCodes = this.PhoneNumberUtil.GetSupportedRegions().ToList();
                }

                return this._supportedRegionCodes;
            }
        }

        private IList<RegionInfo> GetSupportedRegions()
        {
            var regions = this.PhoneNumberUtil.GetSupportedRegions();
            var supportedRegions = new List<RegionInfo>();

            foreach (var region in regions)
            {
                try
                {
                    // A library region code that .NET cannot turn into a RegionInfo throws
                    // ArgumentException and is skipped. So this list can be shorter than
                    // SupportedRegionCodes.
                    supportedRegions.Add(new RegionInfo(region));
                }
                catch (ArgumentException)
                {
                }
            }

            return supportedRegions.OrderBy(region => region.TwoLetterISORegionName).ToList();
        }

        public bool IsValidForRegion(string phoneNumber, string regionCode)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(regionCode))
            {
                return false;
            }

            try
            {
                // The region code is used to read numbers written without a leading plus sign.
                // Validation is then checked against that same region.
                var number = this.PhoneNumberUtil.Parse(phoneNumber, regionCode);
                return this.PhoneNumberUtil.IsValidNumberForRegion(number, regionCode);
            }
            catch (NumberParseException)
            {
                return false;
            }
        }

        public bool IsPossibleForRegion(string phoneNumber, string regionCode)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(regionCode))
            {
                return false;
            }

            try
            {
                var number = this.PhoneNumberUtil.Parse(phoneNumber, regionCode);
                // Unlike IsValidForRegion, the region is used only for parsing. IsPossibleNumber
                // checks whether the number is plausible, not whether it is valid for that region.
                return this.PhoneNumberUtil.IsPossibleNumber(number);
            }
            catch (NumberParseException)
            {
                return false;
            }
        }

        public string Normalize(string phoneNumber, string regionCode)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(regionCode))
            {
                return string.Empty;
            }

            try
            {
                var number = this.PhoneNumberUtil.Parse(phoneNumber, regionCode);
                return this.PhoneNumberUtil.Format(number, PhoneNumberFormat.E164);
            }
            catch (NumberParseException)
            {
                // On a parse failure the caller gets the original text back unchanged, but blank
                // input gives an empty string.
                return phoneNumber;
            }
        }

        public static bool IsValidPhone(string phoneNumber)
        {
            // Only the trimmed length is checked, and null counts as empty. For example, "  12345
            // " trims to 5 characters and is rejected.
            phoneNumber = (phoneNumber ?? "").Trim();
            return phoneNumber.Length >= 7;
        }

        /// <summary>
        /// Makes one normalize call and one validate call on a fixed sample and discards both
        /// results. This creates the cached library instance and runs a parse before real input
        /// arrives.
        /// </summary>
        internal static void InitializeDefaultRegionCode(IPhoneValidationService PhoneValidation)
        {
            // Initialize default region code.
            PhoneValidation.Normalize("0123456789", "MY");
            PhoneValidation.IsValidForRegion("0123456789", "MY");
        }
    }
}
