// Stands in for SubSonic 2's provider configuration (DataService, DataProvider and the
// <SubSonicService> configuration section). Configuration:
//   <section name="SubSonicService" type="SubSonic.SubSonicSection, Stubs"/>
//   <SubSonicService defaultProvider="Inventario"><providers>
//     <add name="Inventario" connectionStringName="Inventario"/> …
//   </providers></SubSonicService>
// with each connectionStringName in <connectionStrings>. Other attributes are accepted and ignored.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace SubSonic
{
    public class SubSonicSection : ConfigurationSection
    {
        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider { get { return (string)this["defaultProvider"]; } }

        [ConfigurationProperty("providers")]
        public ProviderElementCollection Providers { get { return (ProviderElementCollection)this["providers"]; } }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value) { return true; }
    }

    public class ProviderElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("connectionStringName")]
        public string ConnectionStringName { get { return (string)this["connectionStringName"]; } }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value) { return true; }
    }

    [ConfigurationCollection(typeof(ProviderElement))]
    public class ProviderElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() { return new ProviderElement(); }
        protected override object GetElementKey(ConfigurationElement element) { return ((ProviderElement)element).Name; }
    }

    /// <summary>A named database: the connection string its tables and queries use.</summary>
    public class DataProvider
    {
        public DataProvider(string name, string connectionStringName)
        {
            Name = name;
            ConnectionStringName = string.IsNullOrEmpty(connectionStringName) ? name : connectionStringName;
        }

        public string Name { get; private set; }
        public string ConnectionStringName { get; private set; }

        public string DefaultConnectionString
        {
            get
            {
                var cs = ConfigurationManager.ConnectionStrings[ConnectionStringName];
                if (cs == null || string.IsNullOrEmpty(cs.ConnectionString))
                    throw new ConfigurationErrorsException("SubSonic provider '" + Name + "': connection string '" + ConnectionStringName + "' is missing");
                return cs.ConnectionString;
            }
        }
    }

    public static class DataService
    {
        private static readonly Lazy<List<DataProvider>> Providers = new Lazy<List<DataProvider>>(() =>
        {
            var section = ConfigurationManager.GetSection("SubSonicService") as SubSonicSection;
            var list = new List<DataProvider>();
            if (section == null) return list;
            foreach (ProviderElement e in section.Providers) list.Add(new DataProvider(e.Name, e.ConnectionStringName));
            // The default provider goes first.
            var def = list.FirstOrDefault(p => string.Equals(p.Name, section.DefaultProvider, StringComparison.OrdinalIgnoreCase));
            if (def != null) { list.Remove(def); list.Insert(0, def); }
            return list;
        });

        /// <summary>The provider of that name (case ignored); without one, a connection string of that name.</summary>
        public static DataProvider GetInstance(string providerName)
        {
            var p = Providers.Value.FirstOrDefault(x => string.Equals(x.Name, providerName, StringComparison.OrdinalIgnoreCase));
            if (p != null) return p;
            if (ConfigurationManager.ConnectionStrings[providerName] != null) return new DataProvider(providerName, providerName);
            throw new ConfigurationErrorsException("SubSonic provider '" + providerName + "' is not configured");
        }

        /// <summary>The default provider (defaultProvider, else the first one).</summary>
        public static DataProvider Provider
        {
            get
            {
                if (Providers.Value.Count == 0) throw new ConfigurationErrorsException("No SubSonic provider is configured");
                return Providers.Value[0];
            }
        }
    }
}
