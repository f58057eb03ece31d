using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

namespace VELVOLIO.AlviRia.Extensions
{
    /// <summary>
    /// Builds an empty subclass of the given type at runtime and returns an instance of it.
    /// </summary>
    internal class DynamicProxyGenerator
    {
        private const string DynamicAssemblyName = "DynamicAssembly";
        private const string DynamicModuleName = "DynamicAssemblyModule";
        private const string ProxyClassNameFormater = "{0}Proxy";

        /// <summary>
        /// One proxy type per base type, built on first use: Run-only dynamic assemblies stay loaded
        /// for the AppDomain's lifetime.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> ProxyTypes = new ConcurrentDictionary<Type, Type>();

        public static object CreateDynamicProxy(Type typeNeedProxy)
        {
            if (ProxyTypes.TryGetValue(typeNeedProxy, out Type proxyType))
                return Activator.CreateInstance(proxyType);

            AssemblyName assemblyName = new AssemblyName(DynamicAssemblyName);

            // The value of the enum named AssemblyBuilderAccess.RunAndSave will not compile in Silverlight
            AssemblyBuilderAccess access = AssemblyBuilderAccess.Run;

            // Dynamically create an assembly with "Run" status.
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, access);

            // For a single-module assembly, the module name is usually the assembly name plus an extension.
            ModuleBuilder mb = ab.DefineDynamicModule(DynamicModuleName);

            string proxyClassName = string.Format(ProxyClassNameFormater, typeNeedProxy.Name);

            // The base type must be public, not sealed, and have an accessible parameterless
            // constructor.
            TypeBuilder tb = mb.DefineType(proxyClassName, TypeAttributes.Public, typeNeedProxy);


            // define the paramterless constructor
            ConstructorBuilder constructor = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
            ILGenerator il = constructor.GetILGenerator();
            // The constructor calls the base parameterless constructor, so base field initializers
            // and constructor logic run.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeNeedProxy.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
            il.Emit(OpCodes.Ret);

            Type objectType = ProxyTypes.GetOrAdd(typeNeedProxy, tb.CreateType());

            object instance = Activator.CreateInstance(objectType);

            return instance;
        }
    }
}
