/*
 * Lets shared code pick a phone contact: OpenContactPicker stores a callback in a static field and
 * starts the system picker under request code 101. The activity result handler is expected to test
 * the code with IsContactPickIntent and then call ActivityResult, which reads the chosen contact's
 * name, phone numbers and emails through ContentResolver queries and passes the resulting
 * ContactModel to the stored callback. Only numbers accepted by IsValidAUMobile and addresses
 * accepted by IsValidEmail are kept. Without a prior OpenContactPicker call, ActivityResult does
 * nothing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Text;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Models;
using Xamarin.Forms;

namespace TrackAndMonitor.Droid.Services
{
    public class DroidContactPicker
    {
        /// <summary>
        /// 101 is the request code tying the picker's result back to this class.
        /// </summary>
        private struct RequestCodes
        {
            public const int ContactPicker = 101;
        }

        #region Fields

        /// <summary>
        /// One static slot: a second OpenContactPicker replaces the earlier callback, and nothing
        /// clears it after use.
        /// </summary>
        private static Action<ContactModel> contactPicked;

        #endregion

        #region Methods

        public static bool IsContactPickIntent(int code)
        {
            return code == RequestCodes.ContactPicker;
        }

        /// <summary>
        /// Yields null when ActivityContext is not a MainActivity.
        /// </summary>
        static Activity CurrentActivity => MainActivity.ActivityContext as MainActivity;

        /// <summary>
        /// The callback also receives null when the lookup finds no rows or throws.
        /// </summary>
        public static void ActivityResult(int requestCode, Intent data)
        {
            if (contactPicked == null)
            {
                return;
            }

            if (requestCode == RequestCodes.ContactPicker)
            {
                contactPicked.Invoke(GetContactFromUri(data.Data));
            }
        }

        static ContactModel GetContactFromUri(Android.Net.Uri contactUri)
        {
            try
            {
                // We should query the URI - the contact list
                ICursor cursor = MainActivity.ActivityContext.ContentResolver.Query(contactUri, null, null, null, null);
                // An empty cursor means no contact row, so null is returned after closing it.
                if (cursor.MoveToFirst())
                {
                    // Create a new Contact Model we can fill
                    ContactModel contact = new ContactModel();

                    // The same ContactModel is reused for every row, so FirstName and Contacts end
                    // up holding the last row's values.
                    do
                    {
                        // Get the name
                        string contactId = cursor.GetString(cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Id));
                        contact.FirstName = cursor.GetString(cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName));

                        // Find out how many numbers they have
                        IList<ContactTypeModel> cons = new List<ContactTypeModel>();
                        ContactTypeModel con;
                        // The "= ?" selection binds contactId as an argument, limiting rows to
                        // this contact's phone entries.
                        ICursor cp = MainActivity.ActivityContext.ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, ContactsContract.Data.InterfaceConsts.ContactId + " = ?", new[] { contactId }, null);
                        if (cp.MoveToFirst())
                        {
                            do
                            {
                                string number = cp.GetString(cp.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Number));

                                // Aus mobile
                                if (Validations.IsValidAUMobile(number))
                                {
                                    con = new ContactTypeModel()
                                    {
                                        Type = ContactModel.ContactType.Mobile,
                                        Value = number
                                    };

                                    PhoneDataKind type = (PhoneDataKind)cp.GetInt(cp.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type));
                                    // GetTypeLabel returns the stored custom label for a custom
                                    // type and the standard localized label otherwise.
                                    con.Label = ContactsContract.CommonDataKinds.Phone.GetTypeLabel(MainActivity.ActivityContext.Resources, type, cp.GetString(cp.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Label)));
                                    cons.Add(con);
                                }
                            }
                            while (cp.MoveToNext());
                        }
                        cp.Close();

                        // Find out how many emails they have
                        ICursor ce = MainActivity.ActivityContext.ContentResolver.Query(ContactsContract.CommonDataKinds.Email.ContentUri, null, ContactsContract.Data.InterfaceConsts.ContactId + " = ?", new[] { contactId }, null);
                        if (ce.MoveToFirst())
                        {
                            do
                            {
                                string email = ce.GetString(ce.GetColumnIndex(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data));
                                // Emails failing the check are skipped; kept ones all share the
                                // fixed label.
                                if (Validations.IsValidEmail(email))
                                {
                                    con = new ContactTypeModel()
                                    {
                                        Type = ContactModel.ContactType.Email,
                                        Label = "Email Address",
                                        Value = email
                                    };
                                    cons.Add(con);
                                }
                            }
                            while (ce.MoveToNext());
                        }
                        ce.Close();

                        contact.Contacts = cons;
                    }
                    while (cursor.MoveToNext());

                    cursor.Close();
                    return contact;
                }
                else
                {
                    // no results
                    cursor.Close();
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any query failure is passed to Track with this tag and turned into a null
                // result.
                e.Track("GetContactFromUri Exception");
                return null;
            }
        }


        public static void OpenContactPicker(Action<ContactModel> callback)
        {
            contactPicked = callback;

            // Picking from the Contacts URI returns a contact URI in the result data, which
            // GetContactFromUri queries.
            Intent contactPicker = new Intent(Intent.ActionPick, ContactsContract.Contacts.ContentUri);
            CurrentActivity.StartActivityForResult(contactPicker, RequestCodes.ContactPicker);
        }

        #endregion
    }
}
