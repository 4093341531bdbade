/*
 * Wraps one content entry of a terms-and-conditions section for a checkbox list. It pairs the
 * template text and conditions with selected and pre-selected flags taken from a matching saved
 * entry. Each change to IsSelected calls back into the owning section view model, so the section's
 * counts and its section-level checkbox follow.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class TermsConditionsContentItemViewModel : BaseItemViewModel
	{
		private TermsConditionsItemViewModel _parent;
		private bool _isSelected;
		private bool _isPreSelected;
		private string _content;
		private IList<WpCloudPdfTemplateSectionContentConditions> _conditions;

		public TermsConditionsContentItemViewModel(TermsConditionsItemViewModel parent,
			WpCloudPdfTemplateSectionContent selectedContent, WpCloudPdfTemplateSectionContent content)
		{
			Parent = parent;
			Content = content.Content;
			Conditions = content.Conditions;
			// A null selectedContent means no saved entry matched, so both flags start false.
			IsSelected = selectedContent?.IsSelected ?? false;
			IsPreSelected = selectedContent?.IsPreSelected ?? false;

			// The callback captures the constructor's parent argument, not the Parent property, so
			// assigning Parent later does not redirect it.
			this.OnChanged(this, () => IsSelected, () =>
			{
				parent.UpdateCheckStateAndUi(true);
			}, true);
		}

		public TermsConditionsItemViewModel Parent
		{
			get => _parent;
			set
			{
				if (Equals(_parent, value))
					return;
				_parent = value;
				RaisePropertyChanged(() => Parent);
			}
		}

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				if (_isSelected == value)
					return;
				_isSelected = value;
				RaisePropertyChanged(() => IsOverride);
				RaisePropertyChanged(() => IsSelected);
			}
		}

		public bool IsPreSelected
		{
			get => _isPreSelected;
			set
			{
				if (_isPreSelected == value)
					return;
				_isPreSelected = value;
				RaisePropertyChanged(() => IsOverride);
				RaisePropertyChanged(() => IsPreSelected);
			}
		}

		/// <summary>
		/// True only when the item was pre-selected and is now unchecked. For example, pre-selected
		/// true and selected false gives true. An item that was not pre-selected is never an
		/// override.
		/// </summary>
		public bool IsOverride => IsPreSelected && IsPreSelected != IsSelected;

		public string Content
		{
			get => _content;
			set
			{
				if (string.Equals(_content, value))
					return;
				_content = value;
				RaisePropertyChanged(() => DisplayContent);
				RaisePropertyChanged(() => Content);
			}
		}

		public IList<WpCloudPdfTemplateSectionContentConditions> Conditions
		{
			get => _conditions;
			set
			{
				if (Equals(Conditions, value))
					return;
				_conditions = value;
				RaisePropertyChanged(() => Conditions);
			}
		}

		/// <summary>
		/// Recomputed from Content on every read, which is why the Content setter raises a change
		/// for it.
		/// </summary>
		public string DisplayContent => StringUtil.RemoveHtmlAndNewlineAndDecode(Content);
	}
}
