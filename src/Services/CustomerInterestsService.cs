using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using LinqToDB;
using LinqToDB.Async;

namespace MelveVo.Plugin.Misc.CustomerInterests.Services
{
    /// <summary>
    /// Customer/Guest tracking service
    /// </summary>
    public class CustomerInterestsService : ICustomerInterestsService
    {
        #region Fields

        private readonly IRepository<CustomerViewedProductRec> _customerViewedProductsRepository;
        private readonly IRepository<CustomerViewedType> _customerViewedTypeRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<CustomerRole> _customerRoleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _customerCustomerRoleMappingRepository;

        private readonly CustomerInterestsSettings _customerInterestsSettings;

        #endregion

        #region Ctor

        public CustomerInterestsService(IRepository<CustomerViewedProductRec> customerViewedProductsRepository,
            IRepository<CustomerViewedType> customerViewedTypeRepository,
            IRepository<Product> productRepository,
            IRepository<CustomerRole> customerRoleRepository,
            IRepository<CustomerCustomerRoleMapping> customerCustomerRoleMappingRepository,
            CustomerInterestsSettings customerInterestsSettings)
        {
            _customerViewedProductsRepository = customerViewedProductsRepository;
            _customerViewedTypeRepository = customerViewedTypeRepository;
            _productRepository = productRepository;
            _customerRoleRepository = customerRoleRepository;
            _customerCustomerRoleMappingRepository = customerCustomerRoleMappingRepository;

            _customerInterestsSettings = customerInterestsSettings;
        }

        #endregion

        #region Methods

        #region Manage Clear Logs, Delete Log records

        /// <summary>
        /// Clears the logs history, either completely or according to the saved settings
        /// </summary>
        public virtual async Task ClearAllLogAsync(bool clearalldata = true)
        {
            if (clearalldata)
            {
                // Removes every row in one statement and ignores the retention settings.
                await _customerViewedProductsRepository.TruncateAsync();
            }
            else
            {
                // Age purge: with KeepLogsDays 30, rows created more than 30 days before now are
                // deleted, and 0 deletes every row created before the call.
                var keepLogsDays = _customerInterestsSettings.KeepLogsDays; //get how many days to keep Logs from Settings
                var maximumRecords = _customerInterestsSettings.MaximumRecords; //get how many Records to keep from Settings

                //delete older logs
                await _customerViewedProductsRepository.Table.Where(log => log.CreatedOnUtc < DateTime.UtcNow.AddDays(-keepLogsDays)).DeleteAsync();

                //clear records over maximum amount Setting
                var oldestKeptId = await _customerViewedProductsRepository.Table
                .OrderByDescending(rec => rec.Id)
                .Take(maximumRecords)
                .MinAsync(rec => (int?)rec.Id);
                // Count cap, which treats a higher Id as a newer record: with Ids 1..1000 and
                // MaximumRecords 100, the newest 100 end at Id 901, so Ids 1..900 are deleted. An
                // empty table or MaximumRecords 0 gives null here, and nothing is deleted.
                if (oldestKeptId.HasValue)
                    await _customerViewedProductsRepository.Table.Where(rec => rec.Id < oldestKeptId.Value).DeleteAsync();
            }
        }
        #endregion

        #region Customer Viewed Product Records

        /// <summary>
        /// Inserts a customer viewed product record
        /// </summary>
        /// <param name="customerViewedProductsRec">Customer viewed product record</param>
        public virtual async Task InsertCustomerViewedProductRecAsync(CustomerViewedProductRec customerViewedProductsRec)
        {
            if (customerViewedProductsRec == null)
                throw new ArgumentNullException(nameof(customerViewedProductsRec));

            // Queries treat type 0 as no filter, so a stored record always gets a concrete type,
            // defaulting to 1.
            if (customerViewedProductsRec.CustomerViewedTypeId == 0)
                customerViewedProductsRec.CustomerViewedTypeId = 1;

            // A null address is stored as an empty string.
            customerViewedProductsRec.LastIpAddress = (customerViewedProductsRec.LastIpAddress ?? "").Trim();

            // An address longer than 45 characters, the longest textual IPv6 form, is blanked
            // rather than cut.
            if (customerViewedProductsRec.LastIpAddress.Length > 45)
                customerViewedProductsRec.LastIpAddress = "";

            // The creation time is always set here, overwriting any caller value; the age purge
            // and the newest-first sorting depend on it.
            customerViewedProductsRec.CreatedOnUtc = DateTime.UtcNow;

            // False suppresses the entity-inserted event, so each recorded view raises no event.
            await _customerViewedProductsRepository.InsertAsync(customerViewedProductsRec, false);
        }

