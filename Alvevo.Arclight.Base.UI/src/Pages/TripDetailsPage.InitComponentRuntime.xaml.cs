/*
 * Loads the trip details page's XAML at runtime and supplies small static accessors that read or
 * write single members of a TripDetailsViewModel for the page's bindings. __InitComponentRuntime
 * builds the visual tree first and only then fills the This field, so the field is unset before
 * that call. Each getter returns a (value, found) tuple: the view model's current value with true,
 * or the default tuple when the view model is null. Setters write back only when the view model
 * exists. GetBindingSourceN methods hand the view model itself to the binding, and a nested loader
 * class creates the popup's template content.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
#nullable enable
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Pages.Popup.Templates;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
namespace Alvevo.Arclight.Base.UI.Pages
{
  public partial class TripDetailsPage : BaseContentPage<TripDetailsViewModel>
  {
    /// <summary>
    /// LoadFromXaml has to run before FindByName, because the element named "This" can only be
    /// found once the XAML has built the page's elements and name scope.
    /// </summary>
    private void __InitComponentRuntime ()
    {
      Extensions.LoadFromXaml (this, typeof (TripDetailsPage));
      this.This = this.FindByName<BaseContentPage<TripDetailsViewModel>> ("This");
    }
    /// <summary>
    /// Used by all the getters below. A non-null model with Title "Trip 4" gives ("Trip 4", true).
    /// A null model gives (null, false), so the false flag separates "no source" from a real null
    /// title.
    /// </summary>
    static ValueTuple<string,bool> GetTitle1(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<string,bool> (s.Title, true);
      return new ValueTuple<string,bool> ();
    }
    /// <summary>
    /// Returns the view model unchanged, typed as object, as the source for the matching binding.
    /// Each numbered variant does the same for a different binding.
    /// </summary>
    static object GetBindingSource1(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// With a null model the result is (false, false). The second item is what tells a hidden
    /// button apart from an absent view model.
    /// </summary>
    static ValueTuple<bool,bool> GetIsMenuButtonVisible(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.IsMenuButtonVisible, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource2(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// IsMenuVisible is read through a cast to BaseViewModel, so the value comes from the base
    /// type's member, not from anything TripDetailsViewModel declares.
    /// </summary>
    static ValueTuple<bool,bool> GetIsMenuVisible(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (((BaseViewModel) s).IsMenuVisible, true);
      return new ValueTuple<bool,bool> ();
    }
    /// <summary>
    /// Write-back half of the IsMenuVisible binding. With a null model the value is dropped without
    /// an error, so a UI change made before a view model is attached is lost.
    /// </summary>
    static void SetIsMenuVisible(TripDetailsViewModel e, bool i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        ((BaseViewModel) s).IsMenuVisible = i;
        return;
      }
    }
    static object GetBindingSource3(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// Hands the base view model's ShowMenuCommand to the binding. A null model yields (null,
    /// false), which leaves the target with no command instead of failing.
    /// </summary>
    static ValueTuple<ICommand,bool> GetShowMenuCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (((BaseViewModel) s).ShowMenuCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }
    static object GetBindingSource4(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<bool,bool> GetIsPopupVisible(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (((BaseViewModel) s).IsPopupVisible, true);
      return new ValueTuple<bool,bool> ();
    }
    /// <summary>
    /// Same write-back rule as SetIsMenuVisible: popup visibility reaches BaseViewModel only when
    /// the model is non-null.
    /// </summary>
    static void SetIsPopupVisible(TripDetailsViewModel e, bool i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        ((BaseViewModel) s).IsPopupVisible = i;
        return;
      }
    }
    static object GetBindingSource5(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// Reads the same Title as GetTitle1. Each binding gets its own accessor, so two places showing
    /// the title need two identical getters.
    /// </summary>
    static ValueTuple<string,bool> GetTitle2(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<string,bool> (s.Title, true);
      return new ValueTuple<string,bool> ();
    }
    static object GetBindingSource6(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<ICommand,bool> GetEditCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (s.EditCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }
    static object GetBindingSource7(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<ICommand,bool> GetCancelCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (s.CancelCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }
    static object GetBindingSource8(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<bool,bool> GetIsUploaded(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.IsUploaded, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource9(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<string,bool> GetPersonName(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<string,bool> (s.PersonName, true);
      return new ValueTuple<string,bool> ();
    }
    /// <summary>
    /// Stores edited text into PersonName only when a view model is present. Otherwise the call
    /// returns without changing anything.
    /// </summary>
    static void SetPersonName(TripDetailsViewModel e, string i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        s.PersonName = i;
        return;
      }
    }
    static object GetBindingSource10(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<string,bool> GetPersonIdString(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<string,bool> (s.PersonIdString, true);
      return new ValueTuple<string,bool> ();
    }
    /// <summary>
    /// PersonIdString is written back as a string exactly as received. This accessor does no
    /// parsing or validation.
    /// </summary>
    static void SetPersonIdString(TripDetailsViewModel e, string i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        s.PersonIdString = i;
        return;
      }
    }
    static object GetBindingSource11(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<string,bool> GetStatusString(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<string,bool> (s.StatusString, true);
      return new ValueTuple<string,bool> ();
    }
    static object GetBindingSource12(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// With a null model the value is default(DateTime), i.e. DateTime.MinValue, paired with false.
    /// Consumers should check the flag before showing the date.
    /// </summary>
    static ValueTuple<DateTime,bool> GetDate(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<DateTime,bool> (s.Date, true);
      return new ValueTuple<DateTime,bool> ();
    }
    /// <summary>
    /// Pushes a picked date into the view model's Date. Like every setter here, it ignores a null
    /// model.
    /// </summary>
    static void SetDate(TripDetailsViewModel e, DateTime i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        s.Date = i;
        return;
      }
    }
    static object GetBindingSource13(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// CanEdit is read by four separate getters, GetCanEdit1 to GetCanEdit4. Each backs a different
    /// binding that enables or shows an edit-related control.
    /// </summary>
    static ValueTuple<bool,bool> GetCanEdit1(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.CanEdit, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource14(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<ICommand,bool> GetGoToTripDocumentScanCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (s.GoToTripDocumentScanCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }
    static object GetBindingSource15(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<bool,bool> GetCanEdit2(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.CanEdit, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource16(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// Returns the view model's collection reference itself. Items added to or removed from it are
    /// seen by the bound list without the getter being called again.
    /// </summary>
    static ValueTuple<ObservableCollection<TripDocumentItemViewModel>,bool> GetOrderList(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ObservableCollection<TripDocumentItemViewModel>,bool> (s.OrderList, true);
      return new ValueTuple<ObservableCollection<TripDocumentItemViewModel>,bool> ();
    }
    /// <summary>
    /// Replaces the whole OrderList on the view model. The old collection is no longer the one
    /// exposed through this accessor.
    /// </summary>
    static void SetOrderList(TripDetailsViewModel e, ObservableCollection<TripDocumentItemViewModel> i)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
      {
        s.OrderList = i;
        return;
      }
    }
    static object GetBindingSource17(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<bool,bool> GetCanEdit3(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.CanEdit, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource18(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<ICommand,bool> GetAddDocumentCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (s.AddDocumentCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }
    static object GetBindingSource19(TripDetailsViewModel e)
    {
      return (object) e;
    }
    static ValueTuple<bool,bool> GetCanEdit4(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<bool,bool> (s.CanEdit, true);
      return new ValueTuple<bool,bool> ();
    }
    static object GetBindingSource20(TripDetailsViewModel e)
    {
      return (object) e;
    }
    /// <summary>
    /// Supplies SaveOrPublishCommand. A null model leaves the target's command empty (null, false).
    /// </summary>
    static ValueTuple<ICommand,bool> GetSaveOrPublishCommand(TripDetailsViewModel e)
    {
      TripDetailsViewModel s = e;
      if ((object) e != null)
        return new ValueTuple<ICommand,bool> (s.SaveOrPublishCommand, true);
      return new ValueTuple<ICommand,bool> ();
    }

    static object GetBindingSource21(TripDetailsViewModel e)
    {
      return (object) e;
    }
#nullable disable
    /// <summary>
    /// Points at the page's root element as found by name. It stays null until
    /// __InitComponentRuntime has run.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private BaseContentPage<TripDetailsViewModel> This;

    /// <summary>
    /// Creates the popup's content when asked. Every LoadDataTemplate call builds a new
    /// GeneralPopupTemplate, records its source position in the page's XAML for visual diagnostics,
    /// and gives it a fresh NameScope. That keeps names declared inside the template apart from the
    /// page's names and from other instances.
    /// </summary>
    private sealed class PopupTemplateLoader
    {
      internal object[] parentValues;
      internal TripDetailsPage root;

      internal object LoadDataTemplate ()
      {
        GeneralPopupTemplate template;
        VisualDiagnostics.RegisterSourceInfo (template = new GeneralPopupTemplate (), new Uri ("Pages/TripDetailsPage.xaml" + ";assembly=" + "Alvevo.Arclight.Base.UI", UriKind.RelativeOrAbsolute), 37, 14);
        NameScope scope = new NameScope ();
        NameScope.SetNameScope (template, scope);
        return template;
      }
    }

    private sealed partial class ItemTemplateLoader
    {
      internal object[] parentValues;
      internal TripDetailsPage root;
    }
  }
}
