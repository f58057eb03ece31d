/*
 * Lists assemblies already loaded into the current AppDomain and finds the types in them that are
 * assignable to a given base type. GetAssemblies filters the loaded set by the configured name
 * prefixes, by file location, by GAC membership and by an optional caller predicate.
 * FindDerivedTypes walks every type in that filtered set and stores the result for each base type
 * in a static dictionary guarded by a lock. Assemblies that are not loaded yet are not scanned, so
 * a result depends on what was loaded when the first lookup for that base type ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELVOLIO.AlviRia.Configuration;

namespace VELVOLIO.AlviRia.Core
{
    public static class AssemblyHelper
    {
        #region Variables

        /// <summary>
        /// Cache keyed only by base type. The first list built for a type is returned to every
        /// later caller, whatever containGAC, findNonPublic or finder they pass. All access goes
        /// through the lock in FindDerivedTypes.
        /// </summary>
        private static Dictionary<Type, IEnumerable<Type>> DerivedTypes = new Dictionary<Type, IEnumerable<Type>>();

        #endregion Variables

        #region Methods

        /// <summary>
        /// 取得程式集
        /// </summary>
        /// <param name="containGAC">是否要包含GAC中定義的Assembly</param>
        /// <param name="finder">附加的過慮條件</param>
        public static IEnumerable<Assembly> GetAssemblies(bool containGAC = false,Func<Assembly, bool> finder = null)
        {
            var cureentDomain = AppDomain.CurrentDomain;

            // only load assembly from Bin folder
            string binPath = cureentDomain.SetupInformation.CachePath ?? string.Empty;

            List<Assembly> list = new List<Assembly>();

            // 只取得指定prefix,可以透過app.config做細部調整
            List<string> loadAssemblyPrefix = AlviRiaConfig.LoadAssemblyPrefix;

            Assembly[] assemblies = cureentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                // 判斷符合 prefix
                if (!loadAssemblyPrefix.Any(prefix => assembly.FullName.StartsWith(prefix)))
                {
                    continue;
                }

                // 要排除動態,系統集中的Assembly
                if (assembly.IsDynamic || !assembly.Location.Contains(binPath))
                {
                    continue;
                }

                // 要排除GAC中定義的Assembly
                if (!containGAC && assembly.GlobalAssemblyCache)
                {
                    continue;
                }

                // 附加的過慮條件
                if (finder != null)
                {
                    if (!finder(assembly)) continue;
                }

                list.Add(assembly);
            }

            return list;
        }

        /// <summary>
        /// 取得程式集中指定留別的衍生類別
        /// </summary>
        /// <param name="baseType">Base類別</param>
        /// <param name="containGAC">是否要包含GAC中定義的Assembly</param>
        /// <param name="findNonPublic">是否要尋找非公開型別</param>
        /// <param name="finder">附加的過慮條件</param>
        public static IEnumerable<Type> FindDerivedTypes(Type baseType,bool containGAC = false,bool findNonPublic = false, Func<Assembly, bool> finder = null)
        {
            // The whole lookup and build runs under the lock, so concurrent first calls for the
            // same base type scan only once and the dictionary is never written by two threads at
            // the same time.
            lock (DerivedTypes)
            {
                bool cached = DerivedTypes.TryGetValue(baseType, out IEnumerable<Type> types);
                if (!cached)
                {
                    var list = new List<Type>();
                    foreach (var assembly in GetAssemblies(containGAC,finder))
                    {
                        foreach (var type in assembly.GetTypes())
                        {
                            // 忽略 current
                            if (type == baseType)
                            {
                                continue;
                            }

                            // 判斷是否要查詢非公開Type
                            if (type.IsNotPublic)
                            {
                                if (!findNonPublic)
                                {
                                    continue;
                                }
                            }
               
                            // 巢狀非公開Type
                            if (type.IsNestedPrivate)
                            {
                                if (!findNonPublic)
                                {
                                    continue;
                                }
                            }

                            // Abstract classes, interfaces derived from baseType and classes
                            // implementing an interface baseType all match, so a caller that
                            // creates instances from the results has to filter them.
                            if (baseType.IsAssignableFrom(type))
                            {
                                list.Add(type);
                            }
                        }
                    }

                    types = list;
                    DerivedTypes.Add(baseType, list);
                }

                // Reading back from the dictionary means a cached result and a freshly built one
                // are returned the same way, as the stored list instance.
                return types = DerivedTypes[baseType];
            }
        }

        /// <summary>
        /// 以字串名稱,取得型別
        /// </summary>
        public static Type GetTypeByName(string assemblyFullName, string classFullName)
        {
            string typeName = GetTypeName(assemblyFullName, classFullName);
            return Type.GetType(typeName);
        }

        /// <summary>
        /// 取得型別名稱
        /// </summary>
        public static string GetTypeName(string assemblyFullName, string classFullName)
        {
            // Builds an assembly-qualified name, e.g. class "A.B.C" in assembly "Lib" gives
            // "A.B.C, Lib", the form Type.GetType expects. GetTypeByName returns null when the
            // type cannot be resolved.
            string typeName = string.Format("{0}, {1}", classFullName, assemblyFullName);
            return typeName;
        }

        #endregion Methods
    }
}
