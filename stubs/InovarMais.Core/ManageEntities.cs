// Stands in for the maker's InovarMais.Core library (InovarMais.Core.ManageEntities.ApiEndPoint):
// the addresses of the maker's other applications, here from the appSetting "ApiEndPoints"
// ("BPM=http://…;Airc=http://…", empty by default).
using System;
using System.Collections.Generic;
using System.Configuration;
using InovarMais.Core.Shared;

namespace InovarMais.Core.ManageEntities
{
    public class ApiEndPoint
    {
        public class Item
        {
            public AppItem App { get; set; }
            public string URL { get; set; }
        }

        /// <summary>The configured addresses; unknown application names are skipped.</summary>
        public List<Item> Get()
        {
            var list = new List<Item>();
            foreach (var entry in (ConfigurationManager.AppSettings["ApiEndPoints"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = entry.IndexOf('=');
                AppItem app;
                if (i > 0 && Enum.TryParse(entry.Substring(0, i).Trim(), true, out app))
                    list.Add(new Item { App = app, URL = entry.Substring(i + 1).Trim() });
            }
            return list;
        }
    }
}
