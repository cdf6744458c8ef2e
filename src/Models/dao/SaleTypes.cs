/*
 * Gives the three sale kinds fixed integer codes from 1 to 3.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace AppMobile.Models.dao
{
    public class SaleTypes
    {
        public enum SaleType
        {
            Circuit = 1,
            FIT = 2,
            Groups = 3
        }



    }
}
