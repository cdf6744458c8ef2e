/*
 * Wraps the app's HTTP JSON API in async methods. Each method builds a request from its arguments
 * and sends it on one shared HttpClient: POST methods serialize an anonymous object to JSON, and
 * GET methods format values into the URL path. Each method then returns the response body, either
 * raw or deserialized. Login must run before the other calls because it stores the token and puts
 * a Bearer header on that shared client. HTTP status codes are never checked. Some methods choose
 * between data and an ErrorResponse by whether the body contains "Message", some read error and
 * data from one envelope, and most hand the raw string to the caller.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using JWT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AppMobile.RestWebService
{
    /// <summary>
    /// One instance owns one HttpClient, its base address and, after Login, the bearer token. Every
    /// call made through the same instance shares that state, so creating a second instance means
    /// logging in again.
    /// </summary>
    public class RestWebApiService : IRestWebApiService
    {
        /// <summary>
        /// Media type given to every JSON body built with StringContent in this class, always
        /// together with UTF-8 encoding.
        /// </summary>
        public const string CONTENT_TYPE = "application/json";

        /// <summary>
        /// The root the client was built with. Setting it later does not move Client.BaseAddress,
        /// which the constructor fixed once.
        /// </summary>
        public string WebApiUrl { get; set; }
        /// <summary>
        /// Key passed to the JWT decoder in Login to verify the token's signature. A token signed
        /// with any other key fails decoding, and Login turns that failure into its empty result.
        /// </summary>
        public string SecretKey { get; set; }
        /// <summary>
        /// Used by every method. Login adds the Authorization header to its DefaultRequestHeaders,
        /// so replacing this client drops the token for all later requests.
        /// </summary>
        public HttpClient Client { get; set; }
        /// <summary>
        /// Right after the authenticate call this holds the whole response body, and it becomes the
        /// bare token only once Login finds a non-empty Token member. After a failed login it still
        /// holds the raw body.
        /// </summary>
        public string Token { get; set; }

        public RestWebApiService(string webAPIURL)
        {
            this.WebApiUrl = webAPIURL;
            this.Client = new HttpClient();
            this.Client.BaseAddress = new Uri(this.WebApiUrl);
            // SecretKey gets its value here, and Login reads it when verifying the token.
            this.SecretKey = "YOUR_JWT_SECRET_KEY";
        }

        /// <summary>
        /// Posts the device OS and local app version. It returns the server's text unchanged, or
        /// only the error message when the body looks like an error.
        /// </summary>
        public async Task<string> GetConfiguration(string deviceOS, string appLocalVersion)
        {
            var data = JsonConvert.SerializeObject(new 
            {
                deviceOS = deviceOS,
                appLocalVersion = appLocalVersion
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            // The status code is not checked, so a failed request is recognised only by the body
            // test below.
            var response = await Client.PostAsync("/api/system/getConfiguration", content);
            var str = await response.Content.ReadAsStringAsync();

            // Ordinal, case-sensitive substring test on the whole body: a body containing
            // "Message" takes the error branch, while one containing only "message" in lower case
            // does not.
            if (str.Contains("Message"))
            {
                // Json.NET matches member names case-insensitively by default, so a "Message" key
                // in the body fills ErrorResponse.message.
                return JsonConvert.DeserializeObject<ErrorResponse>(str).message;
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// The first item means something different on each path. On success it is the token's
        /// nameid claim. When no token comes back it is the server's error message. If anything
        /// throws it is an empty string. The second item is, in the same order, the contact from
        /// the response, a contact with only NickName set, or an empty contact.
        /// </summary>
        public async Task<Tuple<string, Contact>> Login(string userName, string password)
        {
            try
            {
                // imei is sent as a fixed string, not taken from a parameter.
                var data = JsonConvert.SerializeObject(new
                {
                    userName = userName,
                    password = password,
                    imei = "1333"
                });

                var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

                var response = await Client.PostAsync("/api/authorize/authenticate", content);
                // Token holds the whole response body here, not the token alone.
                Token = await response.Content.ReadAsStringAsync();

                // Only the shape of this template matters to DeserializeAnonymousType. The body is
                // read as an object with Token and Contact members, and a member the body lacks
                // comes back empty or null.
                var tokenAndContact = new { Token = "", Contact = new Contact() };
                var myContact = JsonConvert.DeserializeAnonymousType(Token, tokenAndContact);

                // A missing or empty Token member counts as a failed login, and the same body is
                // then read again as an ErrorResponse.
                if (String.IsNullOrEmpty(myContact.Token))
                {
                    var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(Token);
                    return new Tuple<string, Contact>(errorResponse.message, new Contact() { NickName = userName });
                }
                // Trim removes only leading and trailing double quotes. For example,
                // "\"aaa.bbb.ccc\"" becomes aaa.bbb.ccc.
                Token = myContact.Token.Trim('"');
                // With verify set to true, the decoder checks the signature against SecretKey and
                // throws on a mismatch or a malformed token. The catch below then returns the
                // empty result without setting the header, although Token already holds the
                // trimmed token.
                IDictionary<string, object> res = JWT.JsonWebToken.DecodeToObject(Token, SecretKey, true) as IDictionary<string, object>;

                // The header is set only after decoding succeeds. Every later request from this
                // instance then carries this bearer token until another successful Login replaces
                // it.
                this.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                // If the token has no nameid claim, the indexer throws, and that also ends in the
                // catch below.
                return new Tuple<string, Contact>(res["nameid"].ToString(), myContact.Contact);
            }
            catch (Exception)
            {
                // Every exception collapses into this one result, including network failures,
                // unreadable bodies and signature errors, so the caller cannot tell which one
                // happened.
                return new Tuple<string, Contact>(string.Empty, new Contact());
            }
        }

        /// <summary>
        /// Obtener datos del contacto mediante su id
        /// </summary>
        /// <param name="idContact"></param>
        /// <returns></returns>
        public async Task<Contact> GetContactById(string idContact)
        {
            // idContact is inserted into the path exactly as passed.
            var result = await Client.GetAsync(string.Format("/api/contact/id/{0}", idContact));
            var str = await result.Content.ReadAsStringAsync();
            // The body is parsed twice: typed here for the ordinary fields, then as a JObject so
            // that Varios.GetRolTypesOfJson can read the roles from the raw JSON.
            var json = JsonConvert.DeserializeObject<Contact>(str);

            // Nothing here catches exceptions. A body that is not a JSON object makes
            // JObject.Parse throw straight to the caller.
            var myObject = JObject.Parse(str);

            // Replaces whatever Roles the typed deserialization produced.
            json.Roles = Varios.GetRolTypesOfJson(myObject);

            return json;
        }

        public async Task<String> UpdateAcceptedTermsContact(string idContact)
        {
            var result = await Client.GetAsync("");
            return await result.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de clientes salientes de un guía
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<ObservableCollection<DepartureGuest>, ErrorResponse>> GetDepartureGuests(string idContact, string date)
        {
            ErrorResponse error = null;
            // Only one of the branches below assigns a value, so at most one of error and resList
            // ends up non-null, and callers check which side of the tuple is set.
            ObservableCollection<DepartureGuest> resList = null;

            // date is sent as the given string, with no parsing or formatting here.
            var data = JsonConvert.SerializeObject(new { idContact = idContact, date = date });
            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/guest/getDepartureGuest", content);
            var str = await response.Content.ReadAsStringAsync();

            // Same case-sensitive "Message" substring test as GetConfiguration, used to decide
            // between an error and a list.
            if (str.Contains("Message"))
            {
                error = JsonConvert.DeserializeObject<ErrorResponse>(str);
            }
            else
            {
                resList = JsonConvert.DeserializeObject<ObservableCollection<DepartureGuest>>(str);
            }

            return new Tuple<ObservableCollection<DepartureGuest>, ErrorResponse>(resList, error);
        }

        #region Reference Optionals

        /// <summary>
        /// Obtener opcionales de una reserva
        /// </summary>
        /// <param name="idReference"></param>
        /// <returns></returns>
        public async Task<Tuple<ObservableCollection<ReferenceOptionals>, ErrorResponse>> GetReferenceOptionals(string idReference)
        {
            ErrorResponse error = null;
            ObservableCollection<ReferenceOptionals> resList = null;

            // idReference goes into the path as-is.
            var result = await Client.GetAsync(string.Format("/api/optional/getReferenceOptionals/{0}", idReference));
            var str = await result.Content.ReadAsStringAsync();

            // A body containing "Message" is read as an ErrorResponse, and anything else as the
            // list of optionals.
            if (str.Contains("Message"))
            {
                error = JsonConvert.DeserializeObject<ErrorResponse>(str);
            }
            else
            {
                resList = JsonConvert.DeserializeObject<ObservableCollection<ReferenceOptionals>>(str);
            }

            return new Tuple<ObservableCollection<ReferenceOptionals>, ErrorResponse>(resList, error);
        }

        /// <summary>
        /// Returns the raw response body. Whether the insert succeeded is left to the caller to
        /// read from that text.
        /// </summary>
        public async Task<string> InsertReference(string name, int idClient, int idContact, int idCurrency, int idReference, int idSaleType)
        {
            var data = JsonConvert.SerializeObject(new
            {
                name = name,
                idClient = idClient,
                idContact = idContact,
                idCurrency = idCurrency,
                idReference = idReference,
                idSaleType = idSaleType
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/insertReference", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// serviceDate is sent as the caller's string rather than a DateTime, so its format is
        /// whatever the caller produces.
        /// </summary>
        public async Task<string> InsertService(int idContact, int idCurrency, int idReference, int idProduct, int age,
                                  string serviceDate, int idGuest)
        {
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idCurrency = idCurrency,
                idReference = idReference,
                idProduct = idProduct,
                age = age,
                serviceDate = serviceDate,
                idGuest = idGuest
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/insertService", content);
            return await response.Content.ReadAsStringAsync();
        }

        #endregion

        /// <summary>
        /// Obtener los hoteles y clientes de un guia de los tours que tiene ese día
        /// </summary>
        /// <param name="idContact"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public async Task<Tuple<Tuple<ObservableCollection<HotelAux>,
            ObservableCollection<GuestAux>>, ErrorResponse>> GetHotelsAndGuests(
            string idContact, string date)
        {
            // Both values become separate path segments. A date containing '/' would add extra
            // segments and reach a different route.
            var result = await Client.GetAsync(string.Format("/api/hotel/getHotels/{0}/{1}",
                idContact, date));

            var str = await result.Content.ReadAsStringAsync();

            ErrorResponse error = null;
            Tuple<ObservableCollection<HotelAux>, ObservableCollection<GuestAux>>  resTuple = null;

            // Same "Message" substring test as the other tuple-returning methods.
            if (str.Contains("Message"))
            {
                error = JsonConvert.DeserializeObject<ErrorResponse>(str);
            }
            else
            {
                // Template whose Hotels and Guests members are filled from the body members with
                // the same names.
                var typedValue = new
                {
                    Hotels = new ObservableCollection<HotelAux>(),
                    Guests = new ObservableCollection<GuestAux>()
                };

                var resObject = JsonConvert.DeserializeAnonymousType(str, typedValue);
                // Repackaged into a Tuple so that the anonymous type does not leak out through the
                // return type.
                resTuple = new Tuple<ObservableCollection<HotelAux>, ObservableCollection<GuestAux>>
                    (resObject.Hotels, resObject.Guests);
            }

            return new Tuple<Tuple<ObservableCollection<HotelAux>, ObservableCollection<GuestAux>>, ErrorResponse>(resTuple, error);
        }

        /// <summary>
        /// The caller passes the date as a string. The raw body is returned without interpretation.
        /// </summary>
        public async Task<string> InsertScannedBag(int idContact, int idProvider, int idBag, string date)
        {
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idProvider = idProvider,
                idBag = idBag,
                date = date
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/scannedBag/insertScannedBag", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> DeleteScannedBag(int idProvider, int idBag, string date)
        {
            // Same body shape as InsertScannedBag, except that idContact is always sent as 0.
            var data = JsonConvert.SerializeObject(new
            {
                idContact = 0,
                idProvider = idProvider,
                idBag = idBag,
                date = date
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/scannedBag/deleteScannedBag", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de transferencias (OUTs e INs) de varios días desde la fecha dada
        /// </summary>
        /// <returns></returns>
        public async Task<string> TransferSearch(int idContact, string date, bool showNOTransfers)
        {
            // string.Format renders the bool as "True" or "False". For example, (5, "d", true)
            // becomes /api/transfer/transfersSearch/5/d/True.
            var response = await Client.GetAsync(string.Format("/api/transfer/transfersSearch/{0}/{1}/{2}",
                                                        idContact, date, showNOTransfers));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de transferencias (OUTs e INs) de varios días desde la fecha dada
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetDeparturesOfGuide(int idContact, int numDays)
        {
            // This overload uses the transfer route. The string overload of the same name further
            // down uses the optional route.
            var response = await Client.GetAsync(string.Format("/api/transfer/getDeparturesOfGuide/{0}/{1}",
                                                        idContact, numDays));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de proveedores de una ciudad
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetProvidersByCity(int idCity)
        {
            // Returns raw JSON text, as do the voucher lookups that follow, and leaves parsing to
            // the caller.
            var response = await Client.GetAsync(string.Format("/api/vouchers/getProvidersByCity/{0}", idCity));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de productos de un proveedor
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetVoucherProductsByProvider(int idProvider)
        {
            var response = await Client.GetAsync(string.Format("/api/vouchers/getVoucherProductsByProvider/{0}", idProvider));
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Listado de servicios de un producto
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetServicesOfProduct(int idProduct, int idContact)
        {
            // The product id and the contact id go into the path in that order.
            var response = await Client.GetAsync(string.Format("/api/vouchers/getServicesOfProduct/{0}/{1}", idProduct, idContact));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetVouchersCities()
        {
            // No parameters. The route is fixed and the body is returned unparsed.
            var response = await Client.GetAsync("/api/vouchers/getVoucherCities");
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetVouchersByProductAndDate(int idProduct, string serviceDate)
        {
            // Sends the same body as GetVouchers, but to a different route.
            var data = JsonConvert.SerializeObject(new
            {
                idProduct = idProduct,
                serviceDate = serviceDate
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/vouchers/getVouchersByProductAndDate", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetVouchers(int idProduct, string serviceDate)
        {
            var data = JsonConvert.SerializeObject(new
            {
                idProduct = idProduct,
                serviceDate = serviceDate
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            // Same body as GetVouchersByProductAndDate; only the route differs.
            var response = await Client.PostAsync("/api/vouchers/GetVouchers", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GenerateVoucher(int idProduct, int idContact, string confirmationNumber,
            bool isDefinitive, string serviceDate)
        {
            // isDefinitive is sent as a number: Convert.ToInt32 maps true to 1 and false to 0.
            var data = JsonConvert.SerializeObject(new
            {
                idProduct = idProduct,
                idContact = idContact,
                confirmationNumber = confirmationNumber,
                isDefinitive = Convert.ToInt32(isDefinitive),
                serviceDate = serviceDate
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/vouchers/GenerateVoucher", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Returns error and data from one envelope instead of using the "Message" test. The caller
        /// has to check Error as well as the two lists.
        /// </summary>
        public async Task<Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>> ReferencesSearchDT
            (string text, int idGuide, string startDate, string endDate, string listOfIDReferenceStatus, bool filterReferenceStatus)
        {
            // filterReferenceStatus goes out as 1 or 0, and listOfIDReferenceStatus is passed
            // through as the caller's string.
            var data = JsonConvert.SerializeObject(new
            {
                text = text,
                idGuide = idGuide,
                startDate = startDate,
                endDate = endDate,
                listOfIDReferenceStatus = listOfIDReferenceStatus,
                filterReferenceStatus = Convert.ToInt32(filterReferenceStatus)
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/referencesSearchDT", content);
            var str = await response.Content.ReadAsStringAsync();

            // Template saying the body is an object with Error, DtReferences and DtGuideOptionals
            // members. The returned items are whatever those members held.
            var typedValue = new
            {
                Error = new ErrorResponse(),
                DtReferences = new List<PendingReferences>(),
                DtGuideOptionals = new List<PendingReferencesServices>()
            };

            var result = JsonConvert.DeserializeAnonymousType(str, typedValue);

            return new Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>
                (result.Error, result.DtReferences, result.DtGuideOptionals);
        }

        /// <summary>
        /// Builds the same request as the overload above, with text, startDate and endDate sent as
        /// empty strings, so only the guide and the status filter narrow the search.
        /// </summary>
        public async Task<Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>> ReferencesSearchDT
            (int idGuide, string listOfIDReferenceStatus, bool filterReferenceStatus)
        {
            var data = JsonConvert.SerializeObject(new
            {
                text = "",
                idGuide = idGuide,
                startDate = "",
                endDate = "",
                listOfIDReferenceStatus = listOfIDReferenceStatus,
                filterReferenceStatus = Convert.ToInt32(filterReferenceStatus)
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/referencesSearchDT", content);
            var str = await response.Content.ReadAsStringAsync();

            var typedValue = new
            {
                Error = new ErrorResponse(),
                DtReferences = new List<PendingReferences>(),
                DtGuideOptionals = new List<PendingReferencesServices>()
            };

            var result = JsonConvert.DeserializeAnonymousType(str, typedValue);

            return new Tuple<ErrorResponse, List<PendingReferences>, List<PendingReferencesServices>>
                (result.Error, result.DtReferences, result.DtGuideOptionals);
        }

        public async Task<string> CancelReference(int idContact, int idReference, bool preCancel)
        {
            // preCancel is sent as 1 or 0, using the same Convert.ToInt32 mapping as the other
            // flags.
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idReference = idReference,
                preCancel = Convert.ToInt32(preCancel)
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/cancelReference", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetCountries()
        {
            var response = await Client.GetAsync("/api/reference/getCountries");
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Obtener informacion de una reserva
        /// </summary>
        /// <param name="idReference"></param>
        /// <returns></returns>
        public async Task<string> GetReference(int idReference)
        {
            // idReference is formatted into the path. The body comes back unparsed.
            var response = await Client.GetAsync(string.Format("/api/reference/getReference/{0}", idReference));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> ConfirmReference(string idContact, string idReference, string nameClient, 
                                string idCountry, string creditCardType, string email, string address, string city, 
                                string postalCode, string currencyValue, string idPaymentType, string isRelease)
        {
            // Every field goes out as a JSON string exactly as passed, including ids,
            // currencyValue and isRelease, because all the parameters are strings.
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idReference = idReference,
                nameClient = nameClient,
                idCountry = idCountry,
                creditCardType = creditCardType,
                email = email,
                address = address,
                city = city,
                postalCode = postalCode,
                currencyValue = currencyValue,
                idPaymentType = idPaymentType,
                isRelease = isRelease
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/confirmReference", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> MakeSale(string idContact, ReferenceSales rs)
        {
            // Nullable ids become "" when empty, or their digits otherwise: idReference 42 becomes
            // "42". Enums are cast to their numeric values. creditCard is cast to int and then to
            // a string, with "" when null. idGuest.Value throws InvalidOperationException before
            // any request is sent if rs.idGuest has no value, so it must be set.
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idReference = rs.idReference == null ? "" : rs.idReference.Value.ToString(),
                idReferenceParent = rs.idReferenceParent,
                idSaleType = (int)rs.saleType,
                idSaleCurrency = (int)rs.currency,
                idActivityPaymentType = (int)rs.paymentType,
                idGuest = rs.idGuest.Value,
                activityDate = rs.date,
                lOptionals = rs.lOptionals,
                idCountry = rs.idCountry,
                creditCardType = rs.creditCard == null ? "" : ((int)rs.creditCard.Value).ToString(),
                email = rs.email,
                address = rs.address,
                city = rs.city,
                postalCode = rs.postalCode,
                idStaff = rs.idStaff == null ? "" : rs.idStaff.Value.ToString(),
                isPending = rs.isPending
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/MakeSale", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> CreatePendingReference(string idContact, ReferenceSales rs)
        {
            // Sends a subset of MakeSale's body, without idReference, payment type, date, country
            // or customer contact fields. The same rules hold: idGuest must have a value and
            // idStaff becomes "" when null.
            var data = JsonConvert.SerializeObject(new
            {
                idContact = idContact,
                idReferenceParent = rs.idReferenceParent,
                idSaleType = (int)rs.saleType,
                idSaleCurrency = (int)rs.currency,
                idGuest = rs.idGuest.Value,
                lOptionals = rs.lOptionals,
                idStaff = rs.idStaff == null ? "" : rs.idStaff.Value.ToString()
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/CreatePendingReference", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetCreditCardTypes()
        {
            var response = await Client.GetAsync("/api/reference/getCreditCardTypes");
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Bloquear la Reserva para poderla modificar
        /// </summary>
        /// <param name="idContact"></param>
        /// <param name="idReference"></param>
        /// <returns></returns>
        public async Task<string> UpdateReference(string idContact, string idReference)
        {
            // Both ids go into the path as-is, and the raw body is returned.
            var response = await Client.GetAsync(string.Format("/api/reference/updateReference/{0}/{1}",
                idContact, idReference));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetServices(string idReference)
        {
            // idReference is a string here, inserted into the path unchanged.
            var response = await Client.GetAsync(string.Format("/api/reference/getServices/{0}", idReference));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> ChangeCurrencyReference(string idReference, string idCurrencyFrom, string idCurrencyTo, string idContact)
        {
            // Currency ids and the contact are all sent as strings, exactly as passed.
            var data = JsonConvert.SerializeObject(new
            {
                idReference = idReference,
                idCurrencyFrom = idCurrencyFrom,
                idCurrencyTo = idCurrencyTo,
                idContact = idContact
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/changeCurrencyReference", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> SearchExchangeRate(string idCurrencyFrom, string idCurrencyTo, string idContact)
        {
            // Same field names as ChangeCurrencyReference, minus idReference.
            var data = JsonConvert.SerializeObject(new
            {
                idCurrencyFrom = idCurrencyFrom,
                idCurrencyTo = idCurrencyTo,
                idContact = idContact
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/reference/SearchExchangeRate", content);
            return await response.Content.ReadAsStringAsync();
        }

        #region Extras

        /// <summary>
        /// Crear un listado de ventas de un guía
        /// Pdf en base64
        /// </summary>
        /// <returns></returns>
        public async Task<string> SendGuideSales(string text,
            string idGuide, string startDate, string endDate, string listOfIDReferenceStatus, string filterReferenceStatus)
        {
            // Unlike ReferencesSearchDT, filterReferenceStatus is a string passed through
            // unchanged, so the caller supplies the value in the form the server reads. The raw
            // response text is returned.
            var data = JsonConvert.SerializeObject(new
            {
                text = text,
                idGuide = idGuide,
                startDate = startDate,
                endDate = endDate,
                listOfIDReferenceStatus = listOfIDReferenceStatus,
                filterReferenceStatus = filterReferenceStatus
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/sendGuideSales", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Registrar Error Aplicacion por Email
        /// Registrar llamada Api
        /// </summary>
        /// <returns></returns>
        public async Task<string> LogExceptionEmail(string subject,
            string body, string idContact, string nickName)
        {
            // All four values are sent as given. The raw reply is returned to the caller.
            var data = JsonConvert.SerializeObject(new
            {
                subject = subject,
                body = body,
                idContact = idContact,
                nickName = nickName
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/email/logExceptionEmail", content);
            return await response.Content.ReadAsStringAsync();
        }

        #endregion

        /// <summary>
        /// Listado de transferencias (OUTs e INs) de varios días desde la fecha dada
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetDeparturesOfGuide(string idGuide, string numDays)
        {
            // Shares its name with the int overload above but queries the optional route, with
            // both values placed in the path as strings.
            var response = await Client.GetAsync(string.Format("/api/optional/getDeparturesOfGuide/{0}/{1}",
                                                        idGuide, numDays));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetContactsOfProvider(string idProvider)
        {
            // idProvider goes into the path unchanged.
            var response = await Client.GetAsync(string.Format("/api/vouchers/getContactsOfProvider/{0}", idProvider));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> SendVoucherByEmail(string idContactEmailTo, string subject, string body, string idVoucher, string refCode, string idContactSentBy)
        {
            // Sends the recipient and sender contact ids, the voucher id and the message text as
            // strings, exactly as passed.
            var data = JsonConvert.SerializeObject(new
            {
                idContactEmailTo = idContactEmailTo,
                subject = subject,
                body = body,
                idVoucher = idVoucher,
                refCode = refCode,
                idContactSentBy = idContactSentBy
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/vouchers/sendVoucherByEmail", content);
            return await response.Content.ReadAsStringAsync();
        }

        #region App Service Master

        public async Task<string> GetOptionalsOfDeparture(string departureDate, string idGuide)
        {
            // Posts the date and guide as strings. The reply is returned unparsed.
            var data = JsonConvert.SerializeObject(new
            {
                departureDate = departureDate,
                idGuide = idGuide
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/getOptionalsOfDeparture", content);
            return await response.Content.ReadAsStringAsync();
        }


        public async Task<string> ReferencesSearch(string text,
            string idGuide, string startDate, string endDate, string listOfIDReferenceStatus, string filterReferenceStatus)
        {
            // Builds the same body as SendGuideSales but posts it to the referencesSearch route.
            var data = JsonConvert.SerializeObject(new
            {
                text = text,
                idGuide = idGuide,
                startDate = startDate,
                endDate = endDate,
                listOfIDReferenceStatus = listOfIDReferenceStatus,
                filterReferenceStatus = filterReferenceStatus
            });

            var content = new StringContent(data, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/referencesSearch", content);
            return await response.Content.ReadAsStringAsync();
        }


        public async Task<string> GetVoucher(string idVoucher)
        {
            // idVoucher goes into the path as-is, and the body is returned as text.
            var response = await Client.GetAsync(string.Format("/api/vouchers/getVoucher/{0}", idVoucher));
            return await response.Content.ReadAsStringAsync();
        }


        public async Task<string> GenerateClient(string idGuest)
        {
            // idGuest goes into the path as-is.
            var response = await Client.GetAsync(string.Format("/api/Guest/GenerateClient/{0}", idGuest));
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<List<PricesModel>> GetOptionalsPrices(List<OptionalsModel> list)
        {
            // The list itself becomes the request body as a JSON array, not wrapped in an object.
            var item = JsonConvert.SerializeObject(list);

            var content = new StringContent(item, Encoding.UTF8, CONTENT_TYPE);

            var response = await Client.PostAsync("/api/optional/GetOptionalsPrices", content);

            var resString = await response.Content.ReadAsStringAsync();
            // There is no "Message" test here. A body that is not a JSON array makes
            // DeserializeObject throw, and the exception reaches the caller.
            return JsonConvert.DeserializeObject<List<PricesModel>>(resString);
        }

        #endregion
    }
}
