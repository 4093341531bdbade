/*
 * Declares phone number validation and normalization keyed by a region code. The supported regions
 * are exposed both as RegionInfo objects and as code strings.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IPhoneValidationService
    {
        IList<RegionInfo> SupportedRegions { get; }

        IList<string> SupportedRegionCodes { get; }

        bool IsValidForRegion(string phoneNumber, string regionCode);

        string Normalize(string phoneNumber, string regionCode);

        bool IsPossibleForRegion(string phoneNumber, string regionCode);
    }
}
