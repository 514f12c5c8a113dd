/*
 * Holds one row of an aggregated report: an entity id, an event type id and a summed quantity.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.CustomerInterests.Domain
{
    [Serializable]
    public class BestsellersReportLine
    {
        public int EntityId { get; set; }
        public int TypeEventId { get; set; }

        public int TotalQuantity { get; set; }
    }
}
