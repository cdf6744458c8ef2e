/*
 * Gives two currencies fixed integer codes.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    public class ExchangeRate
    {
        public enum Currencies
        {
            CAD = 124,
            USD = 840,
        }
    }
}
