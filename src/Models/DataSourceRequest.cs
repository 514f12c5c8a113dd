/*
 * Carries paging input for a data request.
 */
namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public class DataSourceRequest
    {
        /// <summary>
        /// Page
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// PageSize
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Defaults to page 1 with 10 items, so an unset request still pages.
        /// </summary>
        public DataSourceRequest()
        {
            Page = 1;
            PageSize = 10;
        }
    }
}
