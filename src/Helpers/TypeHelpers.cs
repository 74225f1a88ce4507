/*
 * Finds concrete classes assignable to a required type, and optionally to one of several further
 * types. It scans the required type's assembly plus the assembly holding this helper, and yields
 * matches lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    public static class TypeHelpers
    {
        public static IEnumerable<Type> GetImplementationTypes<TRequired>(params Type[] abstractTypes)
        {
            var fromAssembly = typeof(TRequired).Assembly;
            var executingAssembly = Assembly.GetExecutingAssembly();
            var assemblies = new List<Assembly> { fromAssembly };

            // When the required type lives in this same assembly, that assembly is scanned only
            // once, so no type is returned twice.
            if (!string.Equals(fromAssembly.FullName, executingAssembly.FullName))
            {
                assemblies.Add(executingAssembly);
            }

            return GetImplementationTypes<TRequired>(assemblies, abstractTypes);
        }

        public static IEnumerable<Type> GetImplementationTypes<TRequired>(IEnumerable<Assembly> assemblies, params Type[] abstractTypes)
        {
            foreach (var assembly in assemblies)
            {
                foreach (var type in assembly.GetTypes().Where(type =>
                         {
                             // Interfaces and abstract classes are skipped; an empty abstractTypes
                             // list applies no extra filter, and otherwise matching any one of the
                             // listed types is enough.
                             return type != null
                                    && !type.IsInterface
                                    && !type.IsAbstract
                                    && typeof(TRequired).IsAssignableFrom(type)
                                    && (abstractTypes.Length == 0 || abstractTypes.Any(at => at.IsAssignableFrom(type)));
                         }))
                {
                    yield return type;
                }
            }
        }
    }
}
