/*
 * Supplies a view model for an item list screen, with a fixed title and an initialization step
 * that does no work.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Resources;


namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ItemListViewModel : BaseViewModel
    {
        #region Constructors
        public ItemListViewModel()
        {                   
        }
        #endregion

        #region Properties
        public override string Title => "Item List";
        #endregion

        #region Methods
        /// <summary>
        /// Completes the asynchronous call.
        /// </summary>
        /// <returns>The asynchronous call.</returns>
        public override Task Initialize()
        {
            // An already-finished task lets callers await Initialize without delay; nothing gets
            // loaded here.
            return Task.CompletedTask;
        }
        #endregion
    }
}
