using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidStub;
using TrackAndMonitor.Models;
using Xunit;

namespace TrackAndMonitor.Tests.App
{
    public class ContactPickerTests
    {
        [Fact]
        public async Task OpenContactsReturnsThePickedContactWithItsValidMobilesAndEmails()
        {
            if (Phone.Activity == null)
            {
                Phone.DataDir = Directory.CreateTempSubdirectory("phone").FullName;
                Phone.LaunchApp();
                Phone.Settle();
            }
            Phone.AddContact("Sam Rivers", "0412 345 678", "02 9876 5432", "+61 498 765 432", "sam@example.com", "sam@");
            Task<ContactModel> picked = null;
            Phone.Run(() => picked = AppContext.OSHelperService.OpenContacts());

            Assert.True(Phone.PickContact("Sam Rivers"));
            var contact = await picked.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.Equal("Sam Rivers", contact.FirstName);
            // Of the five details, only the 04 number, the +61 4 number and the full email pass;
            // the 02 number and "sam@" are dropped.
            Assert.Equal(new[] { "Mobile: Mobile 0412 345 678", "Mobile: Mobile +61 498 765 432", "Email: Email Address sam@example.com" },
                contact.Contacts.Select(c => $"{c.Type}: {c.Label} {c.Value}"));
        }
    }
}
