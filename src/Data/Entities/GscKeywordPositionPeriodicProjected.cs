/*
 * A keyword's position over one StartDate to EndDate range, keyed by GscKeywordId.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class GscKeywordPositionPeriodicProjected
{
    public Guid GscKeywordId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal Position { get; set; }
}
