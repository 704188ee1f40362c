/*
 * Holds a user name and its SID string as settable properties.
 */
using System.Security.Principal;

namespace SC.Common
{
    public class LogonUser
    {
        public string UserName { get; set; }

        public string SID { get; set; }
    }
}
