/*
 * Pairs a contact type with a label and a value, and picks its icon string from the resources of
 * the running Xamarin.Forms application.
 */
using System;

namespace TrackAndMonitor.Models
{
    public class ContactTypeModel
    {
        public ContactModel.ContactType Type { get; set; }
        public string TypeIcon 
        { 
            get
            {
                // Email maps to EmailIcon and every other type to PhoneIcon. A resource that is
                // not a string gives null.
                if(Type == ContactModel.ContactType.Email)
                {
                    return Xamarin.Forms.Application.Current.Resources["EmailIcon"] as string;
                }

                return Xamarin.Forms.Application.Current.Resources["PhoneIcon"] as string;
            } 
        }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
