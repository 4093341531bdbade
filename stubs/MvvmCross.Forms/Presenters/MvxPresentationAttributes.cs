// Stand-in for MvvmCross.Forms (not served here): the page presentation attributes the pages carry
// or return from IMvxOverridePresentationAttribute - content page (wrapped in a NavigationPage, no
// history, animated, modal) and tabbed page.
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum MvxModalPresentationStyle
    {
        /// <summary>Not modal: pushed on the navigation stack.</summary>
        None,
        FullScreen,
    }

    public enum TabbedPosition
    {
        Tab,
    }

    public abstract class MvxPagePresentationAttribute : MvxBasePresentationAttribute
    {
        /// <summary>Shown inside a NavigationPage (pushed on the one shown, or a new one as root).</summary>
        public bool WrapInNavigationPage { get; set; } = true;

        /// <summary>Replaces every page shown: back cannot return to them.</summary>
        public bool NoHistory { get; set; }

        public bool Animated { get; set; } = true;
    }

    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxContentPagePresentationAttribute()
        {
        }

        /// <summary>Shown modally (over the pages shown), in a NavigationPage of its own when wrapInNavigationPage.</summary>
        public MvxContentPagePresentationAttribute(MvxModalPresentationStyle modalPresentationStyle, bool wrapInNavigationPage)
        {
            ModalPresentationStyle = modalPresentationStyle;
            WrapInNavigationPage = wrapInNavigationPage;
        }

        public MvxModalPresentationStyle ModalPresentationStyle { get; set; }
    }

    public class MvxTabbedPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxTabbedPagePresentationAttribute(TabbedPosition position = TabbedPosition.Tab)
        {
            Position = position;
            WrapInNavigationPage = false;
        }

        public TabbedPosition Position { get; set; }
    }
}
