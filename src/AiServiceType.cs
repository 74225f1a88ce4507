/*
 * Distinguishes the two kinds of AI service: text generation and vision.
 */
namespace Dorvatix.CMS.AiAssistant;

public enum AiServiceType
{
    TextGeneration,
    Vision
}
