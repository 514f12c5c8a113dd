using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;

namespace MelveVo.Plugin.Misc.CustomerInterests.Factories.Admin
{
    /// <summary>
    /// Represents the customer interest model factory
    /// </summary>
    public interface ICustomerInterestFactory
    {
        /// <summary>
        /// Prepare dashboard content search model
        /// </summary>
        /// <param name="searchModel">Dashboard content search model</param>
        /// <returns>Dashboard content search model</returns>
        Task<DashboardContentSearchModel> PrepareDashboardContentSearchModelAsync(DashboardContentSearchModel searchModel);

        /// <summary>
        /// Prepare customer viewed type search model
        /// </summary>
        /// <param name="searchModel">Customer viewed type search model</param>
        /// <returns>Customer viewed type search model</returns>
        Task<CustomerViewedTypeSearchModel> PrepareCustomerViewedTypeSearchModelAsync(CustomerViewedTypeSearchModel searchModel);

        /// <summary>
        /// Prepare paged customer viewed type list model
        /// </summary>
        /// <param name="searchModel">Customer viewed type search model</param>
        /// <returns>Customer viewed type list model</returns>
        Task<CustomerViewedTypeListModel> PrepareCustomerViewedTypeListModelAsync(CustomerViewedTypeSearchModel searchModel);

        /// <summary>
        /// Prepare paged best sellers report list model
        /// </summary>
        /// <param name="searchModel">Dashboard content search model</param>
        /// <returns>Best sellers report list model</returns>
        Task<BestsellersReportByQuantityListModel> PrepareBestsellersReportByQuantityListModelAsync(DashboardContentSearchModel searchModel);

        /// <summary>
        /// Prepare paged customer viewed product list model
        /// </summary>
        /// <param name="searchModel">Dashboard content search model</param>
        /// <returns>Customer viewed product list model</returns>
        Task<CustomerViewedProductListModel> PrepareCustomerViewedProductListModelAsync(DashboardContentSearchModel searchModel);

        /// <summary>
        /// Prepare customer viewed product model
        /// </summary>
        /// <param name="customerViewedProductsRec">Customer viewed product record</param>
        /// <returns>Customer viewed product model</returns>
        Task<CustomerViewedProductModel> PrepareCustomerViewedProductModelAsync(CustomerViewedProductRec customerViewedProductsRec);
    }
}
