/*
 * Configures the AI assistant in EPiServer's service container: it registers options, services,
 * the module and the built-in prompts, tones, formats and lengths through AiAssistantBuilder, then
 * points Web API's global dependency resolver at the StructureMap container. The ModuleDependency
 * attribute makes this run after ServiceContainerInitialization. An existing resolver is left in
 * place unless it is null or of type EmptyResolver. Initialize and Uninitialize do nothing.
 */
using System.Web.Http.Dependencies;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tones;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using System.Web.Http;

namespace Dorvatix.CMS.AiAssistant
{
    [InitializableModule]
    [ModuleDependency(typeof(ServiceContainerInitialization))]
    public class DependencyResolverModule : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var builder = new AiAssistantBuilder(context.Services);
            builder.AddOptions();
            builder.AddServices();
            builder.AddModule();
            builder.AddPrompt<SuggestPrompt>();
            builder.AddPrompt<FixSpellingPrompt>();
            builder.AddPrompt<TranslatePrompt>();
            builder.AddPrompt<MetaDescriptionPrompt>();
            builder.AddPrompt<MetaTitlePrompt>();
            builder.AddPrompt<AltTextPrompt>();
            builder.AddTone<ProfessionalTone>();
            builder.AddTone<EnthusiasticTone>();
            builder.AddTone<InformationalTone>();
            builder.AddFormat<ParagraphFormat>();
            builder.AddFormat<SummaryFormat>();
            builder.AddFormat<ReportFormat>();
            builder.AddLength<Lengths.ShortLength>();
            builder.AddLength<Lengths.MediumLength>();
            builder.AddLength<Lengths.LongLength>();
            // Called after all registrations, so the installed resolver wraps the container that
            // already holds them.
            ConfigureDependencyResolver(context);
        }

        public void Initialize(InitializationEngine context)
        {
        }
        public void Uninitialize(InitializationEngine context)
        {
        }

        private void ConfigureDependencyResolver(ServiceConfigurationContext context)
        {
            var resolver = GlobalConfiguration.Configuration.DependencyResolver;
            // EmptyResolver is matched by its full type name; any other resolver that is already
            // set is kept unchanged.
            if (resolver != null && resolver.GetType().FullName != "System.Web.Http.Dependencies.EmptyResolver")
            {
                return;
            }
            
            var structureMapResolver = new StructureMapDependencyResolver(context.StructureMap());
            // This assignment changes the resolver for the whole application's Web API
            // configuration, not only for this module's controllers.
            GlobalConfiguration.Configuration.DependencyResolver = structureMapResolver;
        }
    }
}
