using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    /// <summary>
    /// The numbers are the payment type ids, so changing them changes which type is stored.
    /// </summary>
    public class PaymentTypes
    {
        /*
         * 1 for PaymentType Cash,
         * 2 For PaymentType GuideTPV and 3 for PaymentType CC transacciones.
         */
        public enum PaymentType
        {
            Cash = 1,
            GuideTPV = 2,
            CreditCard = 3
        }


    }
}
