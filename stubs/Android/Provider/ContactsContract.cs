// Stand-in for Android's Android.Provider.ContactsContract (Mono.Android): the contacts provider's URIs and
// column names, and the phone-type labels. Queries go to the phone's contacts (ContentResolver.Query).
using Android.Content.Res;

namespace Android.Provider
{
    /// <summary>
    /// Defines five of the platform's phone types; Mono.Android's enum also has fax, pager and
    /// other types, and GetTypeLabel here names any of those Custom.
    /// </summary>
    public enum PhoneDataKind
    {
        Custom = 0,
        Home = 1,
        Mobile = 2,
        Work = 3,
        Other = 7
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
            }
        }

        public static class Data
        {
            public static class InterfaceConsts
            {
                public const string ContactId = "contact_id";
            }
        }

        public static class CommonDataKinds
        {
            /// <summary>
            /// GetTypeLabel ignores res and returns the member's name, where Android reads a
            /// localised label from resources.
            /// </summary>
            public static class Phone
            {
                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");

                public static class InterfaceConsts
                {
                    public const string Number = "data1";
                    public const string Type = "data2";

                    /// <summary>The custom label of a phone number.</summary>
                    public const string Label = "data3";
                }

                /// <summary>The custom label for a custom type, else the type's name (e.g. "Mobile").</summary>
                public static string GetTypeLabel(Resources res, PhoneDataKind type, string label)
                    => type == PhoneDataKind.Custom && !string.IsNullOrEmpty(label) ? label
                        : System.Enum.IsDefined(type) ? type.ToString() : PhoneDataKind.Custom.ToString();
            }

            public static class Email
            {
                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/emails");

                public static class InterfaceConsts
                {
                    public const string Data = "data1";
                }
            }
        }
    }
}
