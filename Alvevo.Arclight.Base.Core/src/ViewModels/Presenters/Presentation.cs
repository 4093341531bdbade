/*
 * Defines two shared MvvmCross bundles. In each, the only entry uses the field's own name as the
 * key and null as the value, so the key's presence is all that a bundle carries.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;
using MvvmCross.Base;
using MvvmCross;
using Alvevo.Arclight.Base.Core.ViewModels.Results;

namespace Alvevo.Arclight.Base.Core.ViewModels.Presenters
{
    public static class Presentation
    {
        public static readonly IMvxBundle ClearNavigationStack = new MvxBundle (new Dictionary <string, string> ()
        {
            { nameof (ClearNavigationStack), null}
        });
        public static readonly IMvxBundle Tab = new MvxBundle(new Dictionary<string, string>()
        {
            { nameof (Tab), null}
        });
    }
}
