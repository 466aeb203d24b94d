// Part of the phone stand-in (no Android API): the contacts on the phone, read through the contacts
// provider (ContentResolver.Query), and the user picking one in the contact picker.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;

namespace AndroidStub
{
    public static partial class Phone
    {
        private const string ContactsUri = "content://com.android.contacts/";

        private static readonly List<(long Id, string Name, string[] Entries)> Contacts = new List<(long, string, string[])>();

        /// <summary>Adds a contact; each entry is a mobile number, or an e-mail address when it holds '@'.</summary>
        public static void AddContact(string name, params string[] entries)
        {
            lock (Contacts) Contacts.Add((Contacts.Count + 1, name, entries));
        }

        /// <summary>The user picks the contact with this name in the contact picker the app opened; false when none is open.</summary>
        public static bool PickContact(string name)
        {
            long id;
            lock (Contacts) id = Contacts.First(c => c.Name == name).Id;
            (Activity Activity, Intent Intent, int RequestCode) picker;
            lock (OpenedForResult)
            {
                int index = OpenedForResult.FindLastIndex(o => o.Intent.Action == Intent.ActionPick);
                if (index < 0) return false;
                picker = OpenedForResult[index];
                OpenedForResult.RemoveAt(index);
            }
            var data = new Intent().SetData(Android.Net.Uri.Parse($"{ContactsUri}contacts/{id}"));
            Run(() =>
            {
                picker.Activity.PerformActivityResult(picker.RequestCode, Result.Ok, data);
                picker.Activity.PerformResume();
            });
            return true;
        }

        /// <summary>
        /// The rows of contacts (_id, display_name), contacts/ID, data/phones or data/emails (contact_id, data1,
        /// data2 = type, data3 = label), filtered by a selection of the form "column = ?".
        /// </summary>
        internal static ICursor QueryContacts(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            var path = uri.ToString().Substring(ContactsUri.Length).Split('/');
            MatrixCursor cursor;
            lock (Contacts)
            {
                if (path[0] == "contacts")
                {
                    cursor = new MatrixCursor("_id", "display_name");
                    foreach (var c in Contacts.Where(c => path.Length == 1 || c.Id.ToString() == path[1]))
                        cursor.AddRow(c.Id.ToString(), c.Name);
                }
                else
                {
                    cursor = new MatrixCursor("contact_id", "data1", "data2", "data3");
                    bool emails = path[1] == "emails";
                    foreach (var c in Contacts)
                        foreach (var entry in c.Entries.Where(e => e.Contains('@') == emails))
                            cursor.AddRow(c.Id.ToString(), entry, emails ? "1" : "2", null);
                }
            }
            return selection == null ? cursor : cursor.Where(selection.Split('=')[0].Trim(), selectionArgs[0]);
        }
    }
}
