/*
 * Lets the user pick telemetry and front environments: a saved front setting is restored, or the
 * list is filled with FrontEnvironment names, or a custom http/https URL is entered. SetEnviroment
 * parses a "telemetry-front" string and stores each part in both PersistentSettings and the
 * AppContext preferences. The custom-URL command goes through SetEnviroment and then announces the
 * URL over MessagingCenter.
 */
using System;
using System.Collections.ObjectModel;
using TrackAndMonitor.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static TrackAndMonitor.Helpers.Constants;

namespace TrackAndMonitor.ViewModels
{
    public class SelectEnvironmentViewModel : BaseViewModel
    {
        public ObservableCollection<string> Enviroments { get; set; } = new ObservableCollection<string>();
        public Command EnvironmentUrlSelectedCommand { get; private set; }

        private string _customEnvironmentUrl;
        public string CustomEnvironmentUrl
        {
            get { return _customEnvironmentUrl; }
            set
            {
                SetPropertyChanged(ref _customEnvironmentUrl, value);
                // Re-evaluating CanExecute on every change keeps the command enabled only while
                // the text is a valid URL; the ?. skips this refresh while no command exists yet.
                EnvironmentUrlSelectedCommand?.ChangeCanExecute();
            }
        }

        public SelectEnvironmentViewModel()
        {
            EnvironmentUrlSelectedCommand = new Command(OnEnvironmentUrlSelected, CanExecuteEnvironmentUrlSelectedCommand);
        }

        private bool CanExecuteEnvironmentUrlSelectedCommand(object arg)
        {
            if (string.IsNullOrEmpty(CustomEnvironmentUrl)) return false;
            if (!Uri.TryCreate(CustomEnvironmentUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return false;
            return true;
        }

        private void OnEnvironmentUrlSelected(object obj)
        {
            // "CUSTOM_URL" has no '-', so only the telemetry branch of SetEnviroment runs, and it
            // stores the URL before the message is sent.
            SetEnviroment(FrontEnvironment.CUSTOM_URL.ToString());
            MessagingCenter.Send(CustomEnvironmentUrl, "CustomUrlEnviromentSelected");
        }

        public bool CheckIfEnviromentExists()
        {          
            // "NONE" marks that no front environment has been saved; any other stored text must be
            // a FrontEnvironment name, or Enum.Parse throws.
            if (!PersistentSettings.FrontEnviromentSetting.Equals("NONE"))
            {
                FrontEnvironment environmentResult = (FrontEnvironment)System.Enum.Parse(typeof(FrontEnvironment), PersistentSettings.FrontEnviromentSetting);
                AppContext.ELotPreferences.FrontEnvSetting = environmentResult;
                return true;
            }

            else
            {

                foreach (var env in System.Enum.GetValues(typeof(FrontEnvironment)))
                {
                    Enviroments.Add(env.ToString());
                }
                return false;

            }


        }

        public void SetEnviroment(string env)
        {
            // The text before the first '-' is read as a TelemetryEnvironment and the text after
            // it as a FrontEnvironment; any later parts are ignored, and a part that fails to
            // parse leaves its setting unchanged.
            var environmentType = env.Split('-');

            if (System.Enum.TryParse(environmentType[0], out TelemetryEnvironment environmentResult))
            {
                // Setting the CUSTOM Option again to CSIT 
                // as CUSTOM is not supported on telemetry API and we need to set the overall value to CSIT
                if(environmentResult == TelemetryEnvironment.CUSTOM_URL)
                {
                    environmentResult = TelemetryEnvironment.CSIT;
                    PersistentSettings.CustomEnvironmentUrl = CustomEnvironmentUrl;
                    AppContext.ELotPreferences.FrontEnvSetting = FrontEnvironment.CUSTOM_URL;
                    PersistentSettings.FrontEnviromentSetting = FrontEnvironment.CUSTOM_URL.ToString();
                }
                AppContext.ELotPreferences.TelemetryEnvSetting = environmentResult;
                PersistentSettings.TelemetryEnviromentSetting = environmentResult.ToString();
            }
            // This runs after the custom-URL branch, so a second part would replace the CUSTOM_URL
            // front setting stored there.
            if (environmentType.Length > 1 && System.Enum.TryParse(environmentType[1], out FrontEnvironment frontEnvironmentResult))
            {
                AppContext.ELotPreferences.FrontEnvSetting = frontEnvironmentResult;
                PersistentSettings.FrontEnviromentSetting = frontEnvironmentResult.ToString();
            }

        }

    }

}
