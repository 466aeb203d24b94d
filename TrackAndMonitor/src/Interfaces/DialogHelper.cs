/*
 * Builds alert dialogs and hands them off by sending a DisplayAlertMessage under "ShowAlert" from
 * Application.Current through MessagingCenter, so whatever subscribes to that message does the
 * displaying. Accept and cancel callbacks are attached to the message's OnCompleted event, which
 * receives whether the user accepted. Text can be used as given or treated as CMS keys and
 * resolved through GetCMSValue. When a CmsKeyValueNotFoundException is caught, it is tracked and a
 * modal error page is shown instead of the alert.
 */
using System;
using System.Threading.Tasks;
using TrackAndMonitor.Exceptions;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Models;
using Xamarin.Forms;

namespace TrackAndMonitor.Interfaces
{
    public class DialogHelper : IDialogHelper
    {
        public async Task ShowOkDialog(string title, string msg)
        {
            try
            {
                // The initializer awaits the lookups one after another (title, message, then
                // "Ok"); Cancel is set to an empty string.
                var alertMsg = new DisplayAlertMessage
                {
                    Title = await GetCMSValue(title),
                    Message = await GetCMSValue(msg),
                    Accept = await GetCMSValue("Ok"),
                    Cancel = ""
                };
                // The message is only posted here; this method completes without waiting for the
                // user to answer.
                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
            }
            catch (CmsKeyValueNotFoundException e)
            {
                e.Track();
                LoadDefaultErrorPage("");
            }
        }

        public void ShowNonCMSOkDialog(string title, string msg, string ok = "Ok")
        {
            var alertMsg = new DisplayAlertMessage
            {
                Title = title,
                Message = msg,
                Accept = ok,
            };
            MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
        }

        public void ShowNonCMSOkActionDialog(string title, string msg, string ok = "Ok", Action acceptAction = null)
        {
            var alertMsg = new DisplayAlertMessage
            {
                Title = title,
                Message = msg,
                Accept = ok,
            };

            // The accept flag is ignored, so acceptAction runs however the dialog is closed.
            alertMsg.OnCompleted += (accept =>
            {
                acceptAction?.Invoke();
            });

            MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
        }

        public async Task ShowOkActionDialog(string title, string msg, Action acceptAction = null, bool isCMSKeyAsArg = false)
        {
            try
            {
                // Title and message are looked up only when isCMSKeyAsArg is true, but the Accept
                // label is always resolved from the CMS key "Ok".
                var alertMsg = new DisplayAlertMessage
                {
                    Title = isCMSKeyAsArg? await GetCMSValue(title) : title,
                    Message = isCMSKeyAsArg? await GetCMSValue(msg) : msg,
                    Accept = await GetCMSValue("Ok"),
                };
                alertMsg.OnCompleted += (accept =>
                {
                    acceptAction?.Invoke();
                });

                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
            }
            catch (CmsKeyValueNotFoundException e)
            {
                e.Track();
                LoadDefaultErrorPage("");
            }
        }

        public async Task ShowOkActionDialog(string title, string msg, string acceptLabel, Action acceptAction = null, bool isCMSKeyAsArg = false)
        {
            try
            {
                var alertMsg = new DisplayAlertMessage
                {
                    Title = isCMSKeyAsArg? await GetCMSValue(title) : title,
                    Message = isCMSKeyAsArg? await GetCMSValue(msg) : msg,
                    Accept = isCMSKeyAsArg? await GetCMSValue(acceptLabel) : acceptLabel,
                };
                alertMsg.OnCompleted += (accept =>
                {
                    acceptAction?.Invoke();
                });
                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
            }
            catch (CmsKeyValueNotFoundException e)
            {
                e.Track();
                LoadDefaultErrorPage("");
            }
        }

        public async Task ShowAcceptCancelActionDialog(string title, string msg, string acceptLabel, Action acceptAction = null, Action cancelAction = null)
        {
            // isCMSKeyAsArg keeps its default of false here, so all four labels, including the
            // literal "Cancel", are shown as given.
            await ShowOkCancelActionDialog(title, msg, acceptLabel, "Cancel", acceptAction, cancelAction);
        }

        public async Task ShowOkCancelActionDialog(string title, string msg, string acceptLabel = "Ok", string cancelLabel = "Cancel", Action acceptAction = null, Action cancelAction = null, bool isCMSKeyAsArg = false)
        {
            try
            {
                var alertMsg = new DisplayAlertMessage
                {
                    Title = isCMSKeyAsArg? await GetCMSValue(title) : title,
                    Message = isCMSKeyAsArg? await GetCMSValue(msg) : msg,
                    Accept = isCMSKeyAsArg? await GetCMSValue(acceptLabel) : acceptLabel,
                    Cancel = isCMSKeyAsArg? await GetCMSValue(cancelLabel) : cancelLabel
                };
                // OnCompleted picks one callback: accept true runs acceptAction, false runs
                // cancelAction, and either may be null.
                alertMsg.OnCompleted += (accept =>
                {

                    if (accept)
                    {
                        acceptAction?.Invoke();
                    }
                    else
                    {
                        cancelAction?.Invoke();
                    }
                });

                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
            }
            catch (CmsKeyValueNotFoundException e)
            {
                e.Track();
                LoadDefaultErrorPage(e.Message);
            }
        }

        public async Task<string> GetCMSValue(string text)
        {
            try
            {
                // Any exception from the lookup is tracked, and the key itself is returned as the
                // display text. A failed lookup therefore shows the raw key, and callers' catch
                // blocks do not see it from this path.
                return await AppContext.DataService.CMSManager.GetValue(text);
            }
            catch (Exception e)
            {
                e.Track("CMS Exception for: " + text);
                return text;
            }
        }


        public async void LoadDefaultErrorPage(string msg = "")
        {
            var error = new ErrorDetails
            {
                Title = "Something Broke",
                Message = "Something is broken. We are fixing it. Try again later please.",
                ButtonTitle = "OK",
            };
            // Closing the error page pops the modal navigation stack once.
            error.OnCompleted = async obj =>
                {
                    await App.NavigationService.GoBackModal();
                };
            // The page is opened modally under the name "ErrorPage", with the ErrorDetails as its
            // argument.
            await App.NavigationService.NavigateModalAsync("ErrorPage", error, true);
        }
    }
}
