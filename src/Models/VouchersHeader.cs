/*
 * Serves as the expandable group header of a voucher listing. It is itself an observable
 * collection of VouchersBody rows, and VoucherInfo returns the same instance for binding. The
 * constructor stores the header fields, picks a label and color from the definitive flag and
 * formats the creation date on two lines. Expanded defaults to true and notifies listeners only on
 * real changes, which lets a view show or hide the rows.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace AppMobile.Models
{
    public class VouchersHeader : ObservableCollection<VouchersBody>, INotifyPropertyChanged
    {
        public VouchersHeader(int idVoucher, int idProduct, string shortDescription, DateTime serviceDate, string confirmationNumber, int createdBy, DateTime createdDate, int updatedBy, DateTime updatedDate, Boolean isDefinitive, Boolean expanded = true)
        {
            this.ID_Voucher = idVoucher;
            this.ID_Product = idProduct;
            this.Short_Description = shortDescription;
            this.Service_Date = serviceDate;
            this.confirmation_number = confirmationNumber;
            this.Created_By = createdBy;
            this.Created_Date = createdDate;
            this.Updated_By = updatedBy;
            this.Updated_Date = updatedDate;
            this.is_Definitive = isDefinitive;
            // Assigned through the property; because the backing field starts false, the default
            // of true raises a PropertyChanged event during construction.
            this.Expanded = expanded;
            // A definitive entry is labelled "Voucher" in green; anything else is labelled "Update
            // of group" in the named color Aqua.
            if (isDefinitive)
            {
                this.isDefinitiveText = "Voucher";
                this.Color = "#9FF781";
            }
            else
            {
                this.isDefinitiveText = "Update of group";
                this.Color = "Aqua";
            }
            // The date and the zero-padded time are separated by a newline, so hour 14 and minute
            // 3 give a second line of "14:03".
            this.createdDateText = createdDate.ToString("yyyy-MM-dd") + "\n" + string.Format("{0:00}", createdDate.Hour) + ":" + string.Format("{0:00}", createdDate.Minute);
        }
        public ObservableCollection<VouchersBody> VoucherInfo
        {
            get { return this; }
        }

        bool _expanded;
        public bool Expanded
        {
            get
            {
                return _expanded;
            }

            set
            {
                // Equal values are skipped to avoid needless refreshes. The event name string must
                // match the property name, or bindings do not update.
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                }
            }
        }

        public int ID_Voucher { get; set; }
        public int ID_Product { get; set; }
        public string Short_Description { get; set; }
        public DateTime Service_Date { get; set; }
        public string confirmation_number { get; set; }
        public int Created_By { get; set; }
        public DateTime Created_Date { get; set; }
        public int Updated_By { get; set; }
        public DateTime Updated_Date { get; set; }
        public Boolean is_Definitive { get; set; }

        public string isDefinitiveText { get; set; }
        public string createdDateText { get; set; }
        public string Color { get; set; }
    }
}
