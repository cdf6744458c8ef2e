/*
 * Runs a check-in screen for one hotel's guests on a given date. Staff mark a guest's luggage as
 * scanned by tapping the row icon or by reading a QR code that holds a bag ID. A scanned code is
 * parsed to an integer and matched against the hotel's guests. An unchecked match is recorded
 * through the web service, a checked match gives a warning, and a miss is looked up in the other
 * hotels so the error can name the right one. Register and unregister change the row and the
 * checked count before the service replies, and roll back if the reply is rejected. Results appear
 * in two in-page overlays, one for success or warning and one for errors, and most handlers route
 * exceptions through the shared CheckResponse call, storing its result in checkRes.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace AppMobile
{
    public partial class MainPage : ContentPage
    {
        Contact contact;
        /// <summary>
        /// All hotels for the date, searched only to tell the user which other hotel a scanned bag
        /// ID belongs to.
        /// </summary>
        ObservableCollection<Hotel> hotels;
        Hotel hotel;
        /// <summary>
        /// Sent to both service calls, formatted as yyyy-MM-dd.
        /// </summary>
        DateTime date;
        ErrorMessageDAO errorMessageDAO;
        String pageError = "main";
        ErrorResponse errMsg = new ErrorResponse();
        /// <summary>
        /// Holds the result of the latest CheckResponse call and is overwritten by every handler.
        /// Register and unregister treat true as a rejected reply and roll back.
        /// </summary>
        bool checkRes;
        AppMobile.RestWebService.IRestWebApiService service;
        Dictionary<String, Object> paramsService = new Dictionary<string, object>();
        /// <summary>
        /// Set only when a QR scan picks an unchecked guest, so registerGuest shows the SUCCESS
        /// overlay rather than a plain alert. It is cleared when that registration finishes or
        /// fails.
        /// </summary>
        HotelGuest scannedGuest;

        public MainPage(Contact contact, Hotel hotel, ObservableCollection<Hotel> hotels, DateTime date, AppMobile.RestWebService.IRestWebApiService service)
        {
            try
            {
                InitializeComponent();
                this.service = service;
                errorMessageDAO = ErrorMessageDAO.getInstance();
                checkRes = false;
                this.contact = contact;
                this.hotel = hotel;
                this.hotels = hotels;
                this.date = date;
                setTitle();
                GuestListView.ItemsSource = hotel.Guests;
                PopupLayout.IsVisible = false;
                ErrorPopupLayout.IsVisible = false;
                // Visibility is decided only here. An empty guest list hides the scan button and
                // the grid and shows the no-guest label instead.
                if (hotel.Guests.Count == 0)
                {
                    NoGuestLabel.IsVisible = true;
                    ScanButton.IsVisible = false;
                    GuestGridView.IsVisible = false;
                }
                else
                {
                    NoGuestLabel.IsVisible = false;
                    ScanButton.IsVisible = true;
                    GuestGridView.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        void BtnHamburgerMenuClicked(object sender, System.EventArgs e)
        {
            // Hands the same contact and service instance to the menu page. The push is not
            // awaited and has no try block.
            Navigation.PushAsync(new MenuPage(contact, service));
        }

        private void setTitle()
        {
            try
            {
                String title;
                // Names longer than 20 characters are cut. For example, "Grand Palace Hotel
                // Barcelona" with 3 of 10 checked becomes "Grand Palace Hotel B...  3/10". A name
                // of exactly 20 characters is kept whole.
                if (hotel.Name.Length > 20)
                {
                    title = hotel.Name.Substring(0, 20) + "...  " + hotel.CheckedGuests + "/" + hotel.TotalGuests;
                }
                else {
                    title = hotel.Name + "  " + hotel.CheckedGuests + "/" + hotel.TotalGuests;
                }
                Title = title;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Both keep-scanning handlers close their overlay first and then push a fresh scanner
        /// page.
        /// </summary>
        public void PopupKeepScanningButtonClicked(object sender, EventArgs e)
        {
            try
            {
                //hide popup
                hidePopUp();
                //open scan
                openScan();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        public void PopupOkButtonClicked(object sender, EventArgs e)
        {
            try
            {
                //hide popup
                hidePopUp();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        public void ErrorPopupKeepScanningButtonClicked(object sender, EventArgs e)
        {
            try
            {
                //hide popup
                hideErrorPopUp();
                //open scan
                openScan();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        public void ErrorPopupOkButtonClicked(object sender, EventArgs e)
        {
            try
            {
                //hide popup
                hideErrorPopUp();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        public async void IconTapped(object sender, EventArgs e)
        {
            try
            {
                var senderView = sender as View;
                if (senderView != null)
                {
                    var guest = senderView.BindingContext as HotelGuest;
                    if (guest != null)
                    {
                        // registerGuest sets Checked to 1, and 0 means not yet scanned. Any value
                        // other than 0 takes the remove path.
                        if (guest.Checked == 0)
                        {
                            var resp = await DisplayAlert("Scanned luggage", "Do you want to add this scanned luggage to " + guest.CompleteName + "?", "Yes", "No");
                            if (resp)
                            {
                                // registerGuest is not awaited. It shows the confirmation itself
                                // once the service confirms the insert.
                                registerGuest(guest);
                            } 
                        }
                        else
                        {
                            var resp = await DisplayAlert("Scanned luggage", "Do you want to remove this scanned luggage to " + guest.CompleteName + "?", "Yes", "No");
                            if (resp)
                            {
                                // unregisterGuest is not awaited. It shows the confirmation itself
                                // once the service confirms the delete.
                                unregisterGuest(guest);
                            } 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        private void OnButtonScanClicked(object sender, EventArgs args)
        {
            try
            {
                openScan();
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        private async void openScan() {
            try
            {
                // Local flag captured by the result handler. If the scanner reports more results
                // before IsScanning=false takes effect, only the first one is acted on.
                bool IsNowScanning = true;
                var scanPage = new ZXingScannerPage();
                scanPage.Title = "Scanning QR code";

                scanPage.OnScanResult += (result) =>
                {
                    // Stop
                    scanPage.IsScanning = false;

                    if (IsNowScanning)
                    {
                        IsNowScanning = false;
                        // Navigation and overlay changes are marshalled onto the main thread,
                        // because the scan callback may not run on it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Pops the scanner page back to this page before the bag is handled,
                            // so the overlays show here.
                            Navigation.PopAsync();
                            int ID_Bag;
                            // The QR text must be a plain integer bag ID. For example, "1234" goes
                            // to checkScannedGuest, while "12A" shows the mismatch error.
                            if (int.TryParse(result.Text, out ID_Bag))
                            {
                                checkScannedGuest(ID_Bag);
                            }
                            else
                            {
                                showErrorPopUp("ERROR", "This luggage does not correspond with the selected hotel.", "error.png");
                            }
                        });

                    }
                };

                await Navigation.PushAsync(scanPage);
            }
            catch (FormatException e)
            {
                checkRes = new Varios(service).CheckResponse("formatException", pageError, null, this, e, contact, null);
                showErrorPopUp("ERROR", "This luggage does not correspond with the selected hotel.", "error.png");
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        private void checkScannedGuest(int ID_Bag)
        {
            try
            {
                // Linear search of the current hotel's guests by bag ID. The first match decides
                // the outcome and ends the loop.
                HotelGuest guesttmp = null;
                for (int x = 0; x < hotel.Guests.Count; x++)
                {
                    guesttmp = hotel.Guests[x];
                    if (ID_Bag == guesttmp.ID_Bag)
                    {
                        if(guesttmp.Checked == 1)
                        {
                            showPopUp("WARNING", "This luggage has already been scanned.\nGuest: "+ guesttmp.CompleteName+ "\nHotel: " + hotel.Name + "\nRoom type: " + guesttmp.RoomTypeDesc + "\nRoom number: "+ guesttmp.RoomNumber, "warning.png");
                        }
                        else
                        {
                            // registerGuest is async void and is not awaited. It shows the SUCCESS
                            // popup itself once the service confirms the insert.
                            scannedGuest = guesttmp;
                            registerGuest(guesttmp);
                        }
                        break;
                    }
                    // Reset on every pass that doesn't match, and the break above skips this line.
                    // After the loop, guesttmp is non-null only when a guest matched. For example,
                    // bag 7 absent from three guests leaves it null, and an empty list never
                    // enters the loop and also leaves it null.
                    guesttmp = null;
                }
                if (guesttmp == null)
                {
                    // Only reached for a bag not in this hotel. The other hotel's name is added to
                    // the error when one is found.
                    Hotel anotherHotel = isInAnotherHotel(ID_Bag);
                    if (anotherHotel != null)
                    {
                        showErrorPopUp("ERROR", "This luggage does not correspond with the selected hotel.\nIt correspond with the hotel " + anotherHotel.Name, "error.png");
                    }
                    else
                    {
                        showErrorPopUp("ERROR", "This luggage does not correspond with the selected hotel.", "error.png");
                    }
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Searches every hotel in list order, including the current one if the list holds it, and
        /// returns the first whose guests carry the bag ID. It returns null when none match or when
        /// an exception is reported.
        /// </summary>
        private Hotel isInAnotherHotel(int ID_Bag)
        {
            try
            {
                Hotel hotelTmp;
                for (int x = 0; x < hotels.Count; x++)
                {
                    hotelTmp = hotels[x];
                    for (int y = 0; y < hotelTmp.Guests.Count; y++)
                    {
                        if (hotelTmp.Guests[y].ID_Bag == ID_Bag)
                        {
                            return hotelTmp;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
            return null;
        }

        private async void registerGuest(HotelGuest guest)
        {
            // These values are saved so the row can be put back exactly as it was if the insert is
            // rejected or throws.
            var prevImg = guest.Img;
            var prevColor = guest.Color;
            var prevChecked = guest.Checked;
            // Marks the point after which the server has accepted the bag.
            bool recorded = false;
            try
            {
                guest.Img = "uncheck.png";
                guest.Color = "#9FF781";
                // The row's look and Checked are changed before the service call. If CheckResponse
                // reports a failure or the call throws, the earlier values are put back.
                guest.Checked = 1;
                String wsName = "InsertScannedBag";
                // Sends the contact ID, the hotel's provider ID, the bag ID and the page date.
                // CheckResponse then judges the string reply.
                String ws = await service.InsertScannedBag(contact.IDContact, hotel.idProvider, guest.ID_Bag, date.ToString("yyyy-MM-dd"));
                checkRes = new Varios(service).CheckResponse(ws, pageError, wsName, this, null, contact, null);
                // true is handled as a rejected insert. The row is restored and scannedGuest is
                // cleared, so a later tap is not mistaken for a scan result.
                if (checkRes)
                {
                    guest.Img = prevImg;
                    guest.Color = prevColor;
                    guest.Checked = prevChecked;
                    if (scannedGuest == guest)
                    {
                        scannedGuest = null;
                    }
                    return;
                }
                // From here on the insert has succeeded, so an exception below reports the error
                // without rolling the row back.
                recorded = true;
                // For example, a title showing 3/10 becomes 4/10 after setTitle.
                hotel.CheckedGuests = hotel.CheckedGuests + 1;
                setTitle();
                // Removing and reinserting at the same index keeps the order. It makes the
                // ObservableCollection raise change notifications, so the bound list view redraws
                // that row with its new image and color.
                var pos = hotel.Guests.IndexOf(guest);
                hotel.Guests.RemoveAt(pos);
                hotel.Guests.Insert(pos, guest);
                // A guest reached through a QR scan gets the SUCCESS overlay with full details. A
                // guest reached by tapping the icon gets a simple alert.
                if (scannedGuest == guest)
                {
                    scannedGuest = null;
                    showPopUp("SUCCESS", "It has been recorded the scanned luggage.\nGuest: " + guest.CompleteName + "\nHotel: " + hotel.Name + "\nRoom type: " + guest.RoomTypeDesc + "\nRoom number: " + guest.RoomNumber, "success.png");
                }
                else
                {
                    await DisplayAlert("Scanned luggage", "It has been recorded the scanned luggage to " + guest.CompleteName + " \n", "Ok");
                }
            }
            catch (Exception e)
            {
                // Rolls back only if the failure happened before the server accepted the bag.
                if (!recorded)
                {
                    guest.Img = prevImg;
                    guest.Color = prevColor;
                    guest.Checked = prevChecked;
                    if (scannedGuest == guest)
                    {
                        scannedGuest = null;
                    }
                }
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        private async void unregisterGuest(HotelGuest guest)
        {
            // These values are saved so a failed delete can put the row back.
            var prevImg = guest.Img;
            var prevColor = guest.Color;
            var prevChecked = guest.Checked;
            bool removed = false;
            try
            {
                guest.Img = "check.png";
                // This mirrors registerGuest in reverse. The look reverts and Checked becomes 0
                // before the delete call, and the earlier values are put back if the call fails.
                guest.Color = "White";
                guest.Checked = 0;
                String wsName = "DeleteScannedBag";
                // Unlike the insert, the delete sends no contact ID, only the provider ID, the bag
                // ID and the date.
                String ws = await service.DeleteScannedBag(hotel.idProvider, guest.ID_Bag, date.ToString("yyyy-MM-dd"));
                checkRes = new Varios(service).CheckResponse(ws, pageError, wsName, this, null, contact, null);
                // true is handled as a rejected delete, and the row returns to its checked look
                // and value.
                if (checkRes)
                {
                    guest.Img = prevImg;
                    guest.Color = prevColor;
                    guest.Checked = prevChecked;
                    return;
                }
                // After this point the delete has succeeded, so later exceptions don't undo the
                // row change.
                removed = true;
                // For example, 4/10 becomes 3/10 in the title.
                hotel.CheckedGuests = hotel.CheckedGuests - 1;
                setTitle();
                // Same remove-and-reinsert refresh as in registerGuest, so the row redraws
                // unchecked.
                var pos = hotel.Guests.IndexOf(guest);
                hotel.Guests.RemoveAt(pos);
                hotel.Guests.Insert(pos, guest);
                await DisplayAlert("Scanned luggage", "It has been removed the recorded luggage to " + guest.CompleteName + " \n", "Ok");
            }
            catch (Exception e)
            {
                // The row is restored only if the delete never succeeded.
                if (!removed)
                {
                    guest.Img = prevImg;
                    guest.Color = prevColor;
                    guest.Checked = prevChecked;
                }
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        private void hidePopUp()
        {
            try
            {
                PopupLayout.IsVisible = false;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Fills and shows the success or warning overlay. It stays visible until one of its two
        /// buttons hides it. The icon is an image file name such as success.png or warning.png.
        /// </summary>
        private void showPopUp(String title, String msg, String icon)
        {
            try
            {
                PopupTitle.Text = title;
                PopupMsg.Text = msg;
                PopupIcon.Source = icon;
                PopupLayout.IsVisible = true;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        private void hideErrorPopUp()
        {
            try
            {
                ErrorPopupLayout.IsVisible = false;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

        /// <summary>
        /// Error counterpart of showPopUp, with its own title, message, icon and layout. Both
        /// overlays can be visible at once, since neither one hides the other.
        /// </summary>
        private void showErrorPopUp(String title, String msg, String icon)
        {
            try
            {
                ErrorPopupTitle.Text = title;
                ErrorPopupMsg.Text = msg;
                ErrorPopupIcon.Source = icon;
                ErrorPopupLayout.IsVisible = true;
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }
    }
}
