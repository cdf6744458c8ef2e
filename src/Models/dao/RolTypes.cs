/*
 * Gives each of six user roles a fixed integer code, from Administrator at 1 to Driver at 6.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    public class RolTypes
    {
        public enum RolType
        {
            Administrator = 1,
            TravelAgent = 2,
            ClientUser = 3,
            ClientAdmin = 4,
            Guide = 5,
            Driver = 6
        }
    }
}
