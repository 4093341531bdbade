/*
 * Reads the navigation stack of the application's current main page and turns each page into a
 * pair of its type name and its binding context's type name. ToString formats these pairs as a
 * numbered list, one page per line.
 */
using Alvevo.Arclight.Base.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Services
{
    public class NavigationStackService : INavigationStackInfo
    {
        public IList<KeyValuePair<string, string>> GetNavigationStack()
        {
            // Every page on the stack needs a non-null BindingContext, because GetType is called
            // on it.
            return Application.Current.MainPage.Navigation.NavigationStack.Select(x => new KeyValuePair<string, string>(x.GetType().Name, x.BindingContext.GetType().Name)).ToList();
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            var pageNavigationStack = GetNavigationStack();

            for (int i = 0; i < pageNavigationStack.Count(); i++)
            {
                var navigationStack = pageNavigationStack[i];

                var pageName = navigationStack.Key;
                var viewModelName = navigationStack.Value;
                // Numbering starts at 1, so the first page is written as three spaces, "1.", the
                // page type name and the view model type name in parentheses, then a newline.
                var navigationNumber = i + 1;

                var appendText = $"   {navigationNumber}. {pageName} ({viewModelName})\n";
                stringBuilder.Append(appendText);
            }

            return stringBuilder.ToString();
        }
    }
}
