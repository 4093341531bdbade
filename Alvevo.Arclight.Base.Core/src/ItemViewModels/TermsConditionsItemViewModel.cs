/*
 * Holds one terms-and-conditions section as a list of content item view models and keeps a
 * section-level checkbox in step with them in both directions. Checking or unchecking the section
 * pushes the value down to the items through UpdateSelectAllContents. Each item's IsSelected
 * change calls UpdateCheckStateAndUi, which pulls the section flag back from IsAllSelected.
 * ToWpCloudPdfTemplateSectionWithSelectedItems turns the current state back into a section model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class TermsConditionsItemViewModel : BaseItemViewModel
	{
		private string _sectionTitle;
		private bool _isFirstRun;
		private WpCloudPdfTemplateSection _section;
		private ObservableCollection<TermsConditionsContentItemViewModel> _sectionContents = new ObservableCollection<TermsConditionsContentItemViewModel>();
		private bool _isSectionSelected;

		public TermsConditionsItemViewModel(WpCloudPdfTemplateSection section, IList<WpCloudPdfTemplateSectionContent> selectedContents)
		{
			SectionTitle = section.Title;
			Section = section;
			IsFirstRun = true;
			PopulateContentItems(section.Contents, selectedContents);
		}

		public string SectionTitle
		{
			get => _sectionTitle;
			set
			{
				if (string.Equals(_sectionTitle, value))
					return;
				_sectionTitle = value;
				RaisePropertyChanged(() => SectionTitle);
			}
		}

		public bool IsFirstRun
		{
			get => _isFirstRun;
			set
			{
				if (_isFirstRun == value)
					return;
				_isFirstRun = value;
				RaisePropertyChanged(() => IsFirstRun);
			}
		}

		public WpCloudPdfTemplateSection Section
		{
			get => _section;
			set
			{
				if (Equals(_section, value))
					return;
				_section = value;
				RaisePropertyChanged(() => Section);
			}
		}

		public ObservableCollection<TermsConditionsContentItemViewModel> SectionContents
		{
			get => _sectionContents;
			set
			{
				if (Equals(SectionContents, value))
					return;
				_sectionContents = value;
				RaisePropertyChanged(() => SelectedContentsCount);
				RaisePropertyChanged(() => SelectedAndOverrideContentsCount);
				RaisePropertyChanged(() => SectionContentsCount);
				RaisePropertyChanged(() => IsAllSelected);
				RaisePropertyChanged(() => SectionContents);
			}
		}

		public int SelectedContentsCount => SectionContents.Count(s => s.IsSelected);
		
		/// <summary>
		/// Counts items that are either checked, or pre-selected but unchecked. For three items
		/// (selected), (pre-selected and unselected) and (neither), this gives 2, while
		/// SelectedContentsCount gives 1.
		/// </summary>
		public int SelectedAndOverrideContentsCount => SectionContents.Count(s => s.IsSelected || s.IsOverride);
		
		public int SectionContentsCount => SectionContents.Count();

		/// <summary>
		/// All returns true on an empty collection, so a section with no contents reports as fully
		/// selected.
		/// </summary>
		public bool IsAllSelected => SectionContents.All(c => c.IsSelected);

		public bool IsSectionSelected
		{
			get => _isSectionSelected;
			set
			{
				if (_isSectionSelected == value)
					return;
				_isSectionSelected = value;
				RaisePropertyChanged(() => IsSectionSelected);
			}
		}

		public void PopulateContentItems(IList<WpCloudPdfTemplateSectionContent> contents, IList<WpCloudPdfTemplateSectionContent> selectedContents)
		{SectionContents = 
			contents.Select(c => new TermsConditionsContentItemViewModel(this, 
				selectedContents.FirstOrDefault(s => s.Content == c.Content), c)).ToObservableCollection();

			// This is set before the handler below is registered, so the initial sync does not
			// push a value down to the items.
			IsSectionSelected = IsAllSelected;

			this.OnChanged(this, () => IsSectionSelected, () =>
			{
				UpdateSelectAllContents();
			}, true);
		}

		public void UpdateSelectAllContents()
		{
			// Runs when the section is checked, or when it is unchecked while every item is still
			// checked. If the section flag turns false because a single item was unchecked, not
			// all items are selected, so the remaining items stay as they are.
			if (IsAllSelected && !IsSectionSelected || IsSectionSelected)
			{
				var b = IsSectionSelected;
				foreach (var content in SectionContents)
					content.IsSelected = b;
			}
		}

		public void UpdateCheckStateAndUi(bool updateAll = true)
		{
			RaisePropertyChanged(() => SectionContents);
			RaisePropertyChanged(() => IsAllSelected);
			RaisePropertyChanged(() => SelectedContentsCount);
			// The section flag is derived from the items here. One unchecked item makes it false
			// without clearing the others.
			IsSectionSelected = IsAllSelected;
		}

		public WpCloudPdfTemplateSection ToWpCloudPdfTemplateSectionWithSelectedItems()
		{
			var list = new List<WpCloudPdfTemplateSectionContent>();
			foreach (var content in SectionContents)
			{
				// Pre-selected items that are now unchecked are kept with IsSelected false, so the
				// output records the override. Items that are neither selected nor pre-selected
				// are dropped.
				if (content.IsSelected || content.IsOverride)
					list.Add(new WpCloudPdfTemplateSectionContent()
					{
						Content = content.Content,
						Conditions = content.Conditions,
						IsPreSelected = content.IsPreSelected,
						IsSelected = content.IsSelected
					});
			}

			return new WpCloudPdfTemplateSection()
			{
				Title = SectionTitle,
				Contents = list
			};
		}
	}
}
