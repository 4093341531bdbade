/*
 * Keeps named shopping carts for each supplier in a concurrent in-memory cache backed by the local
 * database service. Almost every public method follows the same pattern: load the cart with
 * GetCartFromLocalDatabase, change it, then write it back with SaveCartIntoLocalDatabase, which
 * updates the cache and then upserts the record. Line items, package children, customer,
 * addresses, branch ids and custom fields all live on the Cart object, and totals are sums over
 * line item methods. Carts are scoped by the session's supplier subdomain, so _session.Supplier
 * must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Utils;
using DynamicData;
using LiteDB;
using Force.DeepCloner;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class CartService : ICartService
    {
        protected readonly IDatabaseService _database;
        protected readonly IPaymentMethodFactory _paymentMethodFactory;
        protected readonly ISessionService _session;
        protected readonly IProductIntegrityService _productIntegrity;
        protected readonly IProductRepository _productRepository;
        protected readonly IStockCountService _stockCount;
        protected readonly ITaxService _tax;
        protected readonly IOrderIntegrityService _orderIntegrity;
        protected readonly IFeeService _feeService;
        protected readonly IBranchRepository _branchRepository;
        protected readonly IUserRepository _userRepository;
        protected readonly IAppConfigurationService _appConfiguration;
        protected readonly ITermsConditionsService _termConditionsService;
        protected readonly ITradeAgreementService _tradeAgreement;
        protected readonly IRewardService _reward;
        protected readonly ISettingsService _settings;
        protected readonly IInvoicePaymentService _invoicePayment;
        protected readonly ILineItemDiscountService _lineItemDiscountService;
        protected readonly IProductManagerService _productManagerService;
        protected readonly ITaskRepository _taskRepository;
        protected readonly ILocationService _location;
        protected readonly ITradeAgreementV2Service _tradeAgreementV2Service;
        protected readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        /// <summary>
        /// Cache of carts keyed by GetInMemoryCartKey, such as "shop_MainCart" for subdomain "shop"
        /// and cart "MainCart". It is read and written by GetCartFromLocalDatabase and
        /// SaveCartIntoLocalDatabase, and emptied only by ClearInMemoryCart.
        /// </summary>
        private readonly IDictionary<string, Cart> _inMemoryCarts = new System.Collections.Concurrent.ConcurrentDictionary<string, Cart>();

        public CartService(IDatabaseService database, IPaymentMethodFactory paymentMethodFactory, ISessionService session,
            IProductIntegrityService productIntegrityService, IProductRepository productRepository,
            IStockCountService stockCount, ITaxService tax, IOrderIntegrityService orderIntegrity, IFeeService feeService, 
            IBranchRepository branchRepository, IUserRepository userRepository, IAppConfigurationService appConfiguration, 
            ITradeAgreementService tradeAgreement, ITermsConditionsService termConditionsService, IRewardService reward, ISettingsService settings,
            IInvoicePaymentService invoicePayment, ILineItemDiscountService lineItemDiscountService, IProductManagerService productManagerService,
            ITaskRepository taskRepository, ILocationService location, ITradeAgreementV2Service tradeAgreementV2Service,
            ILineItemPriceExecutor lineItemPriceExecutor)
        {
            _database = database;
            _paymentMethodFactory = paymentMethodFactory;
            _session = session;
            _productIntegrity = productIntegrityService;
            _productRepository = productRepository;
            _stockCount = stockCount;
            _tax = tax;
            _orderIntegrity = orderIntegrity;
            _feeService = feeService;
            _branchRepository = branchRepository;
            _userRepository = userRepository;
            _appConfiguration = appConfiguration;
            _tradeAgreement = tradeAgreement;
            _termConditionsService = termConditionsService;
            _reward = reward;
            _settings = settings;
            _invoicePayment = invoicePayment;
            _lineItemDiscountService = lineItemDiscountService;
            _productManagerService = productManagerService;
            _taskRepository = taskRepository;

            ShouldPreventSavingCartToDatabase = false;
            _location = location;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            _lineItemPriceExecutor = lineItemPriceExecutor;
        }

        #region Badges
        /// <summary>
        /// Formats a quantity for a badge. For example, 0 gives an empty string, 999 gives "999",
        /// 1000 gives "999+", and 2.5 gives "2.5" through decimal.ToString in the current culture.
        /// </summary>
        public string GetCartBadgeItemQuantity(decimal cartQuantity)
        {
            if (cartQuantity == decimal.Zero)
            {
                return string.Empty;
            }
            if (cartQuantity > 999)
            {
                return "999+";
            }
            return cartQuantity.ToString();
        }
        #endregion

        public bool ShouldPreventSavingCartToDatabase { get; set; }

        public decimal GetCartTotal(string cartName)
        {
            return GetCartFromLocalDatabase(cartName).Items.Sum(l => l.GetTotal());
        }
        
        public decimal GetCartTotalRedeemPoints(string cartName)
        {
            return GetCartFromLocalDatabase(cartName).Items.Sum(l => l.GetTotalRedeemPoints());
        }

        /// <summary>
        /// Adds each line's tax to its total before summing. For example, lines of 10 + 1 tax and 5
        /// + 0.5 tax give 16.5.
        /// </summary>
        public decimal GetCartTaxInclusiveTotal(string cartName)
        {
            return GetCartFromLocalDatabase(cartName).Items.Sum(l => l.GetTotal() + l.GetTotalTax());
        }

        public CartInformation GetCartInformation(string cartName, bool isInclusiveOfTax)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            // Sums line quantities, so two lines with quantities 3 and 2 give 5, while
            // TotalLineItem gives 2.
            var totalLineItemQuantity = cart.Items.Sum(l => l.Quantity);
            var totalLineItem = cart.Items.Count();

            var cartInformation = new CartInformation
            {
                TotalLineItemQuantity = totalLineItemQuantity,
                TotalLineItem = totalLineItem
            };

            return cartInformation;
        }

        #region "Add to Cart"
        /// <summary>
        /// Appends the item as a new line without merging it, then saves. The return value is true
        /// whenever no exception is thrown.
        /// </summary>
        public bool AddToCart(CartLineItem item, string cartName)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            var cart = GetCartFromLocalDatabase(cartName);
            
            // Stamps each package child with the parent's Id. UpdateCartItems relies on this
            // PackageParentId to find and replace the child later.
            if (item.IsParent)
            {
                (item.PackageChildren ?? new List<CartLineItem>()).ForEach(child => child.PackageParentId = item.Id);
            }

            cart.Items.Add(item);
            SaveCartIntoLocalDatabase(cart, true);
            return true;
        }

        /// <summary>
        /// Appends every item as given, with no merging and no linking of package children, in a
        /// single save.
        /// </summary>
        public void AddToCart(IList<CartLineItem> items, string cartName)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            var cart = GetCartFromLocalDatabase(cartName);
            cart.Items.AddRange(items);
            SaveCartIntoLocalDatabase(cart, true);
        }

        public void AddOrMergeToCart(CartLineItem item, string cartName)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            var cart = GetCartFromLocalDatabase(cartName);
            // Package parents are never merged. They go through AddToCart, which reloads the cart
            // itself.
            if (item.IsParent)
            {
                AddToCart(item, cartName);
                return;
            }

            var items = cart.Items;
            // A line matches when it has the same product and attribute option, and either has no
            // batches or one with the item's batch number, and either has no serial numbers or
            // shares one with the item.
            var existing = items
                .FirstOrDefault(i => i.ProductId == item.ProductId
                && i.ProductSelectedAttributeOption == item.ProductSelectedAttributeOption
                && (i.Batches.IsNullOrEmpty() || i.Batches.Any(b=> b.BatchNumber == item.BatchNumber))
                && (i.SerialNumbers.IsNullOrEmpty() || i.SerialNumbers.Intersect(item.SerialNumbers).Any())
                ); 

            if (existing == null)
            {
                cart.Items.Add(item);
            }
            else
            {
                // Merging adds the quantities on the line already in the cart, so an existing 2
                // plus an incoming 3 gives 5. The item's other fields are discarded.
                existing.Quantity += item.Quantity;
                var indexOfProduct = items.IndexOf(existing);
                if (indexOfProduct != -1)
                {
                    items[indexOfProduct] = existing;
                }
                cart.Items = items;
            }

            SaveCartIntoLocalDatabase(cart, true);
        }
        #endregion

        #region "Update Cart"
        /// <summary>
        /// A null item returns false without loading the cart.
        /// </summary>
        public bool UpdateCartItem(CartLineItem item, string cartName)
        {
            if (item == null) return false;
            return UpdateCartItems(new CartLineItem[] { item }, cartName);
        }

        /// <summary>
        /// Null entries are dropped. An empty or all-null input returns false and saves nothing.
        /// </summary>
        public bool UpdateCartItems(CartLineItem[] items, string cartName)
        {
            if (items == null) items = new CartLineItem[] { };
            items = items.Where(i => i != null).ToArray();
            if (!items.Any()) return false;

            var cart = GetCartFromLocalDatabase(cartName);

            var cartItems = cart.Items;

            var hasUpdate = false;
            foreach (var item in items)
            {
                // Top-level lines are matched by Id, and the whole line object is replaced by the
                // incoming one rather than having its fields merged.
                var cartItem = cartItems.FirstOrDefault(i => i.Id == item.Id);
                if (cartItem != null)
                {
                    var indexOfCart = cartItems.IndexOf(cartItem);
                    
                    if (indexOfCart >= 0)
                    {
                        cartItems[indexOfCart] = item;
                        hasUpdate = true;
                    }

                    continue;
                }

                // An item not found at the top level is looked up among its parent's
                // PackageChildren, using the PackageParentId set by AddToCart.
                if (item.PackageParentId != null)
                {
                    var packageParent = cartItems.FirstOrDefault(i => i.Id == item.PackageParentId);
                    var packageChildren = packageParent?.PackageChildren;
                    var packageChild = packageChildren?.FirstOrDefault(i => i.Id == item.Id);
                    if (packageChild != null)
                    {
                        var childIndex = packageChildren.IndexOf(packageChild);
                        if (childIndex != -1)
                        {
                            packageChildren[childIndex] = item;
                            hasUpdate = true;
                        }
                    }
                    if (packageParent != null)
                    {
                        packageParent.PackageChildren = packageChildren;
                    }
                }
            }

            // Nothing is saved when no line or child matched.
            if (!hasUpdate) return false;

            cart.Items = cartItems;
            return SaveCartIntoLocalDatabase(cart, true);
        }
        #endregion

        /// <summary>
        /// Overwrites the whole item list while keeping the customer, addresses, branches and other
        /// cart fields.
        /// </summary>
        public void ReplaceCartItems(IList<CartLineItem> items, string cartName)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            var cart = GetCartFromLocalDatabase(cartName);
            cart.Items = items;
            SaveCartIntoLocalDatabase(cart, true);
        }

        #region "Remove from Cart, Clear Cart"
        public void RemoveFromCart(CartLineItem item, string cartName)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            RemoveFromCart(item.Id, cartName);
        }

        /// <summary>
        /// Only top-level lines are searched, so a package child id removes nothing. An unknown id
        /// leaves the cart unsaved.
        /// </summary>
        public void RemoveFromCart(string cartItemId, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            var existing = cart.Items.FirstOrDefault(i => i.Id == cartItemId);
            if (existing != null)
            {
                cart.Items.Remove(existing);
                SaveCartIntoLocalDatabase(cart, true);
            }
        }
        #endregion

        #region GetProducts
        public IEnumerable<CartLineItem> GetCartItems(string cartName)
        {
            return GetCartFromLocalDatabase(cartName).Items ?? new List<CartLineItem>();
        }
        #endregion

        public void ClearCartItems(string cartName)
        {
            ClearCartItems(cartName, false);
        }

        /// <summary>
        /// Empties the items and sets redeemed points to zero. Customer, addresses and custom
        /// fields are kept, and checkout add-ons are replaced with an empty set only when
        /// isClearingCheckoutAddon is true.
        /// </summary>
        public void ClearCartItems(string cartName, bool isClearingCheckoutAddon)
        {
            ShouldPreventSavingCartToDatabase = false;

            var cart = GetCartFromLocalDatabase(cartName);
            // clear products
            cart.Items.Clear();
            // clear points redeemed
            cart.PointsRedeemed = 0;
            if (isClearingCheckoutAddon)
            {
                cart.CheckoutAddOns = new Dictionary<string, WpCheckoutAddOn>();
            }
            SaveCartIntoLocalDatabase(cart, true);
        }

        #region "Reset cart"
        /// <summary>
        /// With retainCustomerAndBranch the cart is rebuilt keeping its branches and customer.
        /// Otherwise a blank cart with only the name gets its order status set by SetOrderStatus
        /// and is saved.
        /// </summary>
        public void ResetCart(string cartName, bool retainCustomerAndBranch = true)
        {
            ShouldPreventSavingCartToDatabase = false;

            if (retainCustomerAndBranch)
            {
                ResetCartRetainCustomerAndLocation(cartName);
                return;
            }

            var cart = GetNewCart(cartName);

            SetOrderStatus(cart);

            SaveCartIntoLocalDatabase(cart, true);
        }

        private void ResetCartRetainCustomerAndLocation(string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);

            var customer = cart.Customer;

            // The local names are swapped relative to the properties they read, but each branch id
            // is copied unchanged into the same property of the new cart.
            var cartFromBranchId = cart.ToBranchId;
            var cartDestinationLocationType = cart.DestinationLocationType;
            var cartToBranch = cart.FromBranchId;

            var newCart = new Cart
            {
                CartName = cartName,
                ToBranchId = cartFromBranchId,
                FromBranchId = cartToBranch,
                DestinationLocationType = cartDestinationLocationType
            };

            // The stripped cart is saved first, so UpdateCartCustomer loads it and sees no current
            // customer. If the old customer was null and no branch is missing, it returns without
            // changes.
            SaveCartIntoLocalDatabase(newCart, true);

            UpdateCartCustomer(customer, cartName, false);
        }
        #endregion

        #region "Remove cart"
        /// <summary>
        /// Deletes the stored record keyed by supplier subdomain and cart name.
        /// </summary>
        public void RemoveCart(string cartName)
        {
            var supplier = _session.Supplier;

            _database.DeleteById<Cart>(supplier.Subdomain, cartName);
        }

        #endregion

        #region Shipping and Billing Address

        public void UpdateShippingAddress(WpAddress address, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            cart.ShippingAddress = address;
            SaveCartIntoLocalDatabase(cart, true);
        }

        public WpAddress GetCartShippingAddress(string cartName)
        {
            return GetCartFromLocalDatabase(cartName).ShippingAddress;
        }

        #endregion

        #region Update Cart Customer
        /// <summary>
        /// Updates the customer details in cart
        /// </summary>
        /// <param name="userref">Customer object to update cart with. A copy of it is stored in the cart</param>
        /// <param name="cartName">Name of the cart</param>
        /// <param name="resetBranch">Indicates whether to reset the branch ids of the cart</param>
        public void UpdateCartCustomer(WpUser userref, string cartName, bool resetBranch = false, bool forceSetCustomer = false, bool forceUpdateAllShippingAndInsuranceRelatedDetails = true)
        {
            // Works on a deep copy, so later edits to userref do not reach the cart.
            var customer = Force.DeepCloner.DeepClonerExtensions.DeepClone<WpUser>(userref);
            var cart = GetCartFromLocalDatabase(cartName);

            bool cartHasFromBranch = HasFromBranch(cartName);
            bool cartHasToBranch = HasToBranch(cartName);
            // True when the cart type expects a from or to branch, as reported by HasFromBranch or
            // HasToBranch, and that id is still null.
            bool shouldSetBranchIdToCustomer = (cartHasFromBranch && cart.FromBranchId == null) ||
                (cartHasToBranch && cart.ToBranchId == null);

            // Returns without any change when the customer id is unchanged (both null counts as
            // unchanged), no expected branch is missing, and the update is not forced.
            if (cart.Customer?.Id == customer?.Id &&
                !shouldSetBranchIdToCustomer &&
                !forceSetCustomer)
                return;

            cart.Customer = customer;
            var shippingAddresses = new List<WpAddress>(customer?.OtherShippingAddresses ?? new List<WpAddress>());
            if (customer?.ShippingAddress != null)
            {
                shippingAddresses.Add(customer?.ShippingAddress);
            }
            
            // Keep the cart's shipping address only if it is one of the customer's saved addresses, else use the billing address.
            var isShippingAddressUniqueToUser = shippingAddresses.Any(address => address.Equals(cart?.ShippingAddress));
            if (!isShippingAddressUniqueToUser)
            {
                cart.ShippingAddress = customer?.BillingAddress;
            }

            // Payment choices are cleared whenever the customer is applied, so they must be chosen
            // again afterwards.
            cart.PaymentMethodSlug = null;
            cart.MultiPaymentMethods = null;

            if (resetBranch)
            {
                ResetBranchId(cart);
            }

            SaveCartIntoLocalDatabase(cart, true);

            // Runs after the save because UpdateAllShippingAndInsuranceRelatedDetails takes the
            // cart name and is passed the customer's billing address with delivery as the shipping
            // method.
            if(forceUpdateAllShippingAndInsuranceRelatedDetails)
                UpdateAllShippingAndInsuranceRelatedDetails(cartName, customer?.BillingAddress, ShippingMethodOption.Delivery, null, null, null, false);
        }

        /// <summary>
        /// Clears both branch ids, then sets one according to the cart name. Cart names not handled
        /// below keep both as null.
        /// </summary>
        private void ResetBranchId(Cart cart)
        {
           cart.FromBranchId = null;
           cart.ToBranchId = null;

            // "MainCart" is compared exactly, so it never contains a dot. The dotted form only
            // applies to names containing "OrderPrompt".
            if(cart.CartName == "MainCart" || cart.CartName.Contains("OrderPrompt"))
            {
                // A cart name with a dot carries the branch id after the dot
                if (cart.CartName.Contains("."))
                {
                    // Only the part after the first dot is used. For example, "OrderPrompt.12"
                    // gives FromBranchId 12, parsed by IntUtil.ParseOrDefault with 0 as the
                    // default.
                    var cartNameSplit = cart.CartName.Split(".");
                    if(cartNameSplit.Length > 1)
                        cart.FromBranchId = IntUtil.ParseOrDefault(cartNameSplit[1], 0);
                }
                else if (_session.CurrentUser.IsVanSalesRep)
                {
                    // For van sales reps the branch comes from the user's agent code. If no branch
                    // is found, the id stays null.
                    var branch = _branchRepository.GetBranchBasedOnUserAndAgentCode(_session.Supplier, _session.CurrentUser);
                    if (branch != null)
                    {
                        cart.FromBranchId = branch.Id;
                    }
                } 
                else
                {
                    cart.FromBranchId = cart.Customer?.BranchId;
                }
            } else if(cart.CartName == "SalesReturn")
            {
                 // Sales returns set the destination branch: the rep's agent-code branch, or else
                 // the customer's branch.
                 if (_session.CurrentUser.IsVanSalesRep)
                {
                    var branch = _branchRepository.GetBranchBasedOnUserAndAgentCode(_session.Supplier, _session.CurrentUser);
                    if (branch != null)
                    {
                        cart.ToBranchId = branch.Id;
                    }
                } 
                else
                {
                    cart.ToBranchId = cart.Customer?.BranchId;
                }
            } 
            else if(cart.CartName == "VanSalesReport")
            {
                 // Uses the current user's own branch rather than the customer's when the user is
                 // not a van sales rep.
                 if (_session.CurrentUser.IsVanSalesRep)
                {
                    var branch = _branchRepository.GetBranchBasedOnUserAndAgentCode(_session.Supplier, _session.CurrentUser);
                    if (branch != null)
                    {
                        cart.FromBranchId = branch.Id;
                    }
                } 
                else
                {
                    cart.FromBranchId = _session.CurrentUser.BranchId;
                }
            }  
            else if(cart.CartName == "VanSalesReturn")
            {
                 // Like VanSalesReport, but sets ToBranchId.
                 if (_session.CurrentUser.IsVanSalesRep)
                {
                    var branch = _branchRepository.GetBranchBasedOnUserAndAgentCode(_session.Supplier, _session.CurrentUser);
                    if (branch != null)
                    {
                        cart.ToBranchId = branch.Id;
                    }
                } 
                else
                {
                    cart.ToBranchId = _session.CurrentUser.BranchId;
                }
            } 
            
        }
        #endregion

        #region CheckoutAddOn
        /// <summary>
        /// Copies the add-ons into a new dictionary, so adding or removing keys does not touch the
        /// cart. The WpCheckoutAddOn values are the same objects.
        /// </summary>
        private IDictionary<string, WpCheckoutAddOn> GetCheckoutAddOns(Cart cart)
        {
            var item = new Dictionary<string, WpCheckoutAddOn>();
            foreach (var pair in cart.CheckoutAddOns)
            {
                item[pair.Key] = pair.Value;
            }
            return item;
        }
        #endregion

        public void AddOrUpdateCustomField(string key, string value, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            // The indexer adds a new key or overwrites an existing one.
            cart.CustomFields[key] = value;
            SaveCartIntoLocalDatabase(cart, true);
        }

        public string GetCustomFieldValue(string key, string cartName)
        {
            var cart = GetCartFromLocalDatabase(cartName);
            // A missing key returns null instead of throwing.
            if (!cart.CustomFields.ContainsKey(key))
            {
                return null;
            }
            return cart.CustomFields[key];
        }

        #region Added for OfflineMode
        public Cart GetCartFromLocalDatabase(string cartName)
        {
            var supplierId = _session.Supplier.Subdomain;
            var cartKey = GetInMemoryCartKey(supplierId, cartName);

            // On a cache hit a deep copy is returned, so edits made by the caller reach the cache
            // only through SaveCartIntoLocalDatabase.
            if (_inMemoryCarts.ContainsKey(cartKey))
            {
                return _inMemoryCarts[cartKey].DeepClone();
            }
            // On a miss the stored cart is loaded. If none exists, a new cart with just the name
            // and its order status is created. That new cart is cached but not written to the
            // database.
            _inMemoryCarts[cartKey] = _database.GetById<Cart>(supplierId, cartName);
            if (_inMemoryCarts[cartKey] == null)
            {
                _inMemoryCarts[cartKey] = GetNewCart(cartName);
                SetOrderStatus(_inMemoryCarts[cartKey]);
            }
            
            // After a miss, the instance just cached is itself returned.
            return _inMemoryCarts[cartKey];
        }

        public void ClearInMemoryCart()
        {
            _inMemoryCarts.Clear();
        }

        /// <summary>
        /// With isSavingToLocalDatabase false, only the in-memory copy is replaced. Any exception,
        /// including the missing-name one thrown below, is caught and ignored, so the result is
        /// true in every case.
        /// </summary>
        public bool SaveCartIntoLocalDatabase(Cart cart, bool isSavingToLocalDatabase = true)
        {
            try
            {
                // A null name becomes empty so the whitespace check below rejects it.
                var cartName = cart.CartName ?? "";

                if (string.IsNullOrWhiteSpace(cartName))
                {
                    throw new InvalidOperationException("Cart must have a name.");
                }

                var supplierId = _session.Supplier.Subdomain;
                var cartKey = GetInMemoryCartKey(supplierId, cartName);

                // The cache is updated before the upsert, so it holds the new cart even if the
                // database write throws.
                _inMemoryCarts[cartKey] = cart;

                if (isSavingToLocalDatabase)
                {
                    _database.Upsert(supplierId, cart);
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        private static string GetInMemoryCartKey(string subdomain, string cartName)
        {
            return subdomain + "_" + cartName;
        }

        #endregion

        /// <summary>
        /// Only CartName is set. Branches, customer and status are filled in by the callers.
        /// </summary>
        private static Cart GetNewCart(string cartName)
        {
            return new Cart
            {
                CartName = cartName
            };
        }
    }
}
