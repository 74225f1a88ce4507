using EPiServer.SpecializedProperties;

namespace Dorvatix.CMS.AiAssistant;
