/*
 * Runs the app's main page, a hosted web view plus native overlays, and ties the web page to
 * device features. The constructor subscribes to messaging-center messages and registers named
 * actions that the web page can trigger: dialing, email, PDF viewing, QR scanning and coordinate
 * delivery. Results go back to the page by evaluating script calls in the web view. OnAppearing
 * runs a fixed chain: update check, the Android compliance notice, permission and location checks,
 * then scanning start-up. Scanning starts only if the location-required view stays hidden. The
 * shared flag AppContext.IsPauseMainPageOnAppearing makes later appearances skip that chain once
 * any of several handlers has set it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Plugin.XamarinFormsSaveOpenPDFPackage;

using TrackAndMonitor.CustomControls;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Managers;
using TrackAndMonitor.Managers.Bluetooth;
using TrackAndMonitor.Models;
using TrackAndMonitor.Services;
using TrackAndMonitor.ViewModels;
using TrackAndMonitor.Views;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace TrackAndMonitor.Pages
{
    public partial class MainPage : ContentPage
    {
        private IOSHelperService iOSHelperService;
        /// <summary>
        /// Guards against opening a second scan page. It is 1 while a scan page is being opened or
        /// shown, and the scan-result, cancel and help handlers set it back to 0.
        /// </summary>
        private int _scanPageCount;
        /// <summary>
        /// Records that the camera-denied alert was shown, so OnAppResumed can reload the web view
        /// once the permission is granted from the settings screen.
        /// </summary>
        private bool _isCameraPermissionPopupshown;
        /// <summary>
        /// Set once a latest version has been fetched and is not newer than the installed one.
        /// While it is true, CheckAppUpdateAvailable returns at once.
        /// </summary>
        private bool _isVersionCheckSuccessful;

        public Func<string, Task<string>> EvalJavaScript { get; set; }

        /// <summary>
        /// Null when the BindingContext is not a MainPageViewModel, so calls through it would then
        /// throw.
        /// </summary>
        private MainPageViewModel _vm => BindingContext as MainPageViewModel;

        public MainPage()
        {
            InitializeComponent();
            // Every subscription here uses this page as the subscriber. The handlers therefore run
            // on this instance whenever the matching message is sent.
            MessagingCenter.Subscribe<App>(this, "App Resumed", OnAppResumed);
            MessagingCenter.Subscribe<string>(this, "BluetoothOff", OnBluetoothStateChanged);
            MessagingCenter.Subscribe<string>(this, Settings.QRCodeScanSuccess, OnQRCodeScanSuccessful);
            MessagingCenter.Subscribe<CodeScanPage>(this, Settings.QRCodeScanCancel, OnQRCodeScanCancel);
            MessagingCenter.Subscribe<CodeScanPage>(this, "HelpLinkTapped", NavigateToHelpPage);

            // Reacts to GPS on/off broadcasts sent with an Application sender. The location
            // permission and the services state are read before the message text is checked, and
            // messages other than the two known texts change nothing.
            MessagingCenter.Subscribe<Application, string>(this, "GPSReceiver", async (sender, message) =>
            {
                var locationServicePermission = await LocationServiceManager.CheckAppLocationPermission();
                bool locationServiceState = AppContext.OSHelperService.IsLocationServicesOn();
                if (message.Equals("GPSStateOff"))
                {
                    // Setting the pause flag makes later OnAppearing calls skip the permission and
                    // start-up chain.
                    AppContext.IsPauseMainPageOnAppearing = true;
                    locationRequiredView.IsVisible = true;
                    locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
                }
                else if (message.Equals("GPSStateOn"))
                {
                    locationRequiredView.IsVisible = false;
                    // Location services came back on but the app still lacks permission, so the
                    // user is sent to the dedicated page instead of the main content.
                    if (locationServicePermission != PermissionResult.GRANTED)
                    {
                        App.NavigationService.NavigateTo(nameof(LocationServiceOffPage), true);
                    }
                }
            });

            // Only "ShowAlert" messages whose sender is Application.Current are handled. The
            // message picks one of three alert shapes, and its OnCompleted callback receives the
            // outcome after the alert closes on the main thread.
            MessagingCenter.Subscribe<Application, DisplayAlertMessage>(this, "ShowAlert", async (sender, message) =>
            {
                // This stays false for the two single-button alerts. OnCompleted therefore only
                // gets a real user choice when both Accept and Cancel are set.
                var result = false;

                if (!string.IsNullOrEmpty(message.Accept) && !string.IsNullOrEmpty(message.Cancel))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        result = await DisplayAlert(message.Title, message.Message, message.Accept, message.Cancel);
                        message.OnCompleted?.Invoke(result);
                    });
                }
                else if (!string.IsNullOrEmpty(message.Accept))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(message.Title, message.Message, message.Accept);
                        message.OnCompleted?.Invoke(result);
                    });
                }
                else
                {
                    // Neither label is set here except possibly Cancel, which is used as the only
                    // button.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(message.Title, message.Message, message.Cancel);
                        message.OnCompleted?.Invoke(result);
                    });
                }
            }, Application.Current);

            // Both tables are created fresh before anything is added. The keys must match the
            // event names the web page raises, and Add throws if a key is registered twice.
            trackAndMonitorWebView.RegisterActionToWebPageEvent = new Dictionary<string, Action>();
            trackAndMonitorWebView.RegisterActionToWebPageEventWithParam = new Dictionary<string, Action<string>>();

            // Logs the event and opens the dialer with the number from the web page. A failure is
            // tracked, not rethrown, so the web page gets no error back.
            Action<string> phone = (string phoneNumber) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        AnalyticsHelper.TrackEvent("openPhoneDialer", phoneNumber);
                        PhoneDialer.Open(phoneNumber);
                    }
                    catch (Exception ex)
                    {
                        ex.Track();
                    }
                });
            };

            Action<string> email = (string toAddress) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        AnalyticsHelper.TrackEvent("sendEmail", toAddress);
                        // The address list is filled with the single recipient passed in. Subject
                        // and body are left empty for the user to write.
                        var message = new EmailMessage
                        {
                            To = { toAddress }
                        };
                        await Email.ComposeAsync(message);
                    }
                    catch (Exception ex)
                    {
                        ex.Track();
                    }
                });
            };

            // Chooses by the file name in the URL path. A name containing ".pdf" is downloaded and
            // handed to the in-app PDF viewer, and anything else opens in the system browser. For
            // example, a URL whose path is /docs/guide.pdf gives guide.pdf through LocalPath and
            // takes the in-app branch.
            Action<string> pdf = (string pdfUrl) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var httpClient = new HttpClient();
                    Stream stream = null;
                    // The spinner and the blank overlay cover the page while the download runs.
                    // The finally block always hides them again, even after a bad URL or a failed
                    // download.
                    activityIndicator.IsRunning = true;
                    activityIndicator.IsVisible = true;
                    blankPageView.IsVisible = true;
                    try
                    {
                        var pdfUri = new Uri(pdfUrl);
                        var fileName = Path.GetFileName(pdfUri.LocalPath);
                        if (fileName.Contains(".pdf"))
                        {
                            AnalyticsHelper.TrackEvent("openPDFViewer", fileName);
                            stream = await httpClient.GetStreamAsync(pdfUri);
                            // The whole response is copied into memory because SaveAndView takes
                            // the content as a MemoryStream.
                            using (var memoryStream = new MemoryStream())
                            {
                                await stream.CopyToAsync(memoryStream);
                                await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(fileName, "application/pdf", memoryStream, PDFOpenContext.InApp);
                            }
                        }
                        else
                        {
                            AnalyticsHelper.TrackEvent("openPDFViewer", pdfUri.ToString());
                            await Browser.OpenAsync(pdfUri, BrowserLaunchMode.SystemPreferred);
                        }

                        // Set after a successful open, so returning from the viewer or browser
                        // does not rerun the OnAppearing permission chain.
                        AppContext.IsPauseMainPageOnAppearing = true;
                    }
                    catch (Exception ex)
                    {
                        ex.Track();
                        // The exception message is folded into the event name, so each distinct
                        // message appears as its own event.
                        AnalyticsHelper.TrackEvent("Exception in PDF Viewer: " + ex.Message, (string)null);
                    }
                    finally
                    {
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        blankPageView.IsVisible = false;
                        httpClient.Dispose();
                        stream?.Dispose();
                    }
                });
            };

            trackAndMonitorWebView.RegisterActionToWebPageEventWithParam.Add("openPhoneDialer", phone);
            trackAndMonitorWebView.RegisterActionToWebPageEventWithParam.Add("sendEmail", email);
            trackAndMonitorWebView.RegisterActionToWebPageEventWithParam.Add("openPDFViewer", pdf);

            trackAndMonitorWebView.RegisterActionToWebPageEvent.Add("scanQRCode", () => 
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Only one scan page may be open at a time. The close, cancel and help
                        // handlers reset this counter to 0, and so do a denied camera permission
                        // and a failure below.
                        if (_scanPageCount > 0)
                        {
                            return;
                        }

                        _scanPageCount += 1;
                        var isSmbUser = await App.Instance.customWebView.EvaluateJavaScriptAsync("isSmbUser()");
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                        if (status != PermissionStatus.Granted) 
                        {
                            // Requests the permission once, then reads the status again, because
                            // the request result itself is not used.
                            await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                            var secondPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                            if (secondPermissionStatus != PermissionStatus.Granted)
                            {
                                _scanPageCount = 0;
                                var msg = Device.RuntimePlatform == Device.Android ? "Camera access is required to scan QR codes." : "To scan, provide camera access via Settings";
                                // The only button is passed as the cancel label, so tapping "Ok"
                                // returns false. That false is what opens the app settings below.
                                var accepted = await DisplayAlert("Camera Permissions Required", msg, null, "Ok");
                                _isCameraPermissionPopupshown = true;
                                if (!accepted) 
                                {
                                    // User refused the permission opening the app settings
                                    DependencyService.Get<IPhoneSettings>().OpenAppSettings();
                                }

                                return;
                            }

                            await Task.Delay(100);
                        }
                        else 
                        {
                            _isCameraPermissionPopupshown = false;
                        }

                        // Convert.ToBoolean turns "true" or "false" (any case) into a bool and a
                        // null result into false. Any other text throws, which the catch handles
                        // by resetting the counter.
                        await Navigation.PushModalAsync(new CodeScanPage(Convert.ToBoolean(isSmbUser)));
                    }
                    catch (Exception ex)
                    {
                        _scanPageCount = 0;
                        ex.Track();
                    }
                });
            });

            // Polls once a second until both stored coordinates are nonzero, then sends them to
            // the page and stops the timer by returning false. While either value is still 0 the
            // timer returns true and keeps running.
            trackAndMonitorWebView.RegisterActionToWebPageEvent.Add("getGeoCoordinate", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        if (AppContext.ELotPreferences.ELotLastKnownLatitudeSetting != 0
                        && AppContext.ELotPreferences.ELotLastKnownLongitudeSetting != 0)
                        {
                            // InvariantCulture keeps a dot as the decimal mark. For example, 51.5
                            // and -0.12 become passGeoCoordinate(51.5,-0.12), where a
                            // comma-decimal culture would produce extra script arguments.
                            trackAndMonitorWebView.Eval(string.Format(CultureInfo.InvariantCulture, "passGeoCoordinate({0},{1})", AppContext.ELotPreferences.ELotLastKnownLatitudeSetting, AppContext.ELotPreferences.ELotLastKnownLongitudeSetting));
                            return false;
                        }

                        return true;
                    });
                });
            });
        }

        private void NavigateToHelpPage(CodeScanPage obj)
        {
            // Interpolating the bool true yields the text True, so the script receives the string
            // 'True'. The scan is then closed the same way as a cancel.
            trackAndMonitorWebView.Eval($"showScanHelpScreen('{true}')");
            trackAndMonitorWebView.Eval("qrCodeScanOnClose()");
            _scanPageCount = 0;
        }

        private void OnQRCodeScanSuccessful(string qrCode)
        {
            // SerializeObject turns the code into a quoted, escaped script string literal. A code
            // containing a quote or backslash therefore cannot break the call, and a null code is
            // sent as an empty string.
            trackAndMonitorWebView.Eval($"qrCodeScanOnSuccess({JsonConvert.SerializeObject(qrCode ?? string.Empty)})");
            trackAndMonitorWebView.Eval("qrCodeScanOnClose()");
            _scanPageCount = 0;
        }

        private void OnQRCodeScanCancel(CodeScanPage obj)
        {
            trackAndMonitorWebView.Eval("qrCodeScanOnClose()");
            _scanPageCount = 0;
        }

        /// <summary>
        /// Receives the string sent under "BluetoothOff" and acts only when the payload is that
        /// same text. Choosing "Turn On" only opens the Bluetooth settings and does not switch
        /// Bluetooth on itself.
        /// </summary>
        private async void OnBluetoothStateChanged(string btState)
        {
            if ("BluetoothOff".Equals(btState))
            {
                var turnOn = await DisplayAlert("Bluetooth is Turned off", "Please turn on Bluetooth", "Turn On", "Cancel");
                if (turnOn)
                    DependencyService.Get<IPhoneSettings>().OpenBluetoothSettings();
            }
        }

        /// <summary>
        /// Compares the installed version with the latest one published for the platform. If the
        /// published one is newer, the user is offered an update link. When no newer version exists
        /// the success flag stays set, so later appearances skip the network call.
        /// </summary>
        private async Task CheckAppUpdateAvailable()
        {
            if(_isVersionCheckSuccessful)
            {
                return;
            }

            string latestVersion = null;
            try
            {
                string appUpdateURL = (Device.RuntimePlatform == Device.iOS) ? "https://install.appcenter.ms/orgs/eltera-track-and-monitor/apps/track-and-monitor/distribution_groups/track%20and%20monitor%20(ios)" : "https://install.appcenter.ms/orgs/eltera-track-and-monitor/apps/track-and-monitor-1/distribution_groups/track%20and%20monitor%20(android)";
                var curVersion = AppContext.OSHelperService.GetCurrentAppVersion();
                latestVersion = await GetLatestAppVersion();
                // No version info or an unsupported platform leaves the flag false, so the check
                // runs again on the next appearance.
                if(latestVersion == null)
                {
                    return;
                }
                _isVersionCheckSuccessful = true;
                // Version.Parse needs dotted numbers. For example, installed "1.2.0" and latest
                // "1.3.0" give 1.3.0 > 1.2.0, so the prompt is shown. Malformed text throws and is
                // swallowed by the catch below.
                Version appCurVersion = Version.Parse(curVersion);
                Version availableVersion = Version.Parse(latestVersion);
                if (availableVersion > appCurVersion)
                {
                    _isVersionCheckSuccessful = true;
                    var updateUserInput = await DisplayAlert(Settings.ELotAppUpdateHeading, Settings.ELotAppUpdateText, "Update", "Cancel");
                    if (updateUserInput)
                    {
                        await Launcher.OpenAsync(new Uri(appUpdateURL));
                    }
                    // After a newer version has been offered, the flag is cleared again. The
                    // prompt can therefore reappear on every later appearance until the app is
                    // updated.
                    _isVersionCheckSuccessful = false;
                }
            }
            catch(Exception e)
            {

            }
        }

        private async Task<string> GetLatestAppVersion()
        {
            var info = await AppContext.DataRestService.GetAppVersionInfo();
            if(info == null)
            {
                return null;
            }

            // iOS reads version_ios and Android reads version_android. Any other platform gets
            // null, which makes the caller stop without prompting.
            return (Device.RuntimePlatform == Device.iOS) ? info.version_ios : (Device.RuntimePlatform == Device.Android) ? info.version_android : null;
        }

        /// <summary>
        /// Shows the location-use notice on Android at most once, and only while location
        /// permission is not granted. If permission is already granted, nothing is stored and the
        /// check repeats next time.
        /// </summary>
        private async Task ComplianceDeclaration()
        {
            if (Device.RuntimePlatform == Device.Android && !AppContext.ELotPreferences.IsLocationComplianceDialogDisplayed)
            {
                var locationPermissionResult = await LocationServiceManager.CheckAppLocationPermission();
                if (locationPermissionResult != PermissionResult.GRANTED)
                {
                    //Display dialog to say why the location permission is required
                    AppContext.ELotPreferences.IsLocationComplianceDialogDisplayed = true;
                    await DisplayAlert(string.Empty, "This app collects location data to track your organisations assets even when the app is closed or not in use.", "Ok");
                }
            }
        }

        /// <summary>
        /// Collects which permissions are missing, then requests them in a set order on Android:
        /// phone on old versions, then location, camera and storage. On iOS only location is
        /// requested. The outcome is reflected in locationRequiredView, whose visibility
        /// OnAppearing reads afterwards to decide whether scanning starts.
        /// </summary>
        private async Task CheckLocationAndLaunch()
        {
            var permissionsToRequest = new List<Permission>();
            var permissionCameraStatus = PermissionStatus.Denied;

            bool locationServiceState = false;
            locationServiceState = AppContext.OSHelperService.IsLocationServicesOn();

            // The view state is set on the main thread from the services state read just before,
            // ahead of any permission prompt.
            Device.BeginInvokeOnMainThread(() =>
            {
                locationRequiredView.IsVisible = !locationServiceState;
                locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
            });


            // Storage, location and phone-state are checked on every platform. Only the location
            // entry is acted on outside Android.
            var StoragePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (StoragePermissionStatus != PermissionStatus.Granted)
            {
                permissionsToRequest.Add(Permission.Storage);
            }

            var phoneLocationPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
            if (phoneLocationPermissionStatus != PermissionStatus.Granted)
            {
                permissionsToRequest.Add(Permission.Location);
            }

            var phoneStatePermissionStatus = await LocationServiceManager.CheckAppPhoneStatePermission();
            if (phoneStatePermissionStatus != PermissionResult.GRANTED)
            {
                permissionsToRequest.Add(Permission.Phone);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                //Required to scan QR Code
                permissionCameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                if (permissionCameraStatus != PermissionStatus.Granted)
                {
                    permissionsToRequest.Add(Permission.Camera);
                }

                // Check if Location Services are on in Android
                if (!locationServiceState)
                {
                    // In Android, if the users has turned off Location Services inform users to turn on
                    AppContext.IsPauseMainPageOnAppearing = true;
                    locationRequiredView.IsVisible = true;
                    locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
                    return;
                }

                // Check for Android versions lesser than v8 as Phone permission popup is not visible on Android 8+
                if (DeviceInfo.Version < Version.Parse("8.0") && permissionsToRequest.Count > 0 && permissionsToRequest.Contains(Permission.Phone))
                {
                    // Every request below takes the shared semaphore first, so only one permission
                    // dialog is requested at a time across instances. Each branch releases it once
                    // the result is known.
                    await _permissionSemphore.WaitAsync();

                    var phonePermResult = await CrossPermissions.Current.RequestPermissionAsync<PhonePermission>();
                    App.Instance.IsPhoneAskedForPermission = true;
                    AppContext.IsPauseMainPageOnAppearing = true;

                    if (phonePermResult != PermissionStatus.Granted)
                    {
                        _permissionSemphore.Release();
                        // Telemetry sending follows the phone-state outcome: it is turned off on
                        // denial and back on when granted.
                        AppContext.bCanSendTelemetry = false;
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Phone State Permission Denied");

                        await DisplayAlert("Eltera Track and Monitor needs to identify your phone", "Please provide permission to make and manage phone calls.Eltera Track and Monitor uses this permission to ensure location updates are from a trusted App user.Eltera Track and Monitor will not make any calls on your behalf.", "Ok");
                    }
                    else
                    {
                        _permissionSemphore.Release();
                        AppContext.bCanSendTelemetry = true;
                        App.Instance.IsPhoneAskedForPermission = false;
                    }
                }

                if (permissionsToRequest.Count > 0 && permissionsToRequest.Contains(Permission.Location))
                {
                    await _permissionSemphore.WaitAsync();
                    var locationPermResult = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    if (locationPermResult != PermissionStatus.Granted)
                    {
                        AppContext.IsPauseMainPageOnAppearing = true;
                        _permissionSemphore.Release();
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Phone Location Permission Denied");
                        locationRequiredView.IsVisible = true;
                        locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
                    }
                    else
                    {
                        AppContext.IsPauseMainPageOnAppearing = true;
                        _permissionSemphore.Release();
                        locationRequiredView.IsVisible = false;
                    }
                }

                // The list is non-empty whenever camera was found missing, so this runs exactly
                // when the camera permission was not granted at the start.
                if (permissionsToRequest.Count > 0 && permissionCameraStatus != PermissionStatus.Granted)
                {
                    //Camera access rejected 
                    await _permissionSemphore.WaitAsync();
                    var camPermissionRequestResult = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                    if (camPermissionRequestResult != PermissionStatus.Granted)
                    {
                        //QR Code will not be usable
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Camera Permission Denied");
                    }
                    AppContext.IsPauseMainPageOnAppearing = true;
                    _permissionSemphore.Release();
                }

                // As with the camera request, this runs whenever storage was not granted at the
                // start.
                if (permissionsToRequest.Count > 0 && StoragePermissionStatus != PermissionStatus.Granted)
                {
                    await _permissionSemphore.WaitAsync();
                    var storageReqResult = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    if (storageReqResult != PermissionStatus.Granted)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Storage Permission Denied");
                    }
                    AppContext.IsPauseMainPageOnAppearing = true;
                    _permissionSemphore.Release();
                }
            }
            else if (phoneLocationPermissionStatus != PermissionStatus.Granted)
            {
                //Request Location permission first to inform Service to get GPS data as new Phone State permission popup is disabling the Location permission.
                var locationPermResult = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                if (locationPermResult != PermissionStatus.Granted)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Phone Location Permission Denied - iOS");
                    AppContext.IsPauseMainPageOnAppearing = true;
                    locationRequiredView.IsVisible = true;
                    locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
                }
                else
                {
                    locationRequiredView.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Static, so all MainPage instances share it. Its count of 1 lets only one permission
        /// request run at a time.
        /// </summary>
        private static SemaphoreSlim _permissionSemphore = new SemaphoreSlim(1);

        /// <summary>
        /// Starts scanning in order. The view model initializes first, then the Bluetooth manager
        /// is created lazily and reused, then Bluetooth enabling is asked for at most once until
        /// the next resume, and the location service starts. The power-save check runs only while
        /// the location-required view is hidden.
        /// </summary>
        internal async Task DoScanInitializeAsyncTask()
        {
            await _vm.ScanningInitializationAsync();
            if (AppContext.BluetoothManager == null)
            {
                AppContext.BluetoothManager = new BluetoothManager();
            }

            // IsBTAskedForPermission is cleared in OnAppResumed, so the enable-Bluetooth prompt
            // can appear again after each resume.
            if (!AppContext.OSHelperService.IsBluetoothOn() && !App.Instance.IsBTAskedForPermission)
            {
                App.Instance.IsBTAskedForPermission = true;
                await AppContext.BluetoothManager.AskPermissionToEnableBLE();
            }

            AppContext.OSHelperService.StartLocationService();

            if (!locationRequiredView.IsVisible)
            {
                //Check if device in powersave mode
                await _vm.CheckLocationPowerSaveMode();
            }

        }
        /// <summary>
        /// With a connection, the update check always runs. The rest of the chain runs only while
        /// the pause flag is false, and this class sets that flag in several places but never
        /// clears it. Without a connection, an error page is shown instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Check network connection
            if (CrossConnectivity.Current.IsConnected)
            {
                await CheckAppUpdateAvailable();
                if (!AppContext.IsPauseMainPageOnAppearing)
                {
                    await ComplianceDeclaration();
                    await CheckLocationAndLaunch();

                    if (!locationRequiredView.IsVisible)
                    {
                        await DoScanInitializeAsyncTask();
                    }
                }
            }
            else
            {
                // if not,  Check Internet Connection
                LoadDefaultErrorPage("Check Internet Connection", "Unable to connect. Please check your internet connection.", "OK");
            }
        }

        /// <summary>
        /// Rechecks state after the app returns to the foreground. The location-required view
        /// follows the services state, and on iOS with services on and permission granted, scanning
        /// is reinitialized directly.
        /// </summary>
        private async void OnAppResumed(App obj)
        {
            App.Instance.IsBTAskedForPermission = false;

            //Check the Location Service State
            bool locationServiceState = AppContext.OSHelperService.IsLocationServicesOn();
            PermissionResult locationServicePermission = await LocationServiceManager.CheckAppLocationPermission();
            if (locationServiceState)
            {
                locationRequiredView.IsVisible = false; // Hide Location IsOff page
                locationRequiredView.IsDeviceLocationEnabled = true;

                if (Device.RuntimePlatform == Device.iOS && locationServicePermission == PermissionResult.GRANTED)
                {
                    await DoScanInitializeAsyncTask();
                }
            }
            else
            {
                AppContext.IsPauseMainPageOnAppearing = true;
                locationRequiredView.IsVisible = true; // Display Location IsOff page
                locationRequiredView.IsDeviceLocationEnabled = locationServiceState;
            }

            //After navigating from Camera Help and Setting page
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            // Reloads the web view once, after the camera-denied alert was shown and the
            // permission has since been granted from settings on Android.
            if (_isCameraPermissionPopupshown && status == PermissionStatus.Granted && Device.RuntimePlatform == Device.Android)
            {
                _isCameraPermissionPopupshown = false;
                trackAndMonitorWebView.Reload();
            }

            // A modal that is not the scan page, such as the error page, is popped after a reload.
            // OnAppearing is then called directly to rerun the checks. A scan page stays open, but
            // the checks still rerun.
            if (Navigation.ModalStack.Count > 0 && CrossConnectivity.Current.IsConnected)
            {
                if (Navigation.ModalStack[Navigation.ModalStack.Count - 1].GetType() != typeof(CodeScanPage))
                {
                    trackAndMonitorWebView.Reload();
                    await Navigation.PopModalAsync();
                }
                OnAppearing();
            }
        }

        private void OnTrackAndMonitorViewNavigated(object sender, WebNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// Retries when online: reload the web view, close the top modal if any, and rerun
        /// OnAppearing. When offline it opens the device's general settings instead.
        /// </summary>
        private async void OnErrorPageCompleted(bool obj)
        {
            // Check network connection
            if (CrossConnectivity.Current.IsConnected)
            {
                trackAndMonitorWebView.Reload();
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }

                OnAppearing();
            }
            else
            {
                // if not, ask User to check connection
                DependencyService.Get<IPhoneSettings>().OpenGeneralSettings();
            }
        }

        /// <summary>
        /// Builds an error page whose button repeats the retry logic of OnErrorPageCompleted. It is
        /// shown only when no modal is open, so repeated calls do not stack error pages, and the
        /// push is not awaited.
        /// </summary>
        public void LoadDefaultErrorPage(string title = "", string text = "", string buttonTitle = "OK")
        {
            var errorPage = new ErrorPage(
                 new ErrorDetails
                 {
                     Title = title,
                     Message = text,
                     ButtonTitle = buttonTitle,
                     OnCompleted = async (obj) =>
                     {
                         // Check network connection
                         if (CrossConnectivity.Current.IsConnected)
                         {
                             trackAndMonitorWebView.Reload();
                             if (Navigation.ModalStack.Count > 0)
                             {
                                 await Navigation.PopModalAsync();
                             }

                             OnAppearing();
                         }
                         else
                         {
                             // if not, ask User to check connection
                             DependencyService.Get<IPhoneSettings>().OpenGeneralSettings();
                         }
                     }
                 });

            if (Navigation.ModalStack.Count == 0)
            {
                Navigation.PushModalAsync(errorPage);
            }
        }
    }
}
