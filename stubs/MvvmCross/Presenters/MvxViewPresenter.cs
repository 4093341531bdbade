// Stand-in for MvvmCross (not served here): the presenter contract the navigation service shows
// and closes views through, the presentation attribute base, and the hook a view uses to choose
// its presentation per request (IMvxOverridePresentationAttribute).
using System;
using System.Threading.Tasks;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        /// <summary>Shows the view of request.ViewModelInstance; false when it could not be shown.</summary>
        Task<bool> Show(MvxViewModelRequest request);

        /// <summary>Takes the view of the view model away; false when it is not shown.</summary>
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public interface IMvxOverridePresentationAttribute
    {
        /// <summary>The presentation for this request; null: the attribute on the view type (or the default).</summary>
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }
}

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
    }
}
