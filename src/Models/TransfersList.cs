/*
 * Groups TransferDetails rows under one transfer header so a bindable list can show them as an
 * expandable section. The class is itself the collection of rows, and transfersInfo hands back
 * that same instance for binding. Expanded raises a change notification only when its value really
 * changes, so a view can open or collapse the group.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace AppMobile.Models
{
    public class TransfersList : ObservableCollection<TransferDetails>, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for Expanded; it starts false, so the constructor's default of false
        /// raises no event.
        /// </summary>
        bool _expanded {get; set;}

        public int ID_Reference { get; set; }
        public int ID_Transfer { get; set; }
        public int ID_Transfer_Type { get; set; }
        public string company { get; set; }
        public DateTime FH_Arrival_Departure { get; set; }
        public DateTime FH_Pickup { get; set; }
        public string transfFROM { get; set; }
        public string transfTo { get; set; }
        public string guests {get; set;}
        public int numGuests { get; set; }
        public string FormatedGuests { get; set; }
        public string cabecera { get; set; }
        public string cabeceraDT { get; set; }
        public string cabeceraFT { get; set; }
        public string cabeceraNG { get; set; }

        public ObservableCollection<TransferDetails> transfersInfo
        {
            get { return this; }
        }
        
        public bool Expanded
        {
            get
            {
                return _expanded;
            }

            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                }
            }
        }

        public TransfersList(bool expanded = false)
        {
            Expanded = expanded;
        }
    }
}
