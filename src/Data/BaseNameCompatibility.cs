/*
 * Maps the two entity classes to fixed table names for nopCommerce's name-compatibility lookup, so
 * their tables are named v_CustType and v_CustViewed.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomerInterests.Data
{
    public class BaseNameCompatibility : Nop.Data.Mapping.INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
                {typeof(CustomerViewedType),"v_CustType" },
                {typeof(CustomerViewedProductRec),"v_CustViewed" }
        };

        /// <summary>
        /// No column renames are declared, so every column keeps its property name.
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>{
        };

    }
}
