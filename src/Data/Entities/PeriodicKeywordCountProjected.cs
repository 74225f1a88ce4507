/*
 * Number of keywords within one StartDate to EndDate period.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class PeriodicKeywordCountProjected
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int Keywords { get; set; }
}
