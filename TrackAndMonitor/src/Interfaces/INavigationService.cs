/*
 * Declares page navigation keyed by string. Configure maps a page key to a page Type, and
 * Initialize takes the NavigationPage. The other calls push, go back, insert, clear or show modal
 * pages by key, and reset the root to a login choices page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TrackAndMonitor.Interfaces
{
    public interface INavigationService
    {
        string CurrentPageKey { get; }

        void Clear(bool ignoreDashboard = false, bool ignoreCurrentPage = true);

        Task GoBack(bool animated = true);

        void NavigateTo(string pageKey, bool animated = true);

        void Configure(string pageKey, Type pageType);

        void Initialize(NavigationPage navigation);

        Task NavigateModalAsync(string pageKey, bool animated = true);

        Task NavigateModalAsync(string pageKey, object parameter, bool animated = true);

        Task<Page> GoBackModal();

        void NavigateToLoginChoicesPageAsRoot();

        void InsertPageBefore(string pageKey);
    }
}
