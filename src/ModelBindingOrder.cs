using System.Text.Json.Serialization;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant;
