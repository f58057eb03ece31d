/*
 * Loads every language string from dbo.SYSLANGSTRING, through the main connection string, into an
 * in-memory table keyed by language. Each lookup is then answered from the table of the current UI
 * culture. LoadResources must run first. Until it does, and for a culture with no rows, every
 * lookup gives null. The key builders for models, packs and programs all end in
 * GetLocalizedString.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using VELVOLIO.AlviRia.Configuration;
using VELVOLIO.AlviRia.Core;

namespace VELVOLIO.AlviRia.Resource
{
    /// <summary>
    /// 由資料庫(dbo.SYSLANGSTRING)讀取語系字串, through the main connection string
    /// <para>
    /// Keys: "Model.{model}.{property}" ([ModelLang] on the property names the model, else the
    /// type name), with ".{metadata}" for metadata, "Pack.{packNo}.{langIndex}",
    /// "Program.{programNo}", and the keys that LanguageHelper builds (Enums., Code., Common., Database.)
    /// </para>
    /// </summary>
    public class DatabaseStringProvider : ILocalizedStringProvider
    {
        private Dictionary<string, Dictionary<string, string>> _resources =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public void LoadResources()
        {
            // The new table is filled aside and swapped in at the end, so lookups during a reload
            // keep the previous full set, and a failed load leaves that set in place. Languages
            // compare ignoring case; keys within a language compare with case.
            var resources = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            string connectionString = ConfigurationManager.ConnectionStrings[AlviRiaConfig.Database.MainConnStringName].ConnectionString;
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var comm = new SqlCommand("SELECT LANG,RS_KEY,RS_VALUE FROM dbo.SYSLANGSTRING", conn))
                using (var reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows with a null value are skipped, so their key is absent and its
                        // lookup gives null.
                        if (reader["RS_VALUE"] is DBNull)
                            continue;
                        string lang = reader["LANG"].ToString();
                        if (!resources.ContainsKey(lang))
                            resources.Add(lang, new Dictionary<string, string>());
                        // For a repeated language and key, the later row read overwrites the
                        // earlier one.
                        resources[lang][reader["RS_KEY"].ToString()] = reader["RS_VALUE"].ToString();
                    }
                }
            }
            _resources = resources;
        }

        public IDictionary<string, string> GetFrontEndResources()
        {
            // A copy, so callers changing it leave the loaded table untouched.
            return new Dictionary<string, string>(GetCurrentResources());
        }

        public string GetModelString(Type containerType, string propertyName)
        {
            return GetLocalizedString(GetModelKey(containerType, propertyName));
        }

        public string GetModelString(Type containerType, string propertyName, string metadataName)
        {
            return GetLocalizedString(GetModelKey(containerType, propertyName) + "." + metadataName);
        }

        public string GetPackString(string packNo, PrgLangIndexes langIndex)
        {
            return GetLocalizedString("Pack." + packNo + "." + langIndex);
        }

        public string GetProgramString(string programNo)
        {
            return GetLocalizedString("Program." + programNo);
        }

        public string GetLocalizedString(string key)
        {
            GetCurrentResources().TryGetValue(key, out string result);
            return result;
        }

        private static string GetModelKey(Type containerType, string propertyName)
        {
            // Example: property Amount on type Order gives Model.Order.Amount, or
            // Model.Sales.Amount when its [ModelLang] names Sales. A name that is not a public
            // property also falls back to the type name.
            var modelLang = containerType.GetProperty(propertyName)?.GetCustomAttribute<ModelLangAttribute>(true);
            return "Model." + (modelLang?.ModelName ?? containerType.Name) + "." + propertyName;
        }

        private Dictionary<string, string> GetCurrentResources()
        {
            // A culture with no loaded table gets a new empty dictionary.
            if (_resources.TryGetValue(LanguageHelper.GetCurrentUICultureName(), out var resources))
                return resources;
            return new Dictionary<string, string>();
        }
    }
}
