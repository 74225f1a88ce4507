/*
 * Two membership operators, In and NotIn, for data conditions.
 */
namespace Dorvatix.CMS.AiAssistant.Data;

public enum MembershipOperators
{
    In,
    NotIn
}
