// Stand-in for Syncfusion.SfCalendar.XForms.SfCalendar (paid, not served here): a ContentView showing the month
// of MoveToDate as a grid of day cells under the day labels; a tap on a day sets SelectedDate and raises
// SelectionChanged; Forward/Backward move one month.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
	public class SelectionChangedEventArgs : EventArgs
	{
		public DateTime? NewValue { get; internal set; }

		public DateTime? OldValue { get; internal set; }
	}

	public class MonthViewSettings : BindableObject
	{
		public Color CurrentMonthBackgroundColor { get; set; } = Color.Default;
		public Color DayHeaderBackgroundColor { get; set; } = Color.Default;
		public Color HeaderBackgroundColor { get; set; } = Color.Default;
		public Color TodayBorderColor { get; set; } = Color.Default;
		public Color TodaySelectionBackgroundColor { get; set; } = Color.Default;
		public Color TodaySelectionTextColor { get; set; } = Color.Default;
		public Color TodayTextColor { get; set; } = Color.Default;
		public string HeaderFontFamily { get; set; }
		public double HeaderFontSize { get; set; } = 14d;
		public string DayHeaderFontFamily { get; set; }
		public double DayHeaderFontSize { get; set; } = 10d;
		public string DayCellFontFamily { get; set; }
		public double DayFontSize { get; set; } = 14d;
	}

	public class SfCalendar : ContentView
	{
		public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectedDateChanged((DateTime?)o, (DateTime?)n));
		public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

		public static readonly BindableProperty MoveToDateProperty = BindableProperty.Create(nameof(MoveToDate), typeof(DateTime), typeof(SfCalendar), DateTime.Today, propertyChanged: (b, o, n) => ((SfCalendar)b).OnMonthChanged((DateTime)o, (DateTime)n));
		public DateTime MoveToDate { get => (DateTime)GetValue(MoveToDateProperty); set => SetValue(MoveToDateProperty, value); }

		public static readonly BindableProperty CustomDayLabelsProperty = BindableProperty.Create(nameof(CustomDayLabels), typeof(IList<string>), typeof(SfCalendar), null, propertyChanged: (b, o, n) => ((SfCalendar)b).OnMonthChanged((IList<string>)o, (IList<string>)n));
		public IList<string> CustomDayLabels { get => (IList<string>)GetValue(CustomDayLabelsProperty); set => SetValue(CustomDayLabelsProperty, value); }

		public static readonly BindableProperty MonthViewSettingsProperty = BindableProperty.Create(nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null, propertyChanged: (b, o, n) => ((SfCalendar)b).OnMonthChanged((MonthViewSettings)o, (MonthViewSettings)n));
		public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }

		public static readonly BindableProperty FirstDayofWeekProperty = BindableProperty.Create(nameof(FirstDayofWeek), typeof(int), typeof(SfCalendar), 0, propertyChanged: (b, o, n) => ((SfCalendar)b).OnMonthChanged((int)o, (int)n));
		public int FirstDayofWeek { get => (int)GetValue(FirstDayofWeekProperty); set => SetValue(FirstDayofWeekProperty, value); }


		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public SfCalendar()
		{
			Draw();
		}

		/// <summary>Shows the next month.</summary>
		public void Forward() => MoveToDate = new DateTime(MoveToDate.Year, MoveToDate.Month, 1).AddMonths(1);

		/// <summary>Shows the previous month.</summary>
		public void Backward() => MoveToDate = new DateTime(MoveToDate.Year, MoveToDate.Month, 1).AddMonths(-1);

		void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue) => Draw();

		/// <summary>The user picked a day: raised for a tap, not for a date set in code.</summary>
		void Select(DateTime date)
		{
			var oldValue = SelectedDate;
			SelectedDate = date;
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { NewValue = date, OldValue = oldValue });
		}

		void OnMonthChanged<T>(T oldValue, T newValue) => Draw();

		/// <summary>
		/// CurrentMonthBackgroundColor, DayHeaderBackgroundColor, HeaderBackgroundColor and
		/// TodayBorderColor are never read here, so those parts keep default colours, unlike
		/// Syncfusion, which paints them. Cells before the first day and after the last day of the
		/// month stay empty rather than showing days of the neighbouring months. The whole grid is
		/// rebuilt on each change.
		/// </summary>
		void Draw()
		{
			var settings = MonthViewSettings ?? new MonthViewSettings();
			var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			for (var c = 0; c < 7; c++)
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			var month = new DateTime(MoveToDate.Year, MoveToDate.Month, 1);
			grid.Children.Add(new Label { Text = month.ToString("MMMM yyyy", CultureInfo.CurrentCulture), FontFamily = settings.HeaderFontFamily, FontSize = settings.HeaderFontSize, HorizontalTextAlignment = TextAlignment.Center }, 0, 7, 0, 1);
			var firstDay = ((FirstDayofWeek % 7) + 7) % 7;
			for (var c = 0; c < 7; c++)
			{
				var day = (DayOfWeek)((firstDay + c) % 7);
				var text = CustomDayLabels != null && CustomDayLabels.Count == 7 ? CustomDayLabels[(int)day] : CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day);
				grid.Children.Add(new Label { Text = text, FontFamily = settings.DayHeaderFontFamily, FontSize = settings.DayHeaderFontSize, HorizontalTextAlignment = TextAlignment.Center }, c, 1);
			}
			var offset = ((int)month.DayOfWeek - firstDay + 7) % 7;
			for (var d = 0; d < DateTime.DaysInMonth(month.Year, month.Month); d++)
			{
				var date = month.AddDays(d);
				var cell = offset + d;
				var selected = SelectedDate.HasValue && SelectedDate.Value.Date == date;
				var label = new Label
				{
					Text = date.Day.ToString(CultureInfo.CurrentCulture),
					FontFamily = settings.DayCellFontFamily,
					FontSize = settings.DayFontSize,
					HorizontalTextAlignment = TextAlignment.Center,
					FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None,
					TextColor = date == DateTime.Today ? (selected ? settings.TodaySelectionTextColor : settings.TodayTextColor) : Color.Default,
					BackgroundColor = selected && date == DateTime.Today ? settings.TodaySelectionBackgroundColor : Color.Default
				};
				var tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => Select(date);
				label.GestureRecognizers.Add(tap);
				grid.Children.Add(label, cell % 7, 2 + cell / 7);
			}
			Content = grid;
		}
	}
}
