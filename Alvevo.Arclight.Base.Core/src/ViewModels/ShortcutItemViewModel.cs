/*
 * A home-screen shortcut entry that holds its label, task type, optional font icon and whether it
 * can be removed. Icon lowercases the task type and looks it up in a static table of glyph
 * strings, with one fixed glyph as the fallback. DeleteShortcutCommand raises OnDeletingShortcut
 * with the item as sender, so the owner that passed the handler does the removal. Members marked
 * JsonIgnore are left out when Newtonsoft.Json serializes the item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	public class ShortcutItemViewModel
	{
		[JsonIgnore]
		public EventHandler OnDeletingShortcut { get; set; }
		/// <summary>
		/// Nullable so a tri-state check binding can hold null; both constructors reset it to
		/// false.
		/// </summary>
		public bool? IsChecked { get; set; } = false;

		public ShortcutItemViewModel(string text, string taskType, bool canBeRemoved, EventHandler onDeletingEvent = null)
		{
			this.Text = text;
			this.TaskType = taskType;
			this.CanBeRemoved = canBeRemoved;
			this.OnDeletingShortcut = onDeletingEvent;
			this.IsVisible = true;
			this.IsChecked = false;
		}
		public ShortcutItemViewModel(string text, string taskType, string fontIcon, bool canBeRemoved, EventHandler onDeletingEvent)
		{
			this.Text = text;
			this.TaskType = taskType;
			this.FontIcon = fontIcon;
			this.CanBeRemoved = canBeRemoved;
			this.OnDeletingShortcut = onDeletingEvent;
			this.IsVisible = true;
			this.IsChecked = false;
		}

		public bool IsVisible { get; set; }
		public string Text { get; set; }
		public string FontIcon { get; set; }
		[JsonIgnore]
		public string Icon
		{
			get
			{
				// A null task type becomes an empty key, which is not in the table, so it gets the
				// fallback glyph.
				var taskType = (this.TaskType ?? "").ToLower();
				if (Icons.ContainsKey(taskType))
				{
					return Icons[taskType];
				}

				return "\uE837";
			}
		}
		public string TaskType { get; }
		public bool CanBeRemoved { get; }
		[JsonIgnore]
		public ICommand DeleteShortcutCommand
		{
			get
			{
				// A new Command is created on each read; it has no can-execute check, so
				// CanBeRemoved doesn't gate it.
				return new Command(() => this.DeleteShortcut());
			}
		}
		void DeleteShortcut()
		{
			// Does nothing when no handler was supplied.
			OnDeletingShortcut?.Invoke(this, null);
		}
		/// <summary>
		/// Built once when the type is first used, so the key taken from AppResource.ShowQr
		/// reflects the resource value at that moment.
		/// </summary>
		private static readonly Dictionary<string, string> Icons = GetIcons();

		private static Dictionary<string, string> GetIcons()
		{
			// Every key is lowercase, including the computed ones, to match the lowercased lookup
			// in Icon.
			return new Dictionary<string, string>
			{
				["check_in"] = "\uE8FC",
				["check_out"] = "\uE8FD",
				["send_attachments"] = "\uE87F",
				["send_notes"] = "\uE8FF",
				["report_stock_availability"] = "\uE86A",
				["report_stock_share_of_shelf"] = "\uE909",
				["take_stock_count"] = "\uE818",
				["collect_payment"] = "\uE854",
				["return"] = "\uE902",
				["take_count_take_order"] = "\uE903",
				[AppResource.ShowQr.ToLower()] = "\uE82F",
				["report_absence"] = "\uE867",

				// B2B menu icons
				["van_sales_report"] = "\uE908",
				["report_stock_share_of_shelf"] = "\uE909",
				["van_transfer_request"] = "\uE906",
				["van_stock_in_task_type"] = "\uE904",
				["van_stock_out"] = "\uE905",
				["approval"] = "\uE8FB",
				["take_order"] = "\uE864",
				["take_count"] = "\uE818",
				["sales_return"] = "\uE902",
				["transfer_request"] = "\uE8FE",
				["MinimumStockHoldingTaskType".ToLower()] = "\uE937",
			};
		}
	}
}
