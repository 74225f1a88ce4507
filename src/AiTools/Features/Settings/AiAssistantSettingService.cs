/*
 * Reads and writes the add-on's stored settings and reports which AI service connectors can be
 * chosen. The connector choice is stored as JSON in a settings row keyed ServiceConnector, while
 * the issue scan store keeps the scan priority. Every read or update returns the combined setting
 * rebuilt from both sources. The get and update methods catch all exceptions and return them as an
 * unsuccessful response carrying the exception message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Settings;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Settings
{
    internal class AiAssistantSettingService : IAiAssistantSettingService
    {
        private readonly IEnumerable<IAiServiceConnector> _serviceConnectors;
        private readonly ILocalizationService _localizationService;
        private readonly ISettingRepository _settingRepository;
        private readonly IAiAssistantSettingLoader _aiAssistantSettingLoader;
        private readonly LicenseValidator _licenseValidator;
        private readonly IssueScanSettingStore _issueScanSettingStore;

        public AiAssistantSettingService(IEnumerable<IAiServiceConnector> serviceConnectors, ILocalizationService localizationService, ISettingRepository settingRepository, IAiAssistantSettingLoader aiAssistantSettingLoader, LicenseValidator licenseValidator, IssueScanSettingStore issueScanSettingStore)
        {
            _serviceConnectors = serviceConnectors;
            _localizationService = localizationService;
            _settingRepository = settingRepository;
            _aiAssistantSettingLoader = aiAssistantSettingLoader;
            _licenseValidator = licenseValidator;
            _issueScanSettingStore = issueScanSettingStore;
        }

        public async Task<GetAiAssistantSettingsResponse> GetSettingsAsync()
        {
            try
            {
                return new GetAiAssistantSettingsResponse { Data = await GetAiAssistantSettingsAsync() };
            }
            catch (Exception ex)
            {
                return new GetAiAssistantSettingsResponse
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>
        /// Builds the combined setting from the settings table and the scan store. A missing row, a
        /// blank string or JSON that deserializes to null all yield a default connector setting.
        /// </summary>
        private async Task<AiAssistantSetting> GetAiAssistantSettingsAsync()
        {
            var settings = await _settingRepository.GetAllAsync();

            var aiServiceConnectorSetting = new AiServiceConnectorSetting();
            // The key match is exact and case-sensitive, and only the first matching row is used.
            var serviceConnector = settings.FirstOrDefault(x => x.Key == "ServiceConnector");

            if (!string.IsNullOrWhiteSpace(serviceConnector?.String))
            {
                aiServiceConnectorSetting = UnifiedJsonSerializer.Deserialize<AiServiceConnectorSetting>(serviceConnector.String) ?? new AiServiceConnectorSetting();
            }

            return new AiAssistantSetting
            {
                AiServiceConnectorSetting = aiServiceConnectorSetting,
                IssueScanSetting = await _issueScanSettingStore.GetAsync()
            };
        }
        public async Task<UpdateAiAssistantSettingResponse> UpdateIssueScanSettingAsync(UpdateIssueScanSettingInput input)
        {
            try
            {
                // The result is read back after saving, so the response reflects what was stored
                // and not just the input.
                await _issueScanSettingStore.SaveAsync(input.DutyCycle);

                return new UpdateAiAssistantSettingResponse { Data = await GetAiAssistantSettingsAsync() };
            }
            catch (Exception ex)
            {
                return new UpdateAiAssistantSettingResponse
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        public async Task<UpdateAiAssistantSettingResponse> UpdateAiServiceConnectorSettingAsync(UpdateAiServiceConnectorSettingInput input)
        {
            try
            {
                // Validation runs before any write. An unknown connector therefore leaves the
                // stored row unchanged and comes back as a failed response with the localized
                // message.
                ValidateServiceConnector(input.AiServiceConnector);

                var entity = await _settingRepository.GetAsync("ServiceConnector");

                // The whole input object is serialized. Its JSON is what the next load
                // deserializes as AiServiceConnectorSetting.
                var json = UnifiedJsonSerializer.Serialize(input);

                if (entity == null)
                {
                    await _settingRepository.InsertAsync(new Data.Entities.Settings { Key = "ServiceConnector", String = json });
                }
                else
                {
                    // The other typed columns are set to null, so the row holds only the JSON
                    // string whatever it held before.
                    await _settingRepository.UpdateByIdAsync(entity.Id, new Dictionary<string, object?>
                    {
                        { "Boolean", null },
                        { "Integer", null },
                        { "Decimal", null },
                        { "String", json }
                    });
                }

                // The cache is cleared after the write and before the response is rebuilt, so
                // later reads through the loader pick up the new connector.
                _aiAssistantSettingLoader.RemoveCache("ServiceConnector");

                return new UpdateAiAssistantSettingResponse { Data = await GetAiAssistantSettingsAsync() };
            }
            catch (Exception ex)
            {
                return new UpdateAiAssistantSettingResponse
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Unlike the other methods, this one does not catch exceptions, so a failing license check
        /// propagates to the caller. Only configured connectors are listed. Without the
        /// bring-your-own-AI feature, every connector other than DorvatixAiServiceConnector is
        /// disabled; with it, all are enabled and marked licensed.
        /// </summary>
        public async Task<ListAiServiceConnectorsResponse> ListServiceConnectorsAsync()
        {
            bool isLicensed = await _licenseValidator.HasBringYourOwnAiFeatureAsync();

            return new ListAiServiceConnectorsResponse
            {
                Data = _serviceConnectors
                    .Where(x => x.IsConfigured)
                    .Select(sc => new AiServiceConnectorModel
                    {
                        Key = sc.DisplayName,
                        Value = sc.GetSettingValue(),
                        IsDisabled = sc.GetType() != typeof(DorvatixAiServiceConnector) && !isLicensed,
                        IsLicensed = isLicensed || !_licenseValidator.UseCustomAiServiceConnector(sc)
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Checks against every registered connector, configured or not, using case-sensitive
        /// ordinal equality on setting values. With no connectors registered, any value fails. The
        /// localized message is formatted with the rejected value.
        /// </summary>
        private void ValidateServiceConnector(string aiServiceConnector)
        {
            if (_serviceConnectors.All(x => x.GetSettingValue() != aiServiceConnector))
            {
                throw new ValidationException(string.Format(_localizationService.Translate(() => LocalizationResources.AiSettingService.ServiceConnectorNotFound), aiServiceConnector));
            }
        }
    }
}
