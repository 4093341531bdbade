/*
 * Parses a pickup order note back into a store name and an optional pickup time. The note must
 * start with "Pickup". Its second line is the store name, and any later lines are joined with
 * spaces into one date string. That string is tried first against a fixed invariant-culture
 * pattern and then against the localized order date format.
 */
using System;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class PickupSummary
    {
        public const string NotePickup = "Pickup";

        public string StoreName { get; set; }

        public DateTime? PickupDateTime { get; set; }

        /// <summary>
        /// Never returns null. An empty note or one without the prefix yields an empty summary, and
        /// a date that fails both patterns leaves PickupDateTime null. Example: the lines prefix,
        /// store, date, time give StoreName from the second line and the date string "date time",
        /// joined by one space.
        /// </summary>
        public static PickupSummary GetPickupFromPickupOrderNote(string note)
        {
            var pickupSummary = new PickupSummary();

            if (!string.IsNullOrEmpty(note) && note.StartsWith(NotePickup))
            {
                // Splits on "\n" alone, so any other characters, including "\r", stay part of each
                // line.
                string[] lines = note.Split(new[] {"\n"}, StringSplitOptions.None);

                var dateString = string.Empty;
                for (int i = 0; i < lines.Length; i++)
                {
                    // The first element is the prefix line and carries no data.
                    if (i == 0)
                    {
                        continue;
                    }

                    switch (i)
                    {
                        case 1:
                            pickupSummary.StoreName = lines[i];
                            break;
                        case 2:
                            dateString = lines[i];
                            break;
                        // The third and later elements are appended with a single space between
                        // them.
                        default:
                            dateString += $" {lines[i]}";
                            break;
                    }
                }

                if (!string.IsNullOrWhiteSpace(dateString))
                {
                    var dateFormat = "dd/MM/yy hh:mm tt";
                    // Fallback pattern from resources, also parsed with the invariant culture
                    // rather than the current one.
                    var defaultDateFormat = AppResource.OrderDateFormat;
                    var parsed = false;
                    DateTime pickupDateTime = default;
                    if (!parsed)
                    {
                        parsed = DateTime.TryParseExact(dateString, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out pickupDateTime);
                    }

                    if (!parsed)
                    {
                        parsed = DateTime.TryParseExact(dateString, defaultDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out pickupDateTime);
                    }

                    // On failure the default DateTime from TryParseExact is dropped instead of
                    // being stored.
                    if (parsed)
                    {
                        pickupSummary.PickupDateTime = pickupDateTime;
                    }
                }
            }

            return pickupSummary;
        }
    }
}
