/*
 * Installation migration that drops any existing copies of the plugin's two tables and then
 * creates them from their entity builders; Down drops them again.
 */
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using FluentMigrator;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;

namespace MelveVo.Plugin.Misc.CustomerInterests.Data
{
    [NopMigration("2020/07/08 21:32:23:6451431", "MelveVo.CustomerInterests base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        public SchemaMigration()
        {


        }
        public override void Up()
        {
            //https://fluentmigrator.github.io/articles/migrations.html?highlight=TryMigration#create
            DeleteTable();

            Create.TableFor<CustomerViewedType>();
            Create.TableFor<CustomerViewedProductRec>();

        }
        public override void Down()
        {
            DeleteTable();
        }
        private void DeleteTable()
        {

            // These hard-coded names must match those in BaseNameCompatibility; each drop runs
            // only if an Id column is found, which serves as the test that the table exists.
            if (this.Schema.Table("v_CustViewed").Column("Id").Exists())
            {
                this.Delete.Table("v_CustViewed");
            }
            if (this.Schema.Table("v_CustType").Column("Id").Exists())
            {
                this.Delete.Table("v_CustType");
            }

        }

    }
}
