using InovarMais.Core.Shared;

namespace InvDAL
{
    /// <summary>
    /// Checks a user name and password against the school platform, for platform users that
    /// have no local account.
    /// </summary>
    public static class InovarLoginManager
    {
        public class ValidationStatus
        {
            public bool Valid { get; set; }
            public string UserName { get; set; }
        }

        public static ValidationStatus Validate(string userName, string password, AppItem app)
        {
            var st = InovarMais.Core.Ext.InovarLoginManager.Validate(userName + ":" + password, app, "", "");
            return new ValidationStatus { Valid = st.Valid && st.UserInovar, UserName = st.UserName };
        }
    }
}
