/*
 * Contract for reading the assistant settings and saving new ones.
 */
namespace Dorvatix.CMS.AiAssistant.Settings
{
    public interface IAiAssistantSettingRepository
    {
        AiAssistantSetting GetSetting();
        AiAssistantSetting SaveSetting(AiAssistantSetting input);
    }
}
