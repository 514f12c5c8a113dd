/*
 * Adds column rules for the viewed-product table when the migration creates it; properties not
 * listed here fall back to the default mapping conventions.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomerInterests.Data
{
    public class CustomerViewedProductRecBuilder : NopEntityBuilder<CustomerViewedProductRec>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // LastIpAddress is required and capped at 45 characters; CustomerId and ProductId each
            // get a named index for lookups by customer or by product.
            table
                .WithColumn(nameof(CustomerViewedProductRec.LastIpAddress)).AsString(45).NotNullable()
                .WithColumn(nameof(CustomerViewedProductRec.CustomerId)).AsInt32().Indexed("fxCustviewPrdwCustomer")
                .WithColumn(nameof(CustomerViewedProductRec.ProductId)).AsInt32().Indexed("fxCustviewPrdwProduct");

        }
    }
}
