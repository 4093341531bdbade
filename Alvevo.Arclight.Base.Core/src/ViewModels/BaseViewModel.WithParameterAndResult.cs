/*
 * Gives view models opened with a navigation parameter a bindable InitialParameter that Prepare
 * fills. The parameter survives state saving because it is written as JSON into the bundle under
 * the "InitialParameter" key and read back on reload. The second class adds a result type to the
 * same parameter handling. It also reports whether the catalog must be downloaded explicitly,
 * reading settings and session again on every access.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public abstract partial class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        TParameter initialParameter;
        public TParameter InitialParameter
        {
            get => initialParameter;
            set
            {
                // Equal values return early, so handing over the same parameter again raises no
                // PropertyChanged.
                if (Equals(initialParameter, value))
                    return;
                initialParameter = value;
                RaisePropertyChanged(() => InitialParameter);
            }
        }

        public virtual void Prepare(TParameter parameter)
        {
            InitialParameter = parameter;
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            // A null parameter is written as the JSON text null, which deserializes back to the
            // default value on reload.
            bundle.Data["InitialParameter"] = JsonConvert.SerializeObject(InitialParameter);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            // A missing key, or JSON that doesn't fit TParameter, ends in the catch and leaves
            // InitialParameter as it was before the reload.
            try
            {
                var jsonParameter = state.Data["InitialParameter"];
                InitialParameter = JsonConvert.DeserializeObject<TParameter>(jsonParameter);
            }
            catch
            {
                // ignored
            }
        }
    }

    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModel, IMvxViewModel<TParameter, TResult>
    {
        TParameter initialParameter;
        public virtual TParameter InitialParameter
        {
            get => initialParameter;
            set
            {
                if (Equals(initialParameter, value))
                    return;
                initialParameter = value;
                RaisePropertyChanged(() => InitialParameter);
            }
        }

        public virtual void Prepare(TParameter parameter)
        {
            InitialParameter = parameter;
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            bundle.Data["InitialParameter"] = JsonConvert.SerializeObject(InitialParameter);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            try
            {
                var jsonParameter = state.Data["InitialParameter"];
                InitialParameter = JsonConvert.DeserializeObject<TParameter>(jsonParameter);
            }
            catch
            {
                // ignored
            }
        }

        public bool IsCatalogExplicitDownloadRequired {
            get {
                return GetIsCatalogExplicitDownloadRequired();
            }
        }
        bool GetIsCatalogExplicitDownloadRequired() {
            // Any null link in this chain gives null, and the comparison with true below treats
            // null like false.
            var isExplicitDownload = Settings?.CloudSettings?.Site?.TradeAgreement?.MobileExplicitDownload;
            // Example: MobileExplicitDownload true and IsTradeAgreementDownloaded false gives
            // true; once the session reports the download, the result becomes false.
            if (isExplicitDownload == true && !Session.IsTradeAgreementDownloaded) {
                return true;
            }
            return false;
        }

    }
}
