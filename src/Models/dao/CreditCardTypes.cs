/*
 * Gives three credit card kinds fixed integer codes.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    public class CreditCardTypes
    {
        public enum CreditCards
        {
            VISA = 1,
            MASTER = 2,
            AMEX = 3
        }
    }
}
