/*
 * Shows the hotels assigned to a contact for the date in the date picker, each with its guests and
 * a count of checked guests. The list reloads whenever the page appears and whenever the date
 * changes, both through taskGetHotels. taskGetHotels shows a loading dialog, fetches on a worker
 * task through getHotels and binds the result to the list view. getHotels checks the service's
 * second result with Varios.CheckResponse, then builds Hotel objects from the service's two lists.
 * Picking a hotel opens MainPage with that hotel, the whole hotel list, the date and the service.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AppMobile.Models;
using AppMobile.Models.dao;
using Newtonsoft.Json;
using Xamarin.Forms;
using AppMobile.RestWebService;

namespace AppMobile
{
    /// <summary>
    /// Holds one hotel row with its guests. getHotels fills TotalGuests and CheckedGuests as it
    /// adds guests; neither is recomputed from Guests later.
    /// </summary>
    public class Hotel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int idProvider { get; set; }
        public ObservableCollection<HotelGuest> Guests { get; set; }
        public int TotalGuests { get; set; }
        public int CheckedGuests { get; set; }
    }

    public partial class HotelsPage : ContentPage
    {
        Contact contact;
        /// <summary>
        /// Latest list set by taskGetHotels. It is handed to MainPage when a hotel is picked, and
        /// getHotels returns it when it catches an exception.
        /// </summary>
        ObservableCollection<Hotel> hotels;
        ErrorMessageDAO errorMessageDAO;
        /// <summary>
        /// Result of the last CheckResponse call; getHotels returns early when it is true.
        /// </summary>
        bool checkRes;
        IRestWebApiService service;
        private string pageError = "hotels";
        private ErrorResponse errMsg = new ErrorResponse();
        Dictionary<string, object> paramsService = new Dictionary<string, object>();

        public HotelsPage(Contact contact, IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                this.contact = contact;
                welcomeLabel.Text = "Welcome " + contact.FirstName;
                errMsg.message = "";
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;

                HotelListView.ItemSelected += async (sender, e) =>
                {
                    // Clearing SelectedItem below raises ItemSelected again with a null item, so
                    // this guard stops that second event from opening another page.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }

                    ((ListView)sender).SelectedItem = null;
                    await Navigation.PushAsync(new MainPage(contact, e.SelectedItem as Hotel, hotels, datePicker.Date, service));
                };
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        void BtnHamburgerMenuClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new MenuPage(contact, service));
        }

        public async void OnDateChanged(object sender, DateChangedEventArgs args)
        {
            try
            {
                await taskGetHotels();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                await taskGetHotels();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        public async Task taskGetHotels()
        {
            try
            {
                // The field is reset to an empty list before fetching. If getHotels then fails, it
                // returns this empty list and the view shows no hotels.
                hotels = new ObservableCollection<Hotel>();

                UserDialogs.Instance.ShowLoading("Loading hotels", MaskType.Clear);
                // The fetch runs on a worker task while the loading dialog is shown; the field
                // takes the fetched list when the task completes.
                await Task.Run(async () =>
                {
                    return hotels = await getHotels();
                });
                if (hotels.Count == 0)
                {
                    welcomeLabel.Text = "Welcome " + contact.FirstName + "\nThere are not available hotels at";
                }
                else
                {
                    welcomeLabel.Text = "Welcome " + contact.FirstName + "\nAvailable hotels at";
                }

                HotelListView.ItemsSource = hotels;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
            }
        }

        public async Task<ObservableCollection<Hotel>> getHotels()
        {

            try
            {
                ObservableCollection<Hotel> hotels = new ObservableCollection<Hotel>();

                string wsName = "GetHotels";
                // The contact id and the picker date, formatted as yyyy-MM-dd, select the data.
                var rs = await service.GetHotelsAndGuests(contact.IDContact.ToString(), datePicker.Date.ToString("yyyy-MM-dd"));
                // The second part of the result is serialized to JSON for CheckResponse; a true
                // result ends the method with an empty list.
                string rscon = JsonConvert.SerializeObject(rs.Item2);
                checkRes = new Varios(service).CheckResponse(rscon, pageError, wsName, this, null, contact);
                if (checkRes)
                {
                    return hotels;
                }

                // First pass: one Hotel per provider row, with both counters at zero. A
                // non-numeric IdProvider makes Int32.Parse throw, which lands in the catch below.
                foreach (var item in rs.Item1.Item1)
                {
                    Hotel newHotel = new Hotel();
                    newHotel.Name = item.ProviderDesc;
                    newHotel.idProvider = Int32.Parse(item.IdProvider);
                    newHotel.Type = item.EntradaSalida;
                    newHotel.Guests = new ObservableCollection<HotelGuest>();
                    newHotel.TotalGuests = 0;
                    newHotel.CheckedGuests = 0;
                    hotels.Add(newHotel);

                }
                // Second pass: each guest goes only to the first hotel whose idProvider matches; a
                // guest with no matching hotel is dropped. For example, three guests of provider 7
                // with Checked 1, 0, 1 give that hotel TotalGuests 3 and CheckedGuests 2.
                foreach (var item in rs.Item1.Item2)
                {
                    HotelGuest guest = new HotelGuest(
                                Int32.Parse(item.IdGuest), item.FirstName, item.LastName, item.RoomTypeDesc,
                                Int32.Parse(item.RoomNumber), Int32.Parse(item.BagNumber), Int32.Parse(item.IdBag),
                                Int32.Parse(item.Checked)
                                );

                    foreach (var hotel in hotels)
                    {
                        if (hotel.idProvider == Int32.Parse(item.IdProvider))
                        {
                            hotel.Guests.Add(guest);

                            hotel.TotalGuests = hotel.Guests.Count;
                            if (guest.Checked == 1)
                            {
                                hotel.CheckedGuests = hotel.CheckedGuests + 1;
                            }
                            break;
                        }
                    }
                }
                return hotels;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact);
                // Returns the field, not the local list. The caller gets whatever taskGetHotels
                // set before the fetch, the empty list on that path.
                return this.hotels;
            }
        }

    }
}
