/*
 * Per-guest optional rows and a group list for binding. Clients turns its HasOptional flag into a
 * fixed image and color when it is built, and fills its four price strings with "-1".
 * OptionalsList is itself the observable collection of those rows. It adds product and date fields
 * and an Expanded flag that raises PropertyChanged only when the value changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AppMobile.Models
{	
	public class Clients
	{
		public Clients (int idProduct, string shortDescription, string names, string rooms, int hasOptional, int idGuest, int age, bool added)
		{
			this.IdProduct = idProduct;
			this.ShortDescription = shortDescription;
			this.Names = names;
			this.Rooms = rooms;
			this.HasOptional = hasOptional;
			this.IdGuest = idGuest;
			this.Age = age;
			this.Added = added;

			// The four price strings all start as "-1". Nothing in this class replaces them, so
			// any real amounts have to be assigned after construction.
			this.ProductPrice = "-1";
			this.GuideCommission = "-1";
			this.DriverCommission = "-1";
			this.Price = "-1";

			// Only the value 1 selects check.png with "#9FF781". Any other value, including 0 or
			// 2, selects add.png with "White". Img and Color are set only here, so later changes
			// to HasOptional leave them as they were.
			if (HasOptional == 1)
			{
				this.Img = "check.png";
				this.Color = "#9FF781";
			}
			else
			{
				this.Img = "add.png";
				this.Color = "White";
			}
		}
		public int IdProduct { get; set; }
		public string ShortDescription { get; set; }
		public string Names { get; set; }
		public string Rooms { get; set; }
		public int HasOptional { get; set; }
		public int IdGuest { get; set; }
		public int Age { get; set; }
		public string Img { get; set; }
		public bool Added { get; set; }
		public string Color { get; set; }
		public string ProductPrice { get; set; }
		public string GuideCommission { get; set; }
		public string DriverCommission { get; set; }
		public string Price { get; set; }
	}

	public class OptionalsList: ObservableCollection<Clients>, INotifyPropertyChanged
	{
		public int IdProduct { get; set; }
		public string ShortDescription { get; set; }
		public DateTime Service_Date { get; set; }
		public int Day_From { get; set; }

		/// <summary>
		/// Returns the list itself rather than a copy, so adding to TestClients adds to this
		/// OptionalsList.
		/// </summary>
		public ObservableCollection<Clients> TestClients { get { return this; } }

		private bool _expanded;
		public bool Expanded
		{
			get { return _expanded; }
			set
			{
				if (_expanded != value)
				{
					_expanded = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
				}
			}
		}

		/// <summary>
		/// Unlike the other headers, which default to false, this one starts expanded unless the
		/// caller passes false.
		/// </summary>
		public OptionalsList(bool expanded = true)
		{
			Expanded = expanded;
		}
	}
}
