/*
 * Shows an error screen bound to one ErrorPageViewModel, which each constructor fills from
 * nothing, a plain message or ErrorDetails before binding.
 */
using TrackAndMonitor.Models;
using TrackAndMonitor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackAndMonitor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        /// <summary>
        /// Created at field initialization, so it exists before any constructor body runs.
        /// </summary>
        private ErrorPageViewModel viewModel = new ErrorPageViewModel();

        public ErrorPage()
        {
            BindingContext = viewModel;
            InitializeComponent();
        }

        public ErrorPage(string errorMessage)
        {
            // A plain string fills only ErrorTitle.
            viewModel.ErrorTitle = errorMessage;

            // The view model is filled before it becomes the binding context.
            BindingContext = viewModel;
            InitializeComponent();
        }

        public ErrorPage(ErrorDetails errorDetails)
        {
            viewModel.SetErrorMessage(errorDetails);

            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
