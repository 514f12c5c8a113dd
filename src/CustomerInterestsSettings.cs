/*
 * Holds the plugin's options, which nopCommerce's setting service saves and loads by property
 * name. The install step writes the defaults, and Version decides whether the update step runs.
 */
using Nop.Core.Configuration;
namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class CustomerInterestsSettings : ISettings
    {
        public bool Enabled { get; set; }
        public int MinimumSeconds { get; set; }
        public int MaximumSeconds { get; set; }
        public int KeepLogsDays { get; set; }
        public int MaximumRecords { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
        public int Version { get; set; }
        public bool SaveOnlyRegisteredUsers { get; set; }
    }

}
