/*
 * Gives the assistant settings a stored form, registered with the dynamic data store under a fixed
 * store name, whose Id is left out of JSON.
 */
using System.Text.Json.Serialization;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace Dorvatix.CMS.AiAssistant.Settings
{
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true, StoreName = "AiAssistantSettingStore")]
    [EPiServerDataContract]
    public class DynamicDataStoreAiAssistantSetting : AiAssistantSetting, IDynamicData
    {
        [EPiServerDataMember]
        [JsonIgnore]
        public Identity Id { get; set; }

        [EPiServerDataMember]
        public override AiServiceConnectorSetting AiServiceConnectorSetting { get; set; } = new AiServiceConnectorSetting();
    }
}
