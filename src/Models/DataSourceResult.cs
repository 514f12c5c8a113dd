using System.Collections;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public class DataSourceResult
    {
        /// <summary>
        /// ExtraData
        /// </summary>
        public object ExtraData { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        public IEnumerable Data { get; set; }

        /// <summary>
        /// Errors
        /// </summary>
        public object Errors { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public int Total { get; set; }
    }
}
