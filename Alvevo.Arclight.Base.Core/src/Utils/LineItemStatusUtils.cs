/*
 * Parses a status string into a LineItemStatus. Null or empty input gives Default; otherwise
 * hyphens become spaces so that Humanizer's DehumanizeTo can match the text against enum member
 * names.
 */
using System;
using System.Text.RegularExpressions;
using Alvevo.Arclight.Base.Core.Enums;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class LineItemStatusUtils
    {
        public static LineItemStatus DehumanizeStatus(string statusString)
        {
            if(string.IsNullOrEmpty(statusString))
            {
                return LineItemStatus.Default;
            }

            return Regex.Replace(statusString, "-", " ").DehumanizeTo<LineItemStatus>();
        }
    }
}
