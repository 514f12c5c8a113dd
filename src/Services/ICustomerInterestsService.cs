using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;

namespace MelveVo.Plugin.Misc.CustomerInterests.Services
{
    /// <summary>
    /// Customer/Guest tracking service
    /// </summary>
    public interface ICustomerInterestsService
    {
        #region Manage Clear Logs, Delete Log records

        /// <summary>
        /// Clears the logs history, either completely or according to the saved settings
        /// </summary>
        Task ClearAllLogAsync(bool clearalldata = true);

        #endregion

        #region Customer Viewed Product Records

        /// <summary>
        /// Inserts a customer viewed product record
        /// </summary>
        /// <param name="customerViewedProductsRec">Customer viewed product record</param>
        Task InsertCustomerViewedProductRecAsync(CustomerViewedProductRec customerViewedProductsRec);

        /// <summary>
        /// Deletes a customer viewed product record
        /// </summary>
        /// <param name="customerViewedProductsRec">Customer viewed product record</param>
        Task DeleteCustomerViewedProductRecAsync(CustomerViewedProductRec customerViewedProductsRec);

        /// <summary>
        /// Gets a customer viewed product record
        /// </summary>
        /// <param name="id">Customer viewed product record identifier</param>
        /// <returns>Customer viewed product</returns>
        Task<CustomerViewedProductRec> GetCustomerViewedProductRecAsync(int id);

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
        Task<IPagedList<CustomerViewedProductRec>> GetAllCustomerViewedProductsRecAsync(int? customerId = null,
            int[] customerRoleIds = null, int? vendorId = null, int? productId = null,
            int storeId = 0, int customerViewedTypeId = 0,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            int pageIndex = 0, int pageSize = int.MaxValue - 1);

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
        Task<IPagedList<BestsellersReportLine>> BestSellersReportAsync(int? customerId = null,
            int[] customerRoleIds = null, int? vendorId = null, int? productId = null, int storeId = 0,
            int customerViewedTypeId = 0, DateTime? createdFromUtc = null, DateTime? createdToUtc = null,
            int pageIndex = 0, int pageSize = int.MaxValue);

        #endregion

        #region Customer viewed type

        /// <summary>
        /// Inserts a customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        Task InsertCustomerViewedTypeAsync(CustomerViewedType customerViewedType);

        /// <summary>
        /// Deletes a customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        Task DeleteCustomerViewedTypeAsync(CustomerViewedType customerViewedType);

        /// <summary>
        /// Updates the customer viewed type
        /// </summary>
        /// <param name="customerViewedType">Customer viewed type</param>
        Task UpdateCustomerViewedTypeAsync(CustomerViewedType customerViewedType);

        /// <summary>
        /// Gets a customer viewed type
        /// </summary>
        /// <param name="customerViewedTypeId">Customer viewed type identifier</param>
        /// <returns>Customer viewed type</returns>
        Task<CustomerViewedType> GetCustomerViewedTypeByIdAsync(int customerViewedTypeId);

        /// <summary>
        /// Gets all customer viewed types
        /// </summary>
        /// <returns>Customer viewed types</returns>
        Task<IList<CustomerViewedType>> GetAllCustomerViewedTypesAsync();

        #endregion
    }
}
