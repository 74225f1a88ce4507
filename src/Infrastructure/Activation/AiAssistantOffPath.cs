/*
 * Switches the add-on off at the web layer. Its two authorization policy names are registered with
 * an assertion that always fails, so anything requiring them is denied. An MVC convention also
 * drops every controller from the add-on's assembly, so none of its routes exist.
 */
using System.Linq;
using System.Reflection;
using Dorvatix.CMS.AiAssistant;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Activation
{
    internal static class AiAssistantOffPath
    {
        public static void AddOffPath(this AiAssistantBuilder builder)
        {
            builder.Services.AddAuthorization(options =>
                                              {
                                                  // Registering the names keeps lookups of these
                                                  // policies from throwing for an unknown policy,
                                                  // while still denying every request.
                                                  options.AddPolicy("Dorvatix.CMS.AiAssistant", policy => policy.RequireAssertion(_ => false));
                                                  options.AddPolicy("Dorvatix.CMS.AiAssistant.Admin", policy => policy.RequireAssertion(_ => false));
                                              });

            builder.Services.Configure<MvcOptions>(options =>
                                                   {
                                                       options.Conventions.Add(new RemovePackageControllersConvention());
                                                   });
        }

        private sealed class RemovePackageControllersConvention : IApplicationModelConvention
        {
            private static readonly Assembly PackageAssembly = typeof(AiAssistantBuilder).Assembly;

            public void Apply(ApplicationModel application)
            {
                // The matching controllers are copied with ToList first, because removing from the
                // collection while enumerating it would throw.
                foreach (var controller in application.Controllers.Where(c => c.ControllerType.Assembly == PackageAssembly).ToList())
                {
                    application.Controllers.Remove(controller);
                }
            }
        }
    }
}
