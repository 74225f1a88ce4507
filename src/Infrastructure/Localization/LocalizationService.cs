/*
 * Translates the add-on's own texts by scanning its assembly once. Every string property of a type
 * marked with LocalizationResourceAttribute becomes a resource keyed by the bare property name. A
 * static property's value is stored as the "en" text, and each TranslationAttribute adds another
 * language. Translate turns a lambda that selects such a property into that key and looks it up in
 * the editor's UI language. A missing key or language returns the key itself, so gaps show up as
 * property names rather than empty text.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Dorvatix.CMS.AiAssistant.Attributes;
using EPiServer.Security;
using EPiServer.Shell.Profile.Internal;

internal class LocalizationService : ILocalizationService
{
    private const string _defaultLanguage = "en";

    /// <summary>
    /// Shared by all instances and filled once; keyed by property name, then by language code. Keys
    /// are bare property names, so two resource types with a same-named property share one entry,
    /// and the later one overwrites per language.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> _resources = [];
    private static readonly object _resourcesLock = new object();
    private readonly ICurrentUiCulture _currentUiCulture;
    private readonly IPrincipalAccessor _principalAccessor;

    public LocalizationService(ICurrentUiCulture currentUiCulture, IPrincipalAccessor principalAccessor)
    {
        _currentUiCulture = currentUiCulture;
        _principalAccessor = principalAccessor;
        lock (_resourcesLock)
        {
            InitializeLocalizationResources();
        }
    }

    public string Translate(Expression<Func<string>> memberSelector)
        => Translate(memberSelector, GetUiLanguage());

    /// <summary>
    /// Takes the name of the culture that ICurrentUiCulture gives for the current principal's name;
    /// a null culture or a blank name falls back to "en".
    /// </summary>
    public string GetUiLanguage() => _currentUiCulture.Get(_principalAccessor.CurrentName())?.Name is string resolvedLanguage &&
                                     !string.IsNullOrWhiteSpace(resolvedLanguage)
        ? resolvedLanguage
        : _defaultLanguage;

    private string Translate(Expression<Func<string>> memberSelector, string language)
    {
        var resourceKey = BuildResourceKey(memberSelector);

        return !string.IsNullOrWhiteSpace(resourceKey)
            ? GetLocalizedString(resourceKey, language)
            : string.Empty;
    }

    private static string GetLocalizedString(string resourceKey, string language)
        => _resources.TryGetValue(resourceKey, out var resourceValue) && resourceValue.TryGetValue(language, out var str)
            ? str
            : resourceKey;

    private void InitializeLocalizationResources()
    {
        // Skipped once any resource is loaded, so only the first constructed instance scans the
        // assembly.
        if (_resources.Count > 0)
        {
            return;
        }

        var localizationTypes = Assembly.GetExecutingAssembly().GetTypes()
                                        .Where(x => x.GetCustomAttributes(typeof(LocalizationResourceAttribute), false).Any());

        foreach (var type in localizationTypes)
        {
            foreach (var propertyInfo in type.GetProperties())
            {
                if (propertyInfo.PropertyType != typeof(string))
                {
                    continue;
                }

                var resourceKey = BuildResourceKey(propertyInfo);

                // Only static getters supply the "en" text, since there is no instance to read
                // from; instance properties still get their attribute translations.
                if (propertyInfo.GetGetMethod()?.IsStatic is true)
                {
                    var value = (string?)propertyInfo.GetValue(null);

                    if (value is not null)
                    {
                        AddResource(resourceKey, _defaultLanguage, value);
                    }
                }

                var attrs = propertyInfo.GetCustomAttributes<TranslationAttribute>();

                foreach (var attr in attrs)
                {
                    AddResource(resourceKey, attr.Language, attr.Value);
                }
            }
        }
    }

    private void AddResource(string? resourceKey, string language, string value)
    {
        if (string.IsNullOrWhiteSpace(resourceKey))
        {
            return;
        }

        if (!_resources.TryGetValue(resourceKey, out var resourceValue))
        {
            resourceValue = [];
            _resources[resourceKey] = resourceValue;
        }

        resourceValue[language ?? _defaultLanguage] = value;
    }

    private string? BuildResourceKey(Expression<Func<string>> memberSelector)
    {
        var lambda = (LambdaExpression)memberSelector;

        // Only a plain member access yields a key; a method call or constant gives null, and
        // Translate then returns an empty string.
        if (lambda.Body.NodeType != ExpressionType.MemberAccess)
        {
            return null;
        }

        var memberExpression = (MemberExpression)lambda.Body;

        if (memberExpression.Member.MemberType == MemberTypes.Property)
        {
            var property = (PropertyInfo)memberExpression.Member;
            return BuildResourceKey(property);
        }

        return null;
    }

    private string BuildResourceKey(PropertyInfo propertyInfo)
        => propertyInfo.Name;
}
