using MelveVo.Plugin.Misc.CustomerInterests.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Factories
{
    /// <summary>
    /// Represents the customer interest model factory
    /// </summary>
    public interface ICustomerInterestFactory
    {
        /// <summary>
        /// Prepare dashboard content model
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="productId">Product identifier</param>
        /// <returns>Dashboard content model</returns>
        DashboardContentModel PrepareDashboardContentModel(int customerId = 0, int productId = 0);

    }
}
