/*
 * Lists reference status codes. The values skip 4 and jump to 99 and 100, so they are not
 * contiguous.
 */
using Rg.Plugins.Popup.Services;

namespace AppMobile.Models.dao
{
    class ReferenceStatusTypes
    {
        public enum ReferenceType
        {
            Draft = 1,
            OnRequest = 2,
            Confirmed = 3,
            WithReceivable = 5,
            Canceled = 99,
            ModifyingConfirmedReservation = 100
        }

    }
}