        /// <summary>
        /// Deletes a customer viewed product record
        /// </summary>
        /// <param name="customerViewedProductsRec">Customer viewed product record</param>
        public virtual async Task DeleteCustomerViewedProductRecAsync(CustomerViewedProductRec customerViewedProductsRec)
        {
            if (customerViewedProductsRec == null)
                throw new ArgumentNullException(nameof(customerViewedProductsRec));

            await _customerViewedProductsRepository.DeleteAsync(customerViewedProductsRec);
        }

        /// <summary>
        /// Gets a customer viewed product record
        /// </summary>
        /// <param name="id">Customer viewed product record identifier</param>
        /// <returns>Customer viewed product</returns>
        public virtual async Task<CustomerViewedProductRec> GetCustomerViewedProductRecAsync(int id)
        {
            // Returns null when no record has this Id.
            return await _customerViewedProductsRepository.Table.FirstOrDefaultAsync(rec => rec.Id == id);
        }

        /// <summary>
        /// Gets all customer viewed product record
        /// </summary>
        /// <param name="customerId">Customer identifier; 0 to load all records</param>
        /// <param name="customerRoleIds">A list of customer role identifiers to filter by (at least one match); pass null or empty list in order to load all customers; </param>
        /// <param name="vendorId">Filter products by vendor; pass 0 to load records for all products</param>
        /// <param name="productId">Product identifier; 0 to load all records</param>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="customerViewedTypeId">Adding product to the cart/wishlist; 0 to load all records</param>
        /// <param name="createdFromUtc">Minimum record creation date; null to load all records</param>
        /// <param name="createdToUtc">Maximum record creation date; null to load all records</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Customer viewed product record collection</returns>
        public virtual async Task<IPagedList<CustomerViewedProductRec>> GetAllCustomerViewedProductsRecAsync(int? customerId = null,
            int[] customerRoleIds = null, int? vendorId = null, int? productId = null,
            int storeId = 0, int customerViewedTypeId = 0,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            int pageIndex = 0, int pageSize = int.MaxValue - 1)
        {
            // Filtering stays in SQL; the page comes back newest first.
            return await GetAllCustomerViewedProductsRec(customerId, customerRoleIds, vendorId, productId, storeId, customerViewedTypeId, createdFromUtc, createdToUtc)
                .OrderByDescending(log => log.CreatedOnUtc)
                .ToPagedListAsync(pageIndex, pageSize);
        }

