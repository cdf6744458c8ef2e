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
        public App()
        {
            InitializeComponent();
            // The travel backend's address: APPMOBILE_API_URL, else the one on this machine.
            MainPage = new LoginPage(new RestWebApiService(Environment.GetEnvironmentVariable("APPMOBILE_API_URL") ?? "http://127.0.0.1:5080/"));
        }
    }
}
