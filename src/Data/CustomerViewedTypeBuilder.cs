/*
 * Makes the Name column of the viewed-type table a required string of at most 100 characters when
 * the table is created; other columns follow the default mapping.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using System.Diagnostics.CodeAnalysis;

namespace MelveVo.Plugin.Misc.CustomerInterests.Data
{
    public class CustomerViewedTypeBuilder : NopEntityBuilder<CustomerViewedType>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(CustomerViewedType.Name)).AsString(100).NotNullable();
        }
    }
}
