/*
 * Holds the signed-in session as static state (tokens, domain, user, database, employee, team and
 * server check) and answers page and element permission checks. Both checks share ElevateSecurity.
 * Whichever check runs first loads it from UserAccessDAL, and later checks reuse it. The setters
 * are internal, so only this assembly fills the session.
 */
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.Models;
using FacilityManager.Tasks;

namespace FacilityManager.Utils
{
    public static class FMSession
    {
        /// <summary>
        /// Marked so that GetFilteredProperties leaves this property out of reflected property
        /// lists.
        /// </summary>
        [SkipPropertyAttribute]
        public static string FirebaseToken { get; internal set; }

        public static string Domain { get; internal set; }


        public static string UserEmail { get; internal set; }

        public static string AccessToken { get; internal set; }

        public static string DatabaseName { get; internal set; }

        public static Security ElevateSecurity { get; internal set; }

        public static Employee Employee { get; internal set; }

        public static long TeamId { get; internal set; }

        public static ServerDifferenceTask ServerCheck { get; internal set; }

        public static bool CheckPagePermission(string id)
        {
            // Loaded once and cached. Setting ElevateSecurity back to null makes the next check
            // reload it from UserAccessDAL.
            if (ElevateSecurity == null)
            {
                var udao = new UserAccessDAL();
                ElevateSecurity = new Security
                {
                    page = udao.GetPageAccess(),
                    element = udao.GetElementAccess()
                };
            }

            // Ids match with case-sensitive Equals, and the first matching entry wins.
            var page = ElevateSecurity.page.FirstOrDefault(p => p.accessId.Equals(id));

            // Pages are allowed by default. Only an entry whose access is "deny", in any case,
            // blocks the page.
            if (page == null)
            {
                return true;
            }
            else
            {
                if (page.access.Equals("deny", System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public static bool CheckElementPermission(string id)
        {
            if (ElevateSecurity == null)
            {
                var udao = new UserAccessDAL();
                ElevateSecurity = new Security
                {
                    page = udao.GetPageAccess(),
                    element = udao.GetElementAccess()
                };
            }

            var element = ElevateSecurity.element.FirstOrDefault(e => e.accessId.Equals(id));

            // An element with no entry, or with null access, is allowed, except FM_EDITNOTES.
            // FM_EDITNOTES is denied unless it has an entry with some other access value.
            if (element == null || element.access == null)
            {
                if ("FM_EDITNOTES".Equals(id))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // "hidden" and "readonly", in any case, both count as no permission. Any other
                // value allows the element.
                if (element.access.Equals("hidden", System.StringComparison.OrdinalIgnoreCase) || element.access.Equals("readonly", System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
