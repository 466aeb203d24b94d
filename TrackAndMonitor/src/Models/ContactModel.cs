/*
 * Describes a contact by first and last name with a list of contact entries. It also records the
 * chosen entry's value, whether that entry is Mobile or Email, and a flag for a choice made among
 * several contacts.
 */
using System.Collections.Generic;

namespace TrackAndMonitor.Models
{
    public class ContactModel
    {
        public enum ContactType
        {
            Mobile,
            Email
        }

        public const string EMAIL_DISPLAY_LBL = "Email Address";

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public IList<ContactTypeModel> Contacts { get; set; }

        public string SelectedContactValue { get; set; }
        public ContactType SelectedContactType { get; set; }
        public bool IsSelectedFromMutlipleContact { get; set; }

        /// <summary>
        /// Counts every entry in Contacts as it stands, so three entries give 3; a null list gives
        /// 0.
        /// </summary>
        public int GetValidMobileAndEmailsCount()
        {
            int count = 0;

            if (Contacts != null)
            {
                count = Contacts.Count;
            }

            return count;
        }
    }
}
