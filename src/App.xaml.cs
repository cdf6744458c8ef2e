using System;
using AppMobile.RestWebService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Every XAML page is compiled at build time, so a wrong name or handler fails the build.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace AppMobile
{
    public partial class App : Application
    {
        /// <summary>
        /// The travel backend's address: APPMOBILE_API_URL, else the one on this machine.
        /// </summary>
        public static string DefaultApiUrl =>
            Environment.GetEnvironmentVariable("APPMOBILE_API_URL") ?? "http://127.0.0.1:5080/";

        public App() : this(DefaultApiUrl) { }

        public App(string apiUrl)
        {
            InitializeComponent();
            MainPage = new LoginPage(new RestWebApiService(apiUrl));
        }
    }
}
