/*
 * Keeps a table from string keys to page types and drives one NavigationPage with it. Configure
 * fills the table and Initialize supplies the NavigationPage; every navigation method uses that
 * page, so Initialize has to run first, and every key used must be configured. Each push builds a
 * new page through CreatePage, which looks up the key and creates the page by reflection.
 * CurrentPageKey maps the displayed page's type back to its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TrackAndMonitor.Interfaces;
using Xamarin.Forms;

namespace TrackAndMonitor.Services
{
    /// <summary>
    /// Navigates by page key inside the app's NavigationPage; a page opened with a parameter gets it in its constructor.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Configuring a key again replaces its type.
        /// </summary>
        private readonly Dictionary<string, Type> _pagesByKey = new Dictionary<string, Type>();
        private NavigationPage _navigation;

        /// <summary>
        /// Gives null when no key matches or Initialize has not run; when two keys share a type,
        /// the first one enumerated wins.
        /// </summary>
        public string CurrentPageKey => _pagesByKey.FirstOrDefault(p => p.Value == _navigation?.CurrentPage?.GetType()).Key;

        public void Configure(string pageKey, Type pageType)
        {
            _pagesByKey[pageKey] = pageType;
        }

        public void Initialize(NavigationPage navigation)
        {
            _navigation = navigation;
        }

        public void NavigateTo(string pageKey, bool animated = true)
        {
            // The push task is neither awaited nor returned, so this returns before the push
            // finishes.
            _navigation.PushAsync(CreatePage(pageKey, null), animated);
        }

        public Task NavigateModalAsync(string pageKey, bool animated = true)
        {
            return NavigateModalAsync(pageKey, null, animated);
        }

        public Task NavigateModalAsync(string pageKey, object parameter, bool animated = true)
        {
            // Modal pages go on the modal stack, so GoBack does not pop them; GoBackModal does.
            return _navigation.Navigation.PushModalAsync(CreatePage(pageKey, parameter), animated);
        }

        public Task GoBack(bool animated = true)
        {
            return _navigation.PopAsync(animated);
        }

        public Task<Page> GoBackModal()
        {
            return _navigation.Navigation.PopModalAsync();
        }

        public void InsertPageBefore(string pageKey)
        {
            // The new page goes beneath the current one, so the next GoBack lands on it.
            _navigation.Navigation.InsertPageBefore(CreatePage(pageKey, null), _navigation.CurrentPage);
        }

        public void Clear(bool ignoreDashboard = false, bool ignoreCurrentPage = true)
        {
            // The stack is copied first because RemovePage changes it during the loop.
            foreach (var page in _navigation.Navigation.NavigationStack.ToList())
            {
                // Example: with stack [root, A, B] and the defaults, root and A are removed and
                // only B is left; with ignoreDashboard true, [root, B] is left.
                if ((ignoreDashboard && page == _navigation.RootPage) || (ignoreCurrentPage && page == _navigation.CurrentPage))
                    continue;
                _navigation.Navigation.RemovePage(page);
            }
        }

        public void NavigateToLoginChoicesPageAsRoot()
        {
            // Inserting before the root makes the login page the new root, so the unanimated
            // PopToRootAsync that follows leaves only that page.
            _navigation.Navigation.InsertPageBefore(CreatePage("LoginChoicesPage", null), _navigation.RootPage);
            _navigation.PopToRootAsync(false);
        }

        private Page CreatePage(string pageKey, object parameter)
        {
            // An unconfigured key throws KeyNotFoundException.
            var pageType = _pagesByKey[pageKey];
            // A null parameter selects the parameterless constructor, so a page can never be
            // handed null as its argument.
            return (Page)(parameter == null ? Activator.CreateInstance(pageType) : Activator.CreateInstance(pageType, parameter));
        }
    }
}
