/*
 * A page's position over one StartDate to EndDate period, keyed by GscPageId.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class PeriodicPagePositionProjected
{
    public Guid GscPageId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal Position { get; set; }
}
