/*
 * Group header for pending references. It is itself the observable collection of
 * PendingReferenceBody rows and adds reference, first-service date and total fields. Expanded
 * starts false and notifies only when its value changes.
 */
using static AppMobile.Models.dao.ExchangeRate;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace AppMobile.Models
{
	public class PendingReferenceHeader : ObservableCollection<PendingReferenceBody>, INotifyPropertyChanged
	{
		public int IDReference { get; set; }
		public int IDReferenceParent { get; set; }
		public DateTime FirstServiceDate { get; set; }
		public string FirstServiceDateText { get; set; }
		/// <summary>
		/// Stored as given; the header does not sum its rows into this value.
		/// </summary>
		public decimal totalPrice { get; set; }
		public Currencies IDCurrency { get; set; }
		public string currencyShort { get; set; }
		public string totalPriceText { get; set; }
		/// <summary>
		/// Returns the header itself, so adding through ReferenceBody adds to this collection.
		/// </summary>
		public ObservableCollection<PendingReferenceBody> ReferenceBody { get { return this; } }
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
		/// Defaults to collapsed. Passing true sets the flag during construction, and at that point
		/// no handler can be attached yet.
		/// </summary>
		public PendingReferenceHeader(bool expanded = false)
		{
			Expanded = expanded;
		}
	}
}
