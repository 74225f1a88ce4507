/*
 * Turns a validator's verdict on one target property value into an Issue record for the analyzer's
 * content issue type. Subclasses only supply the ContentIssueType, and the injected validator does
 * the checking. The resulting Issue names every source property that feeds the target.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers
{
    internal abstract class PropertyIssueAnalyzer : IPropertyIssueAnalyzer
    {
        private readonly IIssueValidator _issueValidator;

        public abstract ContentIssueType ContentIssueType { get; }

        protected PropertyIssueAnalyzer(IIssueValidator issueValidator)
        {
            _issueValidator = issueValidator;
        }

        /// <summary>
        /// Maps the three known validation types to an Issue and sets itemCount to 1. Any other
        /// type yields null with itemCount 0, so callers can add up counts without null checks. A
        /// null targetPropertyData passes a null value to the validator.
        /// </summary>
        public Issue? ReportIssue(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties, PropertyData? targetPropertyData, out int itemCount)
        {
            var propertyValue = targetPropertyData?.Value;

            var validationResult = _issueValidator.Validate(propertyValue);

            if (validationResult.Type == IssueValidationType.Empty)
            {
                itemCount = 1;

                // Empty values carry no severity and stay unresolved, because IsResolved defaults
                // to false.
                return new Issue
                {
                    SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                    Type = validationResult.Type,
                };
            }

            if (validationResult.Type == IssueValidationType.InvalidLength)
            {
                itemCount = 1;

                // Only High severity stays unresolved. For example, Medium or a null severity
                // marks a length problem as resolved.
                return new Issue
                {
                    SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                    Type = validationResult.Type,
                    Severity = validationResult.Severity,
                    IsResolved = !(validationResult.Severity == ComplianceSeverity.High)
                };
            }

            if (validationResult.Type == IssueValidationType.Resolved)
            {
                itemCount = 1;

                return new Issue
                {
                    SourcePropertiesName = GetSourcePropertiesName(sourceProperties),
                    Type = validationResult.Type,
                    IsResolved = true
                };
            }

            itemCount = 0;

            return null;
        }

        /// <summary>
        /// Joins the names with commas and no spaces, so Title and Heading give "Title,Heading". An
        /// empty sequence gives an empty string.
        /// </summary>
        private static string GetSourcePropertiesName(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties)
        {
            return string.Join(
                ",",
                sourceProperties.Select(x => x.SourcePropertyName)
            );
        }
    }
}
