/*
 * Plain data record for one passenger of a voucher, with name, age, age range, staff flag,
 * product, a Deleted flag and audit fields, and no logic of its own.
 */
using System;

namespace AppMobile.Models
{
    /*
         * IDENTIFICA A UN PASAJERO DE UN VOUCHER DADO, PERTENECIENTE A UN RANGO DE NUM_GUEST.NUMATV
         */
    public class VoucherGuests
    {
        public int ID_Voucher { get; set; }
        public int ID_Guest { get; set; }
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public int age { get; set; }
        public int ID_Voucher_Range { get; set; }
        /// <summary>
        /// VoucherGuestsAux gives this flag priority over age when it builds its label.
        /// </summary>
        public Boolean is_staff { get; set; }
        public int ID_Product { get; set; }
        public string Short_Description { get; set; }
        public bool Deleted { get; set; }
        public int Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public int Updated_By { get; set; }
        public DateTime Updated_Date { get; set; }
    }
}
