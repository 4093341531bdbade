// Stand-in for MvvmCross (not served here): IMvxBundle / MvxBundle (string key-value state and
// presentation values) and MvxViewModelRequest (what the navigation service hands the presenter).
using System;
using System.Collections.Generic;

namespace MvvmCross.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            PresentationValues = presentationBundle?.Data;
        }

        public Type ViewModelType { get; }

        /// <summary>Hints for the presenter (e.g. a "ClearNavigationStack" key); null when none were given.</summary>
        public IDictionary<string, string> PresentationValues { get; set; }

        /// <summary>The view model built for this request (set by the navigation service).</summary>
        public IMvxViewModel ViewModelInstance { get; set; }
    }
}
