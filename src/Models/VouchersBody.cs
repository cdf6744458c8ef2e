/*
 * Builds one voucher row for a grouped listing by copying the voucher fields and precomputing the
 * label strings a view shows. The constructor turns missing values into "-": an empty confirmation
 * number, an empty recipient e-mail and a DateTime.MinValue send date. Dates are rendered as
 * year-month-day plus a zero-padded hour and minute. The labels are computed once, so later
 * changes to the raw properties do not update them. VouchersHeader holds rows of this type as its
 * items.
 */
using System;
using System.Collections.Generic;

namespace AppMobile.Models
{
    /*
     * CLASES PARA PRESENTAR LOS VOUCHERS AGRUPADOS POR FECHA Y PRODUCTO DENTRO DEL MISMO 
     * GRUPO Y DE LA RESERVA.
     */
    public class VouchersBody
    {
        public VouchersBody(int idVoucher, int idProduct, string shortDescription, DateTime serviceDate, string ageRanges, int numStaff, string confirmationNumber, Boolean isDefinitive, int idProvider, string circuitList, DateTime departureDate, Boolean sentEmail, int sentContact, DateTime sentDate, string emailAddress, string emailSubject, string emailBody, int createdBy, DateTime createdDate, int updatedBy, DateTime updatedDate, string sentToFullName, string updatedByFullName, string sentToEmail, List<Tuple<int,int,int,int>> ageRangesList)
        {
            this.ID_Voucher = idVoucher;
            this.ID_Product = idProduct;
            this.Short_Description = shortDescription;
            this.Service_Date = serviceDate;
            this.Num_Staff = numStaff;
            this.confirmation_number = confirmationNumber;
            this.is_Definitive = isDefinitive;
            // Null and empty confirmation numbers both read "Confirmation Number: -"; any other
            // value is appended as it is.
            if (string.IsNullOrEmpty(this.confirmation_number))
                this.OrderNumberText = "Confirmation Number: -";
            else
                this.OrderNumberText = "Confirmation Number: " + this.confirmation_number;
            // The {0:00} format pads to two digits, so hour 9 and minute 5 become "09:05". The
            // date part uses the yyyy-MM-dd pattern, and seconds are dropped.
            this.ServiceDateText = "Service Date: " + serviceDate.ToString("yyyy-MM-dd") + " at " + string.Format("{0:00}", serviceDate.Hour) + ":" + string.Format("{0:00}", serviceDate.Minute);
            // The age range text arrives ready-made from the caller and is not derived from
            // ageRangesList, so the two can differ.
            this.AgeRangesText = ageRanges;
            // Both sides of the fraction come from numStaff, so 3 staff gives "Staff: 3/3".
            this.StaffText = "Staff: " + numStaff + "/" + numStaff;
            this.ID_Provider = idProvider;
            this.Circuit_List = circuitList;
            this.Departure_Date = departureDate;
            this.Sent_Email = sentEmail;
            this.Sent_Contact = sentContact;
            this.Sent_Date = sentDate;
            this.Email_Address = emailAddress;
            this.Email_subject = emailSubject;
            this.Email_Body = emailBody;
            this.Created_By = createdBy;
            this.Created_Date = createdDate;
            this.Updated_By = updatedBy;
            this.Updated_Date = updatedDate;
            this.Sent_To_Full_Name = sentToFullName;
            this.Updated_By_Full_Name = updatedByFullName;
            this.Sent_To_Email = sentToEmail;
            this.lAgeRanges = ageRangesList;

            // A true Sent_Email reads "Yes" whether or not a send date or recipient is present.
            if (Sent_Email)
                this.isSentText = "Yes";
            else
                this.isSentText = "No";

            // Null and empty recipient addresses both show as "-".
            if (string.IsNullOrEmpty(this.Sent_To_Email))
                this.sentToEmailText = "-";
            else
                this.sentToEmailText = this.Sent_To_Email;

            // DateTime.MinValue marks a voucher with no send date. Any other date is shown like
            // the service date, with " at " before the time.
            if (sentDate.Equals(DateTime.MinValue))
                this.sentDateText = "-";
            else
                this.sentDateText = sentDate.ToString("yyyy-MM-dd") + " at " + string.Format("{0:00}", sentDate.Hour) + ":" + string.Format("{0:00}", sentDate.Minute);
        }

        public int ID_Voucher { get; set; }
        public int ID_Provider { get; set; }
        public string Circuit_List { get; set; }
        public DateTime Departure_Date { get; set; }
        public int ID_Product { get; set; }
        public string Short_Description { get; set; }
        public DateTime Service_Date { get; set; }
        public int Num_Staff { get; set; }
        public string confirmation_number { get; set; }
        public Boolean Sent_Email { get; set; }
        public int Sent_Contact { get; set; }
        public DateTime Sent_Date { get; set; }
        public string Email_Address { get; set; }
        public string Email_subject { get; set; }
        public string Email_Body { get; set; }
        public int Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public int Updated_By { get; set; }
        public DateTime Updated_Date { get; set; }
        public Boolean is_Definitive { get; set; }
        public string Sent_To_Full_Name { get; set; }
        public string Updated_By_Full_Name { get; set; }
        public string Sent_To_Email { get; set; }
        public string OrderNumberText { get; set; }
        public string ServiceDateText { get; set; }
        public string AgeRangesText { get; set; }
        public string StaffText { get; set; }
        public string isSentText { get; set; }
        public string sentToEmailText { get; set; }
        public string sentDateText { get; set; }

        /// <summary>
        /// The list passed in is stored by reference, so later changes the caller makes to it
        /// appear here. This class does not define what the four integers mean.
        /// </summary>
        public List<Tuple<int, int, int, int>> lAgeRanges { get; set; }
    }
}
