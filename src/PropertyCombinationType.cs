/*
 * Tells whether several source properties are combined with And or with Or.
 */
namespace Dorvatix.CMS.AiAssistant;

public enum PropertyCombinationType
{
    And,
    Or
}
