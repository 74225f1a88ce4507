// Part of the CMS stand-in (EPiServer.* is not served here): makes shared blocks content items.
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using EPiServer.Core;
using EPiServer.Core.Internal;

namespace EPiServer.StandIn;

/// <summary>
/// A shared block is a site block class that is also <see cref="IContent"/>. The CMS makes a
/// subclass of the site's block class at run time; so does the stand-in, with the interface
/// members read from and written to the block's <see cref="ContentState"/>.
/// </summary>
public static class SharedBlockContent
{
    private static readonly ConcurrentDictionary<Type, Type> Types = new();
    private static readonly ModuleBuilder Module = AssemblyBuilder
        .DefineDynamicAssembly(new AssemblyName("EPiServer.StandIn.SharedBlocks"), AssemblyBuilderAccess.Run)
        .DefineDynamicModule("SharedBlocks");

    /// <summary>Called by the generated members.</summary>
    public static ContentState State(ContentData content) => content.State;

    /// <summary>The content class for a type: itself, or for a block type its shared-block subclass.</summary>
    public static Type ContentClassOf(Type modelType)
        => typeof(BlockData).IsAssignableFrom(modelType) && !typeof(IContent).IsAssignableFrom(modelType)
            ? Types.GetOrAdd(modelType, Build)
            : modelType;

    private static Type Build(Type blockType)
    {
        lock (Module)
        {
            var interfaces = new[] { typeof(IContent), typeof(ILocalizable), typeof(IVersionable) };
            var builder = Module.DefineType(blockType.FullName + "_Shared", TypeAttributes.Public | TypeAttributes.Class, blockType, interfaces);
            builder.DefineDefaultConstructor(MethodAttributes.Public);
            var stateOf = typeof(SharedBlockContent).GetMethod(nameof(State))!;
            foreach (var property in interfaces.SelectMany(i => i.GetProperties()))
            {
                var stateProperty = typeof(ContentState).GetProperty(property.Name)!;
                var propertyBuilder = builder.DefineProperty(property.DeclaringType!.Name + "." + property.Name, PropertyAttributes.None, property.PropertyType, null);
                const MethodAttributes attributes = MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final
                    | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;

                var getter = builder.DefineMethod("get_" + property.Name, attributes, property.PropertyType, Type.EmptyTypes);
                var il = getter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, stateOf);
                il.Emit(OpCodes.Callvirt, stateProperty.GetGetMethod()!);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(getter, property.GetGetMethod()!);
                propertyBuilder.SetGetMethod(getter);

                var setter = builder.DefineMethod("set_" + property.Name, attributes, typeof(void), [property.PropertyType]);
                il = setter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, stateOf);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Callvirt, stateProperty.GetSetMethod()!);
                il.Emit(OpCodes.Ret);
                builder.DefineMethodOverride(setter, property.GetSetMethod()!);
                propertyBuilder.SetSetMethod(setter);
            }
            return builder.CreateType();
        }
    }
}
