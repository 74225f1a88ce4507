/*
 * Stores and reads how often the issue scan runs, as a duty cycle. The saved value is kept in the
 * setting repository under "IssueScanDutyCycle" as a decimal. Reads accept it only if it matches
 * one of the fixed priorities. Otherwise they fall back to the configured value, and an invalid
 * configured value falls back to 0.5. GetDutyCycleAsync turns read failures into the configured
 * value so the scan always gets a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Repositories;

namespace Dorvatix.CMS.AiAssistant.Settings;

internal class IssueScanSettingStore
{
    private static readonly ILogger _logger = LogManager.GetLogger(typeof(IssueScanSettingStore));

    private readonly ISettingRepository _settingRepository;
    private readonly DorvatixOptions _options;

    public IssueScanSettingStore(ISettingRepository settingRepository, DorvatixOptions options)
    {
        _settingRepository = settingRepository;
        _options = options;
    }

    public async Task<IssueScanSetting> GetAsync()
    {
        var decimalValue = (await _settingRepository.GetAsync("IssueScanDutyCycle"))?.Decimal;
        // A missing row or a null Decimal gives null; 0.25m becomes 0.25.
        double? dutyCycle = decimalValue.HasValue ? (double)decimalValue.Value : null;

        // A saved value outside the priority list, such as 0.3, reads back as a null DutyCycle.
        return new IssueScanSetting
        {
            DutyCycle = IssueScanPriorities.IsPriority(dutyCycle) ? dutyCycle : null,
            DefaultDutyCycle = GetConfiguredDutyCycle()
        };
    }

    /// <summary>
    /// Any value is stored without checking the priority list; null stores a null decimal, which
    /// clears the saved choice.
    /// </summary>
    public Task SaveAsync(double? dutyCycle)
    {
        return _settingRepository.UpsertAsync(new Data.Entities.Settings
        {
            Key = "IssueScanDutyCycle",
            Decimal = dutyCycle.HasValue ? (decimal)dutyCycle.Value : null
        });
    }

    public async Task<double> GetDutyCycleAsync()
    {
        try
        {
            var setting = await GetAsync();
            // With 0.1 saved, the result is 0.1. With nothing saved and 0.7 configured, the result
            // is 0.5.
            return setting.DutyCycle ?? setting.DefaultDutyCycle;
        }
        catch (Exception ex)
        {
            var configured = GetConfiguredDutyCycle();
            _logger.Warning($"Could not read the saved issue scan priority; the scan uses the configured duty cycle {configured}.", ex);
            return configured;
        }
    }

    private double GetConfiguredDutyCycle()
    {
        var configured = _options.AiAssistantOptions.IssueScanDutyCycle;
        // A configured 0.25 is kept; 0.3 becomes 0.5.
        return IssueScanPriorities.IsPriority(configured) ? configured : 0.5;
    }
}

internal static class IssueScanPriorities
{
    /// <summary>The duty cycles offered as priorities: always run, then progressively less often.</summary>
    public static IReadOnlyList<double> DutyCycles { get; } = [1.0, 0.5, 0.25, 0.1, 0.05];

    /// <summary>
    /// Null is never a priority.
    /// </summary>
    public static bool IsPriority(double? dutyCycle)
    {
        // Compared with a tolerance of 1e-9 rather than equality, because values converted from
        // decimal may differ from the list's double literals in the last bits.
        return dutyCycle.HasValue && DutyCycles.Any(x => Math.Abs(x - dutyCycle.Value) < 0.000000001);
    }
}
