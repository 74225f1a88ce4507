/*
 * Assessment rule categories grouped by area, each area starting its own hundred: SEO from 0,
 * performance 100, accessibility 200, security 300, and search features 400. This keeps values
 * unique across areas and leaves room to grow within each block.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentCategory
{
    // SEO
    KeywordOptimization,
    SeoBasic,
    SeoAdditional,
    SeoReadability,
    SeoLinks,
    SeoContent,
    SeoIndexing,

    // Performance
    PerformanceBasic = 100,
    PerformanceLoading,
    PerformanceMedia,

    // Accessibility
    AccessibilityBasic = 200,
    AccessibilityReadability,
    AccessibilityDeviceCompatibility,
    AccessibilityImages,
    AccessibilityForms,
    AccessibilityMediaAndFrames,

    // Security
    SecurityBasic = 300,
    SecurityHttps,

    // Search Features
    SearchBasic = 400,
    SearchStructuredData,
    SearchSocial
}
