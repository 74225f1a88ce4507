/*
 * Scores per ScoreType, each keyed by date; ScoreHistoryConverter handles the JSON form and writes
 * dates as yyyyMMdd.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.Data.Entities
{
    [JsonConverter(typeof(ScoreHistoryConverter))]
    public class ScoreHistory : Dictionary<ScoreType, Dictionary<DateTime, int>>
    {
    }
}
