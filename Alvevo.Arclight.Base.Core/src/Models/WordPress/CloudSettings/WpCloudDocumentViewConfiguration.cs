/*
 * Holds the document view groups and views read from JSON. It hands out the views after dropping,
 * in direct B2C mode, any view whose object type is on an exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Services;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewConfiguration
    {
        [JsonProperty("document_view_groups")] public IList<WpCloudDocumentViewGroup> DocumentViewGroups { get; set; }
        [JsonProperty("document_views")] public List<WpCloudDocumentView> DocumentViewList { get; set; }

        /// <summary>
        /// Returns the stored list itself, not a copy, so both the null-to-empty replacement and
        /// the filtering stay on this object; a second call filters an already filtered list and
        /// gives the same result.
        /// </summary>
        public List<WpCloudDocumentView> GetDocumentViews(IAppConfigurationService appConfig)
        {
            if (DocumentViewList == null) DocumentViewList = new List<WpCloudDocumentView>();

            if (appConfig.IsDirectB2C)
            {
                DocumentViewList = DocumentViewList
                    .Where(i =>
                    {
                        // A null object type becomes an empty string, so such a view is kept
                        // unless the exclusion list holds an empty entry; matching ignores case,
                        // so abc excludes ABC.
                        var objectType = (i.ObjectType ?? "");
                        return !DebugConstant.DummyExcludedObjectTypesInB2C.Any(j => j.Equals(objectType, StringComparison.OrdinalIgnoreCase));
                    })
                .ToList();
            }

            return DocumentViewList;
        }
    }
}
