using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuideOptionals.PCL.Models;
using GuideOptionals.PCL.BO;
using AppMobile.Resources;
using System.Net.Http;
using AppMobile.Models;

namespace AppMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuideOptionalsPage : TabbedPage
    {
    }
}
