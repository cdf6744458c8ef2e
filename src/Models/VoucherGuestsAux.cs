/*
 * Wraps a voucher guest's fields and adds display values that the constructor computes once: a
 * counter, a "Last, First" name, an age or role label and a row color. The computed texts are
 * plain properties. They are not recalculated if age, is_staff or the names change later, so a new
 * instance is needed to refresh them.
 */
using System;

namespace AppMobile.Models
{
    /*
     * CLASE AUXILIAR PARA AÑADIR PROPIEDADES PERSONALIZADAS
     */
    public class VoucherGuestsAux
    {
        public VoucherGuestsAux(int idVoucher, int idGuest, string firstName, string lastName, int age, int idVoucherRange, Boolean isStaff, int idProduct, string shortDescription, bool deleted, int createdBy, DateTime createdDate, int updatedBy, DateTime updatedDate, int count)
        {
            this.ID_Voucher = idVoucher;
            this.ID_Guest = idGuest;
            this.First_Name = firstName;
            this.Last_Name = lastName;
            this.age = age;
            this.ID_Voucher_Range = idVoucherRange;
            this.is_staff = isStaff;
            this.ID_Product = idProduct;
            this.Short_Description = shortDescription;
            this.Deleted = deleted;
            this.Created_By = createdBy;
            this.Created_Date = createdDate;
            this.Updated_By = updatedBy;
            this.Updated_Date = updatedDate;
            this.Counter = count;
            // Names are joined last name first. A null name contributes nothing, so null first and
            // last names give ", ".
            this.FullName = this.Last_Name + ", " + this.First_Name;
            // Staff takes precedence over age: a staff guest is labelled "Staff" with a tinted
            // row, whatever its age.
            if (this.is_staff)
            {
                this.ChildOrStaff = "Staff";
                this.Color = "#A2B5CD";
            }
            else
            {
                // An age of 99 is treated as adult. Any other value, including 0, is shown in
                // years: 1 gives "1 Year" and 7 gives "7 Years".
                if (this.age != 99)
                {
                    string years = " Years";
                    if (this.age == 1)
                        years = " Year";
                    this.ChildOrStaff = this.age.ToString() + years;
                    this.Color = "Transparent";
                }
                else
                {
                    this.ChildOrStaff = "Adult";
                    this.Color = "Transparent";
                }
            }
        }

        public int ID_Voucher { get; set; }
        public int ID_Guest { get; set; }
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public int age { get; set; }
        public int ID_Voucher_Range { get; set; }
        public Boolean is_staff { get; set; }
        public int ID_Product { get; set; }
        public string Short_Description { get; set; }
        public bool Deleted { get; set; }
        public int Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public int Updated_By { get; set; }
        public DateTime Updated_Date { get; set; }

        public int Counter { get; set; }
        public string FullName { get; set; }
        public string Color { get; set; }
        public string ChildOrStaff { get; set; }
    }
}
