/*
 * Group header that is itself the observable collection of per-client rows. It has no Expanded
 * flag and no constructor logic.
 */
using static AppMobile.Models.dao.ExchangeRate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace AppMobile.Models
{
	public class PendingReferenceByClientHeader : ObservableCollection<PendingReferenceByClientBody>, INotifyPropertyChanged
	{
		public int IDReference { get; set; }
		public int IDProduct { get; set; }
		public string ShortDescription { get; set; }
		public Currencies IDCurrency { get; set; }
		public string CurrencyShort{ get; set; }
		/// <summary>
		/// Returns this header, not a copy, so binding to it shows the header's own items.
		/// </summary>
		public ObservableCollection<PendingReferenceByClientBody> ReferenceByClientBody { get { return this; } }
	}
}
