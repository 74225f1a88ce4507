/*
 * Flags for which page version is assessed; All combines Public and Preview into 3.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

[Flags]
public enum AssessmentScope
{
    Public = 1,
    Preview = 2,
    All = Public | Preview
}
