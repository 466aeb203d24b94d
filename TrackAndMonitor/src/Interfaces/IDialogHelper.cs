/*
 * Declares the app's dialog calls: plain OK dialogs, OK dialogs with an accept action,
 * accept/cancel and OK/cancel dialogs with optional callbacks, a CMS text lookup and a default
 * error page. The NonCMS variants return void, while several Task-returning overloads take an
 * isCMSKeyAsArg flag that defaults to true.
 */
using System;
using System.Threading.Tasks;

namespace TrackAndMonitor.Interfaces
{
    public interface IDialogHelper
    {
        Task ShowOkDialog(string title, string msg);
        void ShowNonCMSOkDialog(string title, string msg, string ok = "Ok");
        void ShowNonCMSOkActionDialog(string title, string msg, string ok = "Ok", Action acceptAction = null);
        Task ShowOkActionDialog(string title, string msg, Action acceptAction = null, bool isCMSKeyAsArg = true);
        Task ShowOkActionDialog(string title, string msg, string acceptLabel, Action acceptAction = null, bool isCMSKeyAsArg = true);
        Task ShowAcceptCancelActionDialog(string title, string msg, string acceptLabel, Action acceptAction = null, Action cancelAction = null);
        Task ShowOkCancelActionDialog(string title, string msg, string acceptLabel, string cancelLabel, Action acceptAction = null, Action cancelAction = null, bool isCMSKeyAsArg = true);
        Task<string> GetCMSValue(string text);
        void LoadDefaultErrorPage(string msg = "");
    }
}