        /// <summary>
        /// Gets best sellers
        /// </summary>
        /// <param name="customerId">Customer identifier; 0 to load all records</param>
        /// <param name="customerRoleIds">A list of customer role identifiers to filter by (at least one match); pass null or empty list in order to load all customers; </param>
        /// <param name="vendorId">Filter products by vendor; pass 0 to load records for all products</param>
        /// <param name="productId">Product identifier; 0 to load all records</param>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="customerViewedTypeId">Adding product to the cart/wishlist; 0 to load all records</param>
        /// <param name="createdFromUtc">Minimum viewed date; null to load all records</param>
        /// <param name="createdToUtc">Maximum viewed date; null to load all records</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>Report</returns>
        public virtual async Task<IPagedList<BestsellersReportLine>> BestSellersReportAsync(int? customerId = null,
            int[] customerRoleIds = null, int? vendorId = null, int? productId = null, int storeId = 0,
            int customerViewedTypeId = 0, DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            int pageIndex = 0, int pageSize = int.MaxValue)
        {
            // Filters are shared with the record list, so both reports accept the same parameter
            // rules.
            var query = GetAllCustomerViewedProductsRec(customerId, customerRoleIds, vendorId, productId, storeId,
                customerViewedTypeId, createdFromUtc, createdToUtc);

            // With a product filter every row has the same ProductId, so grouping switches to
            // customers and EntityId then holds a CustomerId. For example, customer 7 viewing
            // product 5 three times as type 1 gives EntityId 7, TypeEventId 1, TotalQuantity 3.
            // False loads the page rows, not only the total count.
            if (productId != null && productId > 0)
            {
                return await query.GroupBy(rec => new { rec.CustomerId, rec.CustomerViewedTypeId })
                    .Select(g => new BestsellersReportLine
                    {
                        EntityId = g.Key.CustomerId,
                        TypeEventId = g.Key.CustomerViewedTypeId,
                        TotalQuantity = g.Count()
                    })
                    .OrderByDescending(line => line.TotalQuantity)
                    .ToPagedListAsync(pageIndex, pageSize, false);
            }
            
            // One line per product and type, so a product viewed under two types appears twice.
            return await query.GroupBy(rec => new { rec.ProductId, rec.CustomerViewedTypeId })
                .Select(g => new BestsellersReportLine
                {
                    EntityId = g.Key.ProductId,
                    TypeEventId = g.Key.CustomerViewedTypeId,
                    TotalQuantity = g.Count()
                })
                .OrderByDescending(line => line.TotalQuantity)
                .ToPagedListAsync(pageIndex, pageSize, false);
        }

        #endregion

        #region Customer viewed type

        /// <summary>
        /// Inserts a customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        public virtual async Task InsertCustomerViewedTypeAsync(CustomerViewedType customerViewedType)
        {
            if (customerViewedType == null)
                throw new ArgumentNullException(nameof(customerViewedType));

            await _customerViewedTypeRepository.InsertAsync(customerViewedType);
        }

        /// <summary>
        /// Deletes a customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        public virtual async Task DeleteCustomerViewedTypeAsync(CustomerViewedType customerViewedType)
        {
            if (customerViewedType == null)
                throw new ArgumentNullException(nameof(customerViewedType));

            await _customerViewedTypeRepository.DeleteAsync(customerViewedType);
        }

        /// <summary>
        /// Updates the customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        public virtual async Task UpdateCustomerViewedTypeAsync(CustomerViewedType customerViewedType)
        {
            if (customerViewedType == null)
                throw new ArgumentNullException(nameof(customerViewedType));

            await _customerViewedTypeRepository.UpdateAsync(customerViewedType);
        }

        /// <summary>
        /// Gets a customer viewed type
        /// </summary>
        /// <param name="customerViewedTypeId">Customer viewed type identifier</param>
        /// <returns>Customer viewed type</returns>
        public virtual async Task<CustomerViewedType> GetCustomerViewedTypeByIdAsync(int customerViewedTypeId)
        {
            // Type 0 means all types elsewhere, so it returns null without a lookup.
            if (customerViewedTypeId == 0)
                return null;

            return await _customerViewedTypeRepository.GetByIdAsync(customerViewedTypeId);
        }

        /// <summary>
        /// Gets all customer viewed types
        /// </summary>
        /// <returns>Customer viewed types</returns>
        public virtual async Task<IList<CustomerViewedType>> GetAllCustomerViewedTypesAsync()
        {
            // Ordering by Id keeps the list order stable between calls.
            var query = from cs in _customerViewedTypeRepository.Table
                        orderby cs.Id
                        select cs;

            return await query.ToListAsync();
        }

        #endregion

        #region Base functions

