/*
 * Holds one voucher record of a group as plain settable properties with no logic: its provider,
 * circuits, product, service date, staff count, confirmation, the e-mail it was sent with and
 * audit data.
 */
using System;

namespace AppMobile.Models
{
    /*
     * IDENTIFICA UN VOUCHER DE UN GRUPO CONCRETO
     */
    public class Voucher
    {
        public int ID_Voucher { get; set; }
        public int ID_Provider { get; set; }
        public string Circuit_List { get; set; }
        public DateTime Departure_Date { get; set; }
        public int ID_Product { get; set; }

        public string Short_Description { get; set; }
        public DateTime Service_Date { get; set; }
        public int Num_Staff { get; set; }
        public string confirmation_number { get; set; }
        public Boolean is_Definitive { get; set; }
        public Boolean Sent_Email { get; set; }


        /// <summary>
        /// These send details are stored independently of Sent_Email; nothing in this class checks
        /// that the values agree with one another.
        /// </summary>
        public int Sent_Contact { get; set; }
        public DateTime Sent_Date { get; set; }
        public string Email_Address { get; set; }
        public string Email_subject { get; set; }
        public string Email_Body { get; set; }

        public int Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public int Updated_By { get; set; }
        public DateTime Updated_Date { get; set; }

        public string Sent_To_Full_Name { get; set; }
        public string Updated_By_Full_Name { get; set; }
        public string Sent_To_Email { get; set; }

    }
}
