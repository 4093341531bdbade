/*
 * Builds the failure handlers on first use and caches them. It asks TypeUtil for the types that
 * implement IOrderFailureHandler and constructs each one through the MvvmCross IoC provider, which
 * fills in their constructor dependencies. Later GetHandlers calls return the same list.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.SharedLibrary.Utils;
using MvvmCross;
using MvvmCross.IoC;

namespace Alvevo.Arclight.Base.Core.Services.Handlers
{
    public class OrderFailureHandlerFactory : IOrderFailureHandlerFactory
    {
        private IList<IOrderFailureHandler> _orderFailureHandlers;

        private IList<IOrderFailureHandler> OrderFailureHandlers => _orderFailureHandlers ?? (_orderFailureHandlers = GetAllOrderFailureHandlers());

        private IList<IOrderFailureHandler> GetAllOrderFailureHandlers()
        {
            return TypeUtil.GetImplementationTypes<IOrderFailureHandler>().Select(t => (IOrderFailureHandler)Mvx.IoCProvider.IoCConstruct(t)).ToList();
        }

        public IList<IOrderFailureHandler> GetHandlers()
        {
            return OrderFailureHandlers;
        }
    }
}
