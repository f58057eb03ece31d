/*
 * Maps the database element and its nested databaseSettings list onto typed properties, each read
 * from and written to the ConfigurationElement property bag by its attribute name. DatabaseConfig
 * supplies default connection-string names and a cache type name when attributes are absent, and
 * AlviRiaConfig uses MainConnStringName to find the connection string for LoadFromDatabase.
 * DatabaseSettingCollection holds DatabaseSetting entries keyed by Name, filled from add, remove
 * and clear child elements, and wraps the base collection's add, lookup and remove methods.
 */
using System.Configuration;

namespace VELVOLIO.AlviRia.Configuration
{
    /// <summary>
    /// 代表著資料庫的<configuration>設定
    /// </summary>
    public sealed class DatabaseConfig : ConfigurationElement
    {
        /// <summary>
        /// Master Connection String的名稱
        /// </summary>
        [ConfigurationProperty("mainConnStringName", DefaultValue = "AlviRia")]
        public string MainConnStringName
        {
            // When the attribute is absent the getter returns the DefaultValue, "AlviRia", which
            // is the name AlviRiaConfig looks up among the connection strings.
            get { return (string)base["mainConnStringName"]; }
            set { base["mainConnStringName"] = value; }
        }

        /// <summary>
        /// Slaving Connection String的名稱
        /// </summary>
        [ConfigurationProperty("slaveConnStringName", DefaultValue = "AlviRiaSlave")]
        public string SlaveConnStringName
        {
            get { return (string)base["slaveConnStringName"]; }
            set { base["slaveConnStringName"] = value; }
        }

        /// <summary>
        /// DbContext快取型別
        /// </summary>
        [ConfigurationProperty("dbContextCacheType", DefaultValue = "VELVOLIO.AlviRia.Caching.PerRequestCacheManager,VELVOLIO.AlviRia")]
        public string DbContextCacheType
        {
            // Only the text is held here: an assembly-qualified "Type,Assembly" name, not a loaded
            // type.
            get { return (string)base["dbContextCacheType"]; }
            set { base["dbContextCacheType"] = value; }
        }

        /// <summary>
        /// 自動產生的分公司資料庫與列屬性
        /// </summary>
        [ConfigurationProperty("databaseSettings")]
        public DatabaseSettingCollection DatabaseSettings
        {
            get { return (DatabaseSettingCollection)base["databaseSettings"]; }
            set { base["databaseSettings"] = value; }
        }
    }

    /// <summary>
    /// 代表著資料庫與列屬性
    /// </summary>
    public class DatabaseSetting : ConfigurationElement
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public DatabaseSetting()
        { }

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="name">分公司代碼</param>
        public DatabaseSetting(string name)
        {
            // Sets the key up front, so the element can be added to the collection straight away.
            Name = name;
        }

        /// <summary>
        /// 分公司代碼
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            // IsKey makes this the identity the collection uses; IsRequired makes an entry without
            // a name attribute a configuration error at load time.
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        /// <summary>
        /// Entity FrameWork的Metadata
        /// </summary>
        [ConfigurationProperty("efMetadata", IsRequired = false)]
        public string EfMetadata
        {
            get { return (string)base["efMetadata"]; }
            set { base["efMetadata"] = value; }
        }
    }

    /// <summary>
    /// 代表著資料庫與列屬性的集合
    /// </summary>
    [ConfigurationCollection(typeof(DatabaseSetting))]
    public class DatabaseSettingCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public DatabaseSettingCollection()
        { }

        /// <summary>
        /// Collection型態，此值固定為AddRemoveClearMap
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // AddRemoveClearMap means the config file edits the collection with add, remove
                // and clear child elements, matched by Name.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        /// <summary>
        /// 建立新的ConfigurationElement
        /// </summary>
        /// <returns>新的DatabaseSetting</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new DatabaseSetting();
        }

        /// <summary>
        /// 建立新的ConfigurationElement
        /// </summary>
        /// <param name="elementName">element名稱</param>
        /// <returns>新的ConfigurationElement</returns>
        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new DatabaseSetting(elementName);
        }

        /// <summary>
        /// 取得Element Key值，在此為Name Attribute的值
        /// </summary>
        /// <param name="element">傳入的Element</param>
        /// <returns>object</returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Every lookup, removal and duplicate check in this collection goes through this Name
            // key.
            return ((DatabaseSetting)element).Name;
        }

        /// <summary>
        /// 依名稱透過索引式取得資料庫設定
        /// </summary>
        /// <param name="name">分公司代碼</param>
        /// <returns>對應的資料庫設定</returns>
        public new DatabaseSetting this[string name]
        {
            get
            {
                return (DatabaseSetting)BaseGet(name);
            }

            set
            {
                // The lookup uses the name argument, but the value is added under its own Name:
                // this["A"] = new DatabaseSetting("B") removes an existing "A" and then adds "B".
                if (BaseGet(name) != null)
                {
                    BaseRemove(name);
                }

                BaseAdd(value);
            }
        }

        /// <summary>
        /// 尋找指定項目的索引鍵
        /// </summary>
        /// <param name="database">目標</param>
        /// <returns>索引鍵</returns>
        public int IndexOf(DatabaseSetting database)
        {
            return BaseIndexOf(database);
        }

        /// <summary>
        /// 加入項目至集合中
        /// </summary>
        /// <param name="database">目標</param>
        public void Add(DatabaseSetting database)
        {
            BaseAdd(database);
        }

        /// <summary>
        /// 加入項目至集合中
        /// </summary>
        /// <param name="element">目標</param>
        protected override void BaseAdd(ConfigurationElement element)
        {
            // Passing false for throwIfExists means adding a Name already present does not throw
            // on that account; both Add and the indexer setter route through here.
            BaseAdd(element, false);
        }

        /// <summary>
        /// 由集合中移除指定的項目
        /// </summary>
        /// <param name="database">目標</param>
        public void Remove(DatabaseSetting database)
        {
            // An element not in the collection is ignored; one that is gets removed by its Name
            // key.
            if (BaseIndexOf(database) >= 0)
                BaseRemove(database.Name);
        }

        /// <summary>
        /// 由集合中移除指定位置的項目
        /// </summary>
        /// <param name="index">索引鍵</param>
        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        /// <summary>
        /// 依指定索引鍵移除項目
        /// </summary>
        /// <param name="name">索引鍵</param>
        public void Remove(string name)
        {
            BaseRemove(name);
        }

        /// <summary>
        /// 移除項目集合中的所有物件
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }
    }
}
