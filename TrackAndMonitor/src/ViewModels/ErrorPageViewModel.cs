/*
 * Backs an error page: SetErrorMessage copies the title, message, button text and completion
 * callback from an ErrorDetails into bindable properties, and SubmitCommand calls that callback
 * with true.
 */
using System.Windows.Input;
using TrackAndMonitor.Models;
using Xamarin.Forms;

namespace TrackAndMonitor.ViewModels
{
    public class ErrorPageViewModel : BaseViewModel
    {
        private string _errorTitle;
        private string _errorMessage;
        private string _errorButtonText;
        private System.Action<bool> _onSubmit;

        public string ErrorTitle { get { return _errorTitle; } set { SetPropertyChanged(ref _errorTitle, value); } }
        public string ErrorMessage { get { return _errorMessage; } set { SetPropertyChanged(ref _errorMessage, value); } }
        public string ErrorButtonText { get { return _errorButtonText; } set { SetPropertyChanged(ref _errorButtonText, value); } }
        public System.Action<bool> OnSubmit { get { return _onSubmit; } set { SetPropertyChanged(ref _onSubmit, value); } }

        /// <summary>
        /// A new Command is built each time this property is read; running it before OnSubmit is
        /// set throws a NullReferenceException.
        /// </summary>
        public ICommand SubmitCommand => new Command(() =>
        {
            OnSubmit(true);
        });

        public void SetErrorMessage(ErrorDetails errorDetails)
        {
            ErrorMessage = errorDetails.Message;
            ErrorTitle = errorDetails.Title;
            ErrorButtonText = errorDetails.ButtonTitle;
            OnSubmit = errorDetails.OnCompleted;
        }
    }
}
