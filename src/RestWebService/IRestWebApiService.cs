/*
 * Declares the asynchronous calls made to the remote web API, together with read-write properties
 * for its URL, secret key, token and HttpClient. Most operations take IDs and dates as int or
 * string and return a Task of string. Others return typed model collections, often in a Tuple with
 * an ErrorResponse. Varios uses LogExceptionEmail from here to send its error reports.
 */
using System.Collections.ObjectModel;
using AppMobile.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System;

namespace AppMobile.RestWebService
{
    public interface IRestWebApiService
    {

        string WebApiUrl { get; set; }
        string SecretKey { get; set; }
        string Token { get; set; }

        HttpClient Client  {get; set;}

        /// <summary>
        /// The Tuple's Item1 is a string and Item2 the Contact.
        /// </summary>
        Task<Tuple<string, Contact>> Login(string userName, string password);
        Task<string> GetConfiguration(string deviceOS, string appLocalVersion);

        Task<Contact> GetContactById(string id);
        Task<string> UpdateAcceptedTermsContact(string idContact);
        /// <summary>
        /// Item1 holds the guests and Item2 an ErrorResponse; GetReferenceOptionals and
        /// GetHotelsAndGuests use the same pairing.
        /// </summary>
        Task<Tuple<ObservableCollection<DepartureGuest>, ErrorResponse>> GetDepartureGuests(string idContact, string date);

        Task<Tuple<ObservableCollection<ReferenceOptionals>, ErrorResponse>> GetReferenceOptionals(string idReference);
        Task<string> InsertReference(string name, int idClient, int idContact, int idCurrency, int idReference, int idSaleType);
        Task<string> InsertService(int idContact, int idCurrency, int idReference, int idProduct, int age, string serviceDate, int idGuest);

        /// <summary>
        /// Nested Tuple: Item1.Item1 holds the hotels, Item1.Item2 the guests and Item2 the
        /// ErrorResponse.
        /// </summary>
        Task<Tuple<Tuple<ObservableCollection<HotelAux>, ObservableCollection<GuestAux>>, ErrorResponse>> GetHotelsAndGuests(string idContact, string date);
        /// <summary>
        /// Insert and delete take the same provider, bag and date keys, but delete has no contact
        /// ID.
        /// </summary>
        Task<string> InsertScannedBag(int idContact, int idProvider, int idBag, string date);
        Task<string> DeleteScannedBag(int idProvider, int idBag, string date);
        Task<string> TransferSearch(int idContact, string date, bool showNOTransfers);
        /// <summary>
        /// A string-typed overload further down takes idGuide and numDays; C# picks between the two
        /// by argument types.
        /// </summary>
        Task<string> GetDeparturesOfGuide(int idContact, int numDays);
        Task<string> GetProvidersByCity(int idCity);
        Task<string> GetVoucherProductsByProvider(int idProvider);
        Task<string> GetServicesOfProduct(int idProduct, int idContact);
        Task<string> GetVouchersCities();
        Task<string> GetVouchersByProductAndDate(int idProduct, string serviceDate);
        Task<string> GetVouchers(int idProduct, string serviceDate);
        Task<string> GenerateVoucher(int idProduct, int idContact, string confirmationNumber, bool isDefinitive, string serviceDate);
        /// <summary>
        /// Here the ErrorResponse comes first, unlike the other Tuple results, followed by the
        /// references and their services.
        /// </summary>
        Task<Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>> ReferencesSearchDT(string text, int idGuide, string startDate, string endDate, string listOfIDReferenceStatus, bool filterReferenceStatus);
        /// <summary>
        /// Overload without the search text or date range.
        /// </summary>
        Task<Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>> ReferencesSearchDT(int idGuide, string listOfIDReferenceStatus, bool filterReferenceStatus);
        Task<string> CancelReference(int idContact, int idReference, bool preCancel);
        //PayReference methods
        Task<string> GetCountries();
        Task<string> GetReference(int idReference);
        /// <summary>
        /// Every argument is a string, including IDs, the currency value and the isRelease flag, so
        /// callers must format values before the call.
        /// </summary>
        Task<string> ConfirmReference(string idContact, string idReference, string nameClient,
             string idCountry, string creditCardType, string email, string address,
             string city, string postalCode, string currencyValue, string idPaymentType,
             string isRelease);
        Task<string> GetCreditCardTypes();
        Task<string> UpdateReference(string idContact, string idReference);
        Task<string> GetServices(string idReference);
        Task<string> ChangeCurrencyReference(string idReference, string idCurrencyFrom, string idCurrencyTo, string idContact);
        Task<string> SearchExchangeRate(string idCurrencyFrom, string idCurrencyTo, string idContact);

        /// <summary>
        /// Takes the same string-only parameters as ReferencesSearch below; filterReferenceStatus
        /// is passed as text here, while ReferencesSearchDT takes it as bool.
        /// </summary>
        Task<string> SendGuideSales(string text, string idGuide, string startDate, string endDate,
            string listOfIDReferenceStatus, string filterReferenceStatus);

        //errors controlados
        Task<string> LogExceptionEmail(string subject, string body, string idContact, string nickName);

        Task<string> GetDeparturesOfGuide(string idGuide, string numDays);
        Task<string> GetContactsOfProvider(string idProvider);
        //emailvoucher
        Task<string> SendVoucherByEmail(string idContactEmailTo, string subject, 
                string body, string idVoucher, string refCode, string idContactSentBy);
        Task<string> GetOptionalsOfDeparture(string departureDate, string idGuide);
        Task<string> ReferencesSearch(string text, string idGuide, string startDate, string endDate,
            string listOfIDReferenceStatus, string filterReferenceStatus);
        Task<string> GetVoucher(string idVoucher);
        /// <summary>
        /// Takes the optionals as a list and returns typed PricesModel results rather than a
        /// string.
        /// </summary>
        Task<List<PricesModel>> GetOptionalsPrices(List<OptionalsModel> l);
        Task<string> GenerateClient(string idGuest);
        //para reserva y venta directa
        Task<string> MakeSale(string idContact, ReferenceSales rs);
        Task<string> CreatePendingReference(string idContact, ReferenceSales rs);
    }

}
