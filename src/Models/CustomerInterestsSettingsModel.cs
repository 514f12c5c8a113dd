/*
 * Form model for the plugin settings page, mapped to and from CustomerInterestsSettings by the
 * AdminMapperConfiguration profile. ActiveStoreScopeConfiguration, required by ISettingsModel,
 * holds the store scope the form is edited under. StoreUrl and IsRegisted are ignored when mapping
 * from the settings, so they start at their defaults unless the caller sets them.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public record CustomerInterestsSettingsModel : BaseNopModel, ISettingsModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// MinimumSeconds and MaximumSeconds are plain ints with no range or ordering check in this
        /// model.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.MinimumSeconds")]
        public int MinimumSeconds { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.MaximumSeconds")]
        public int MaximumSeconds { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.KeepLogsDays")]
        public int KeepLogsDays { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.MaximumRecords")]
        public int MaximumRecords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SaveOnlyRegisteredUsers")]
        public bool SaveOnlyRegisteredUsers { get; set; }

        /// <summary>
        /// The lower-case name is kept as is because the mapper matches members by name.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// IsRegisted has no display name attribute and no resource label.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