        /// <summary>
        /// Gets all customer viewed product record queryable
        /// </summary>
        /// <param name="customerId">Customer identifier; 0 to load all records</param>
        /// <param name="customerRoleIds">A list of customer role identifiers to filter by (at least one match); pass null or empty list in order to load all customers; </param>
        /// <param name="vendorId">Filter products by vendor; pass 0 to load records for all products</param>
        /// <param name="productId">Product identifier; 0 to load all records</param>
        /// <param name="storeId">Store identifier; 0 to load all records</param>
        /// <param name="customerViewedTypeId">Adding product to the cart/wishlist; 0 to load all records</param>
        /// <param name="createdFromUtc">Minimum record creation date; null to load all records</param>
        /// <param name="createdToUtc">Maximum record creation date; null to load all records</param>
        /// <returns>Customer viewed product record queryable</returns>
        private IQueryable<CustomerViewedProductRec> GetAllCustomerViewedProductsRec(int? customerId = null,
            int[] customerRoleIds = null, int? vendorId = null, int? productId = null,
            int storeId = 0, int customerViewedTypeId = 0,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null)
        {
            // A filter applies only for a positive value. A null nullable argument compares false
            // with > 0, so null, 0 and negatives all load everything.
            var query = _customerViewedProductsRepository.Table;

            if (storeId > 0)
                query = query.Where(log => log.StoreId == storeId);

            if (customerId > 0)
                query = query.Where(log => log.CustomerId == customerId);

            if (productId > 0)
                query = query.Where(log => log.ProductId == productId);

            if (customerViewedTypeId > 0)
                query = query.Where(log => log.CustomerViewedTypeId == customerViewedTypeId);

            // Both date bounds are inclusive.
            if (createdFromUtc.HasValue)
                query = query.Where(log => createdFromUtc.Value <= log.CreatedOnUtc);

            if (createdToUtc.HasValue)
                query = query.Where(log => createdToUtc.Value >= log.CreatedOnUtc);

            //filter by customer roles
            if (customerRoleIds != null && customerRoleIds.Length > 0)
            {
                //get the guests role identifier
                var guestsRole = _customerRoleRepository.Table.FirstOrDefault(cr => cr.SystemName == NopCustomerDefaults.GuestsRoleName);
                // The Guests role lookup runs immediately, not inside the returned query. If no
                // such role exists the Id is 0, which matches only when the caller passes 0.
                int guestsRoleId = guestsRole?.Id ?? 0;

                // Guests can have no role mapping row. The left join keeps views of customers
                // without any mapping, and Distinct removes the copies made when one customer
                // holds several selected roles.
                if (customerRoleIds.Contains(guestsRoleId))
                {
                    query = query
                        .LeftJoin(_customerCustomerRoleMappingRepository.Table,
                            (pvr, ccrm) => pvr.CustomerId == ccrm.CustomerId, (pvr, ccrm) => new { Record = pvr, Mapping = ccrm })
                        .Where(pvrc => customerRoleIds.Contains(pvrc.Mapping.CustomerRoleId) || pvrc.Mapping == null)
                        .Select(pvrc => pvrc.Record)
                        .Distinct();
                }
                else
                {
                    // The inner join drops views of customers with no mapping row. Distinct
                    // collapses one row per matching role back to one per record.
                    query = query
                        .Join(_customerCustomerRoleMappingRepository.Table, pvr => pvr.CustomerId,
                            ccrm => ccrm.CustomerId, (pvr, ccrm) => new { Record = pvr, Mapping = ccrm })
                        .Where(pvrc => customerRoleIds.Contains(pvrc.Mapping.CustomerRoleId))
                        .Select(pvrc => pvrc.Record)
                        .Distinct();
                }
            }

            //filter by vendor
            if (vendorId > 0)
                    query = query
                        .Join(_productRepository.Table, pvr => pvr.ProductId, p => p.Id, (pvr, p) => new { Record = pvr, Product = p })
                        .Where(pvrm => pvrm.Product.VendorId == vendorId)
                        .Select(pvrm => pvrm.Record);

            // The query is returned unexecuted, so callers' ordering, grouping and paging run
            // together with these filters as one database query.
            return query;
        }

        #endregion
        #endregion

    }
}
