/*
 * Group header for optional rows. It is itself the observable collection of OptionalsBody items
 * and carries product, date, guest and code fields. Expanded starts false and raises
 * PropertyChanged only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AppMobile.Models
{
	public class OptionalsHeader : ObservableCollection<OptionalsBody>, INotifyPropertyChanged
	{
		public int IdReference { get; set; }
		/// <summary>
		/// An int here, while OptionalsBody keeps its parent reference as a string.
		/// </summary>
		public int IdReferenceParent { get; set; }
		public int IdProduct { get; set; }
		public string ShortDescription { get; set; }
		public int IdProductType { get; set; }
		public DateTime Service_Date { get; set; }
		public int GuestsOrRooms { get; set; }
		public string GuestsOrRoomsText { get; set; }
		public string FormatedGuests { get; set; }
		public List<Tuple<string, int>> CodesList { get; set; }
		public string CodesCircuit { get; set; }
		public List<string> CodesCard { get; set; }
		public List<string> NamesCard { get; set; }

		/// <summary>
		/// Returns the header itself, so items added through optionalsInfo land in this collection.
		/// </summary>
		public ObservableCollection<OptionalsBody> optionalsInfo { get { return this; } }

		private bool _expanded;
		public bool Expanded
		{
			get { return _expanded; }
			set
			{
				// Skipping unchanged values means setting Expanded to its current value fires no
				// notification.
				if (_expanded != value)
				{
					_expanded = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
				}
			}
		}

		public OptionalsHeader(bool expanded = false)
		{
			Expanded = expanded;
		}
	}
}
