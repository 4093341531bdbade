/*
 * Builds terms-and-conditions selections for an order PDF from the template sections in the cloud
 * ordering settings. GetFullSelectedTermConditionsContents keeps a content item in two cases: it
 * matches an item in a preselected template by its Content text, or one of its conditions applies
 * to the customer and to the ordered products or their ancestor categories. It returns a new
 * template holding only the sections that kept content. The content objects are the settings' own
 * instances, so their IsSelected and IsPreSelected flags are changed in place.
 * FilterOnlySelectedTermConditionsContents reduces any template to its selected contents.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.Services {
    public class TermsConditionsService : ITermsConditionsService {
        private readonly ISettingsService _settings;

        public TermsConditionsService(ISettingsService settings) {
            _settings = settings;
        }

        public WpCloudPdfTemplate GetFullSelectedTermConditionsContents(WpCloudPdfTemplate preselectedTemplate, int? customerUserId, IList<WpProduct> productsList) {

            var allTemplateSections = _settings.CloudSettings.Ordering.PdfTemplate?.Sections;

            // Returns null when there are no products, no template sections or no customer id.
            if (productsList.IsNullOrEmpty()
                || allTemplateSections.IsNullOrEmpty()
                || !customerUserId.HasValue)
                return null;

            var productIds = productsList.Select(i => i.Id).Distinct().ToList();

            List<int> categoryAncestorIds = new List<int>();

            foreach (WpProduct product in productsList) {
                // Each product's CategoryAncestorIds must be non-null, because AddRange throws on
                // null.
                categoryAncestorIds.AddRange(product.CategoryAncestorIds);
            }
            
            List<int> productCatIds = categoryAncestorIds.Distinct().ToList();

            WpCloudPdfTemplate selectedPdfTemplate = new WpCloudPdfTemplate();

            var selectedSections = new List<WpCloudPdfTemplateSection>();

            foreach (var selectedSection in allTemplateSections) {
                var sectionContents = new List<WpCloudPdfTemplateSectionContent>();

                foreach (var content in selectedSection.Contents) {
                    
                    // The preselected template is searched across all of its sections, and the
                    // first item with equal Content text wins. A null template or null sections
                    // yield null, which falls through to the condition check.
                    var preselectedContent = 
                        preselectedTemplate?.Sections
                            ?.SelectMany(s => s.Contents)
                            ?.FirstOrDefault(c => c.Content == content.Content);
                    
                    if (preselectedContent != null) {
                        // The flags are copied even when they are false, so preselected content is
                        // kept in the section whether or not it is selected.
                        content.IsSelected = preselectedContent.IsSelected;
                        content.IsPreSelected = preselectedContent.IsPreSelected;
                        sectionContents.Add(content);
                    }
                    else if (!content.Conditions.IsNullOrEmpty()) {

                        foreach (var condition in content.Conditions) {
                            //Only check conditions for the given customer
                            if ((!condition.UserIds.IsNullOrEmpty() && condition.UserIds.Contains((int)customerUserId)) || (condition.UserIds.IsNullOrEmpty())) {

                                // "product_categories" conditions are matched against ancestor
                                // category ids, and any other filter group is matched against
                                // product ids. Example: filter ids [12] and a product with
                                // ancestors [5, 12] match.
                                if (condition.ProductFilterGroup == "product_categories") {
                                    if (!productCatIds.Any(i => condition.ProductFilterGroupIds.Contains(i)))
                                        continue;

                                    content.IsSelected = true;
                                    content.IsPreSelected = true;
                                    sectionContents.Add(content);
                                    // The break stops at the first matching condition, so the
                                    // content is added only once. Content with no matching
                                    // condition is dropped.
                                    break;
                                }
                                else {
                                    if (productIds.Any(i => condition.ProductFilterGroupIds.Contains(i))) {
                                        content.IsSelected = true;
                                        content.IsPreSelected = true;
                                        sectionContents.Add(content);
                                        break; // important
                                    }
                                }
                            }
                        }
                    }
                }

                // Sections that kept no content are left out. Sections is always assigned, though
                // it may be an empty list.
                if (!sectionContents.IsNullOrEmpty())
                    selectedSections.Add(new WpCloudPdfTemplateSection {
                        Title = selectedSection.Title,
                        Contents = sectionContents
                    });
            }
            selectedPdfTemplate.Sections = selectedSections;

            return selectedPdfTemplate;
        }

        public WpCloudPdfTemplate FilterOnlySelectedTermConditionsContents(WpCloudPdfTemplate pdfTemplate) {

            // A null template is returned as null.
            if (pdfTemplate == null)
                return pdfTemplate;

            var selectedPdfTemplate = new WpCloudPdfTemplate();
            var selectedSections = new List<WpCloudPdfTemplateSection>();

            // pdfTemplate.Sections and every section's Contents must be non-null.
            foreach (var section in pdfTemplate.Sections) {

                var sectionContents = section.Contents.Where(c => c.IsSelected).ToList();

                if (!sectionContents.IsNullOrEmpty())
                    selectedSections.Add(new WpCloudPdfTemplateSection {
                        Title = section.Title,
                        Contents = sectionContents
                    });
            }

            // When no section keeps selected content, Sections is not assigned here, unlike in
            // GetFullSelectedTermConditionsContents.
            if (!selectedSections.IsNullOrEmpty())
                selectedPdfTemplate.Sections = selectedSections;

            return selectedPdfTemplate;
        }

      
    }
}
