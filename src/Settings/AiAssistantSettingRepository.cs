/*
 * Keeps one assistant settings record in the dynamic data store for
 * DynamicDataStoreAiAssistantSetting, creating that store on first use. Both public methods load
 * the first stored record and use a fresh default object when none exists.
 */
using System.Linq;
using Dorvatix.CMS.AiAssistant.Settings;
using EPiServer.Data.Dynamic;

namespace Dorvatix.CMS.AiAssistant.Settings
{
    internal class AiAssistantSettingRepository : IAiAssistantSettingRepository
    {
        public AiAssistantSetting GetSetting()
        {
            var store = GetStore();
            var setting = GetSetting(store);

            setting ??= new DynamicDataStoreAiAssistantSetting();

            return setting;
        }

        public AiAssistantSetting SaveSetting(AiAssistantSetting input)
        {
            var store = GetStore();

            var setting = GetSetting(store);
            setting ??= new DynamicDataStoreAiAssistantSetting();

            // Only the connector setting is copied from the input. A loaded record keeps its Id,
            // so saving updates it rather than adding another.
            setting.AiServiceConnectorSetting = input.AiServiceConnectorSetting;

            store.Save(setting);

            return setting;
        }

        private static DynamicDataStore GetStore()
        {
            return DynamicDataStoreFactory.Instance.GetStore(typeof(DynamicDataStoreAiAssistantSetting)) ?? DynamicDataStoreFactory.Instance.CreateStore(typeof(DynamicDataStoreAiAssistantSetting));
        }

        private static AiAssistantSetting GetSetting(DynamicDataStore store)
        {
            // If several records exist, only the first one returned is read or updated.
            return store.LoadAll<DynamicDataStoreAiAssistantSetting>().FirstOrDefault();
        }
    }
}
