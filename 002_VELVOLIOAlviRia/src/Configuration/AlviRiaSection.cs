/*
 * Exposes the database child element of the alviRia/setting section as a DatabaseConfig, stored in
 * the base property bag under "database".
 */
using System.Configuration;

namespace VELVOLIO.AlviRia.Configuration
{
    /// <summary>
    /// AlviRia設定區段
    /// </summary>
    public sealed class AlviRiaSection : ConfigurationSection
    {
        /// <summary>
        /// database的節點
        /// </summary>
        [ConfigurationProperty("database")]
        public DatabaseConfig Database
        {
            get { return (DatabaseConfig)base["database"]; }
            set { base["database"] = value; }
        }
    }
}
