// Stand-in for Xamarin.Forms.Platform.Android's platform: the phone's screen. It shows the application's
// main page and its modal pages (sending them Appearing and Disappearing), creates the renderers exported
// with [assembly: ExportRenderer] for what it shows, shows alerts until the user answers them, and lets
// the phone read, tap and type on what is on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using AndroidStub;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class AppScreen : INavigation
    {
        private readonly Context _context;
        private readonly Application _application;
        private readonly List<Page> _modals = new List<Page>();
        private readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        private readonly ConditionalWeakTable<Element, object> _renderers = new ConditionalWeakTable<Element, object>();

        internal static AppScreen Current { get; private set; }

        private AppScreen(Context context, Application application)
        {
            _context = context;
            _application = application;
        }

        internal static void Show(Context context, Application application)
        {
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            var screen = new AppScreen(context, application);
            Current = screen;
            application.NavigationProxy.Inner = screen;
            // As on Android, a page taken off the screen (popped, its Parent cleared) shows no alerts.
            MessagingCenter.Subscribe<Page, AlertArguments>(screen, Page.AlertSignalName, (page, args) =>
            {
                if (page.Parent != null || page == application.MainPage)
                    screen.ShowAlert(args);
            });
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    screen.ShowMainPage();
            };
            screen.ShowMainPage();
        }

        private void ShowMainPage()
        {
            if (_application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var pages = ((INavigationPageController)navigation).Pages.ToList();
                    if (pages.Count > 1)
                        pages[pages.Count - 2].SendDisappearing();
                    Appear(e.Page);
                };
                navigation.Popped += (sender, e) => Replace(e.Page, navigation.CurrentPage);
                navigation.PoppedToRoot += (sender, e) => Replace(e.Page, navigation.CurrentPage);
            }
            Appear(_application.MainPage);
        }

        private Page TopPage => _modals.Count > 0 ? _modals[_modals.Count - 1] : _application.MainPage;

        private void Appear(Page page)
        {
            page.SendAppearing();
            Render(page);
        }

        private void Replace(Page leaving, Page showing)
        {
            leaving.SendDisappearing();
            Appear(showing);
        }

        /// <summary>
        /// Puts each element of the page on the platform (which lets a page show its alerts) and creates the
        /// exported renderer of each that has one and none yet.
        /// </summary>
        private void Render(Element element)
        {
            if (element is VisualElement visual && !_renderers.TryGetValue(element, out _))
            {
                visual.IsPlatformEnabled = true;
                var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
                if (rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, _context);
                    _renderers.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Render(child);
        }

        private void ShowAlert(AlertArguments alert)
        {
            lock (_alerts) _alerts.Add(alert);
            var buttons = string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => !string.IsNullOrEmpty(b)).Select(b => $" [{b}]"));
            Phone.Show($"alert: {alert.Title} | {alert.Message}{buttons}");
        }

        /// <summary>Presses a button of the latest alert that has it; false when no alert has such a button.</summary>
        internal bool Answer(string button)
        {
            AlertArguments alert;
            lock (_alerts)
            {
                alert = _alerts.LastOrDefault(a => a.Accept == button || a.Cancel == button);
                if (alert == null)
                    return false;
                _alerts.Remove(alert);
            }
            alert.SetResult(alert.Accept == button);
            return true;
        }

        /// <summary>The page on screen and the texts it shows.</summary>
        internal IList<string> Describe()
        {
            var page = TopPage is NavigationPage navigation ? navigation.CurrentPage : TopPage;
            var lines = new List<string> { $"screen: {page?.GetType().Name}" };
            if (page != null)
                Describe(page, lines);
            lock (_alerts)
                lines.AddRange(_alerts.Select(a => $"  alert: {a.Title} | {a.Message}"));
            return lines;
        }

        private static void Describe(Element element, List<string> lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text ?? label.FormattedText?.ToString()):
                    lines.Add($"  text: {label.Text ?? label.FormattedText.ToString()}");
                    break;
                case Button button:
                    lines.Add($"  button: {button.Text}");
                    break;
                case Entry entry:
                    lines.Add($"  entry: {entry.Text}");
                    break;
                case ListView list when list.ItemsSource != null:
                    lines.AddRange(list.ItemsSource.Cast<object>().Select(item => $"  item: {item}"));
                    break;
                case WebView web when web.Source is UrlWebViewSource source:
                    lines.Add($"  web page: {source.Url}");
                    break;
                case ActivityIndicator spinner when spinner.IsRunning:
                    lines.Add("  spinner");
                    break;
                case Image image when image.GestureRecognizers.Count > 0 && image.Source is FileImageSource file:
                    lines.Add($"  image: {file.File}");
                    break;
                case ContentView view when view.Content == null:
                    lines.Add("  blank view");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Describe(child, lines);
        }

        /// <summary>
        /// Taps the visible button, list item, or tappable element with the given text, name or image file (a button
        /// before a label of the same text); false when there is none.
        /// </summary>
        internal bool Tap(string target)
        {
            Func<Element, bool> named = e => Names(e).Contains(target) || (e is ListView l && l.ItemsSource?.Cast<object>().Any(i => $"{i}" == target) == true);
            var element = Find(TopPage, e => e is Button && named(e)) ?? Find(TopPage, named);
            switch (element)
            {
                case null:
                    return false;
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return true;
                case ListView list:
                    list.SelectedItem = list.ItemsSource.Cast<object>().First(i => $"{i}" == target);
                    return true;
            }
            var tappable = Find(element, e => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) as View;
            for (var parent = element; tappable == null && parent != null; parent = parent.Parent)
                tappable = parent is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? v : null;
            if (tappable == null)
                return false;
            var tap = tappable.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(tap, new object[] { tappable });
            return true;
        }

        /// <summary>Types text into the visible entry; false when the screen has none.</summary>
        internal bool Type(string text)
        {
            if (!(Find(TopPage, e => e is Entry) is Entry entry))
                return false;
            entry.Text = text;
            return true;
        }

        private static IEnumerable<string> Names(Element element)
        {
            yield return element.StyleId;
            yield return element.AutomationId;
            if (element is Label label)
                yield return label.Text;
            if (element is Button button)
                yield return button.Text;
            if (element is Image image && image.Source is FileImageSource file)
                yield return file.File;
        }

        private static Element Find(Element element, Func<Element, bool> match)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            if (match(element))
                return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var found = Find(child, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public IReadOnlyList<Page> ModalStack => _modals.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored here and in PopModalAsync, while Forms on Android animates
        /// a modal page in and out when it is true.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            var below = TopPage;
            _modals.Add(page);
            below?.SendDisappearing();
            Appear(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            Replace(page, TopPage);
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();

        public Task<Page> PopAsync() => throw NotGlobal();

        public Task<Page> PopAsync(bool animated) => throw NotGlobal();

        public Task PopToRootAsync() => throw NotGlobal();

        public Task PopToRootAsync(bool animated) => throw NotGlobal();

        public Task PushAsync(Page page) => throw NotGlobal();

        public Task PushAsync(Page page, bool animated) => throw NotGlobal();

        public void RemovePage(Page page) => throw NotGlobal();

        private static Exception NotGlobal() => new InvalidOperationException("Page navigation is not supported globally on Android, please use a NavigationPage.");
    }
}
