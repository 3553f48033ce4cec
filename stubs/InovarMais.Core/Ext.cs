// Stands in for the maker's InovarMais.Core library (InovarMais.Core.Ext.InovarLoginManager): the
// school platform's sign-in, an outside service. This stand-in knows only the accounts of the
// appSetting "InovarPlataformaContas" ("login:password;login2:password2", empty by default), so by
// default it validates nobody.
using System;
using System.Configuration;
using InovarMais.Core.Shared;

namespace InovarMais.Core.Ext
{
    public static class InovarLoginManager
    {
        public class ValidationStatus
        {
            public bool Valid;
            public bool UserInovar;
            public string UserName;
        }

        /// <summary>Checks "login:password" against the configured platform accounts.</summary>
        public static ValidationStatus Validate(string userColonPassword, AppItem app, string siteBase, string escolaAtiva)
        {
            var result = new ValidationStatus { Valid = false, UserInovar = false, UserName = "" };
            int sep = (userColonPassword ?? "").IndexOf(':');
            if (sep <= 0) return result;
            string login = userColonPassword.Substring(0, sep), password = userColonPassword.Substring(sep + 1);
            foreach (var account in (ConfigurationManager.AppSettings["InovarPlataformaContas"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = account.IndexOf(':');
                if (i <= 0) continue;
                if (string.Equals(account.Substring(0, i).Trim(), login, StringComparison.OrdinalIgnoreCase) && account.Substring(i + 1) == password)
                {
                    result.Valid = true;
                    result.UserInovar = true;
                    result.UserName = account.Substring(0, i).Trim();
                    break;
                }
            }
            return result;
        }
    }
}
