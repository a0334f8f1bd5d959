/*
 * Builds and caches, per type, a delegate that creates an instance through the type's
 * deserialization constructor taking SerializationInfo and StreamingContext. Generic types go
 * through reflection on the ConstructorInfo. Other types get a dynamic method that emits a direct
 * constructor call.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal static class CloneInstantiatorCache
    {
        private static readonly ConcurrentDictionary<Type, CloneInstantiator> typeToDeserialize =
            new ConcurrentDictionary<Type, CloneInstantiator>();

        public static CloneInstantiator GetCloneInstantiator(Type type)
        {
            if (typeToDeserialize.TryGetValue(type, out var instantiator))
            {
                return instantiator;
            }

            var constructorInfo = GetConstructorInfo(type);
            if (type.IsGenericType)
            {
                // Fall back to using the ConstructorInfo when using generics, since
                // MethodBuilder.CreateDelegate doesn't support generic methods.
                instantiator = (info, context) => constructorInfo.Invoke(new object[] {info, context});
            }
            else
            {
                instantiator = GenerateCloneInstantiator(constructorInfo);
            }

            // Two threads can build instantiators for the same type at once. TryAdd keeps the
            // first one stored, while each caller returns the one it built, and both call the same
            // constructor.
            typeToDeserialize.TryAdd(type, instantiator);
            return instantiator;
        }

        private static ConstructorInfo GetConstructorInfo(Type type)
        {
            ConstructorInfo constructorInfo = null;

            // DeclaredOnly limits the search to constructors declared on the type itself, public
            // or not. The first one with exactly the two expected parameter types wins.
            var allInstanceBindings = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var ctors = type.GetConstructors(allInstanceBindings);
            foreach (var constructor in ctors)
            {
                var parameters = constructor.GetParameters();
                if (parameters.Length != 2 || parameters[0].ParameterType != typeof(SerializationInfo) ||
                    parameters[1].ParameterType != typeof(StreamingContext))
                {
                    continue;
                }

                constructorInfo = constructor;
                break;
            }

            if (constructorInfo == null)
            {
                throw ExceptionHelper.InvalidOperation("Type '{0}' does not have a deserialization constructor.", type.FullName);
            }

            return constructorInfo;
        }

        private static CloneInstantiator GenerateCloneInstantiator(ConstructorInfo constructorInfo)
        {
            // The GUID gives each dynamic method a distinct name. Attaching the method to the
            // declaring type lets its IL reach a non-public constructor.
            var dm = new DynamicMethod(Guid.NewGuid().ToString(), typeof(object),
                new[] {typeof(SerializationInfo), typeof(StreamingContext)}, constructorInfo.DeclaringType);

            var il = dm.GetILGenerator();
            // The IL loads both arguments, calls the constructor with them and returns the new
            // object.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Newobj, constructorInfo);

            il.Emit(OpCodes.Ret);

            return (CloneInstantiator) dm.CreateDelegate(typeof(CloneInstantiator));
        }
    }
}
