using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherMealsSendPage : ContentPage
    {
        string pageError = "vouchersMeals";
        List<ProviderContact> lContacts = new List<ProviderContact>();
        VouchersBody finalVoucher;
        Contact contact;
        int finalContact = -1;
        ErrorMessageDAO errorMessageDAO;
        ErrorResponse errMsg = new ErrorResponse();
        Dictionary<string, Object> paramsService = new Dictionary<string, Object>();
        bool checkRes;
        IRestWebApiService service;

        /// <summary>
        /// The constructor starts loading contacts without waiting for them. The picker and editors
        /// fill in later, once GetContactsOfProvider returns.
        /// </summary>
        public VoucherMealsSendPage(Contact contact, VouchersBody finalVoucher, IRestWebApiService service)
        {
            try
            {
                this.InitializeComponent();
                this.service = service;
                this.contact = contact;
                this.finalVoucher = finalVoucher;
                this.errorMessageDAO = ErrorMessageDAO.getInstance();

                fillPickers();

                //Se asignan los labels de esta página
                lblContacts.Text = "Contacts:";
                lblSubject.Text = "Subject:";
                lblBody.Text = "Body:";

            }
            catch (Exception ex)
            {
                // Failures during construction are passed to CheckResponse as "exception" instead
                // of being thrown to the caller that pushes the page.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        /// <summary>
        /// This is async void because the constructor cannot await it. Exceptions from fillContacts
        /// are caught here because no caller can observe them.
        /// </summary>
        private async void fillPickers()
        {
            try
            {
                await fillContacts();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        /// <summary>
        /// Busca los contactos del proveedor y llama a los metodos que creas el texto por default de las cajas de texto
        /// y llenan los dropdowns de contactos necesarios
        /// </summary>
        private async Task fillContacts()
        {
            IProgressDialog loading = UserDialogs.Instance.Loading("Loading data...");

            try
            {
                List<string> names = new List<string>();
                string response;
                string wsName = "GetContactsOfProvider";

                //Aquí se reciben los contactos
                response = await service.GetContactsOfProvider(finalVoucher.ID_Provider.ToString());

                //Se verifica que la respuesta tenga algun error
                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact, null);


                // When the check reports an error, the method stops before deserializing and the
                // picker stays empty. The finally block still hides the loader.
                if (checkRes) return;

                List<ProviderContact> lContactsAux = new List<ProviderContact>();
                //Se desserializa la respuesta
                lContactsAux = JsonConvert.DeserializeObject<List<ProviderContact>>(response);

                // The list is cleared before refilling so a second load cannot duplicate contacts
                // or shift picker indexes.
                lContacts.Clear();

                foreach (ProviderContact contact in lContactsAux)
                {
                    // Only contacts flagged Email_Vouchers are kept. The names list is built from
                    // lContacts in the same order, so a picker index points straight at the
                    // matching entry in lContacts.
                    if (contact.Email_Vouchers) lContacts.Add(contact);
                }

                // Se obtienen los nombres concatenados de los contactos para mostrarlos en el picker
                foreach (ProviderContact contactAux in lContacts)
                {
                    names.Add(contactAux.First_Name + " " + contactAux.Last_Name);
                }

                //Se llena el picker de contactos
                pContacts.ItemsSource = names;

                //Si no existen contactos, no se puede mandar el email y también se da un aviso al usuario de que la operación no se puede realizar
                if (lContacts.Count == 0)
                {
                    //Se deshabilitan los controles del email
                    eSubject.IsEnabled = false;
                    eBody.IsEnabled = false;
                    btnSendEmail.IsEnabled = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Warning!", "You can not sent the email because there are no contacts in the system that can receive this type of message. Please, ask an administrator to add contacts for this provider", "Ok");
                    });

                }
                else
                {
                    //Se selecciona el primer contacto de la lista (El predeterminado)
                    pContacts.SelectedIndex = 0;

                    //Se llenan los textos del email
                    emailText();
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
                loading.Hide();
            }
            finally
            {
                loading.Hide();
            }
        }

        private void emailText()
        {
            //Aquí se procesa la información

            string month = finalVoucher.Service_Date.ToString("MMMM", CultureInfo.InvariantCulture);
            // Year.ToString("00") still gives all four digits, so a service date of 5 March 2024
            // reads "MARCH 05TH, 2024" in the subject; the day is always padded to two digits.
            string day = (finalVoucher.Service_Date.Day.ToString("00"));
            string year = (finalVoucher.Service_Date.Year.ToString("00"));
            string userPhoneStr;

            int childsSold = 0;
            int adultsSold = 0;

            userPhoneStr = contact.Cellphone;

            // The signature phone falls back from cellphone to telephone, and to an empty string
            // when both are blank or whitespace.
            if (string.IsNullOrEmpty(userPhoneStr) || string.IsNullOrWhiteSpace(userPhoneStr))
            {
                userPhoneStr = contact.Telephone;

                if (string.IsNullOrEmpty(userPhoneStr) || string.IsNullOrWhiteSpace(userPhoneStr))
                {
                    userPhoneStr = "";
                }
            }

            //Se arma la despedida
            string farewell = "Regards, \n" + contact.FirstName + " " + contact.LastName + "\n" + userPhoneStr;

            //Se arma el aviso de que es un mensaje automatico
            string infoLine = "THIS IS AN AUTOMATED MESSAGE - PLEASE DO NOT REPLY DIRECTLY TO THIS EMAIL\nPlease, reply to ops@borealis-travel.example\n\n";

            //Se arma la primer linea
            string firstLine = "Dear " + pContacts.SelectedItem.ToString() + ",\n";

            //Se recorre la cantidad de Adults y Childs vendidos
            foreach (Tuple<int, int, int, int> age in finalVoucher.lAgeRanges)
            {
                adultsSold += age.Item3;
                childsSold += age.Item4;
            }
            //Variables utilizadas en cada cuerpo
            String bodyMealsAdult = "";
            String bodyMealsChild = "";
            int adultsSoldAux = adultsSold;
            int childsSoldAux = childsSold;

            //Se toman los subject y se arman los cuerpos del email
            if (finalVoucher.is_Definitive)
            {
                string moreLines = "";

                foreach (Tuple<int, int, int, int> age in finalVoucher.lAgeRanges)
                {
                    // An upper age of 99 marks the adult range, which is written without ages. Any
                    // other range is listed as a child range from Item1 to Item2 years, counted
                    // with Item3.
                    if (age.Item2 == 99)
                    {
                        if (age.Item3 > 1) { bodyMealsAdult = " ADULTS "; } else { bodyMealsAdult = " ADULT "; }
                        moreLines = moreLines + "\n" + age.Item3 + bodyMealsAdult + " SOLD";
                    }
                    else
                    {
                        if (age.Item3 > 1) { bodyMealsChild = " CHILDREN "; } else { bodyMealsChild = " CHILD "; }
                        moreLines = moreLines + "\n" + age.Item3 + bodyMealsChild + "FROM " + age.Item1 + " TO " + age.Item2 + " YEARS SOLD";
                    }
                }

                // Both subjects share this date format, so a change to it here should also be made
                // in the update branch.
                eSubject.Text = "Here is the voucher for the group arriving ON " + month.ToUpper() + " " + day + "TH, " + year;

                eBody.Text = infoLine + firstLine + "DEFINITIVE VOUCHER: \nWE HAVE, "
                    + moreLines +
                    "\nCONSIDER " + finalVoucher.Num_Staff + " MORE FROM OUR STAFF\n" +
                    adultsSoldAux + " TOTAL SOLD\nPlease provide Services as requested and confirmed.\nIf there is any difference, please contact us inmediately to avoid any inconvenience to our guests.\n\n" + farewell;
            }
            else
            {
                eSubject.Text = "Here is the update for the group arriving ON " + month.ToUpper() + " " + day + "TH, " + year;

                // In the update email the first count is the sum of Item3 and the "possibility"
                // count is the sum of Item4.
                eBody.Text = infoLine + firstLine + "AT THIS MOMENT WE HAVE, " +
                    adultsSoldAux.ToString() + " TOTAL SOLD WITH POSIBILITY OF " +
                    childsSoldAux.ToString() + "\n\n" + farewell;
            }
        }

        /// <summary>
        /// Cuando se selecciona un contacto en el picker se llama a este metodo y se procesa al contacto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pContacts_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Picker picker = sender as Picker;

                //Si la lista de contactos no contiene nada no se ejecuta el metodo
                if (picker.Items.Count == 0) return;

                //Si el indice del picker cambia se guarda el dato del contacto seleccionado
                ProviderContact contactAux = lContacts[picker.SelectedIndex];

                //Se guarda el contacto seleccionado
                finalContact = contactAux.ID_Contact;
                // The subject and body are rebuilt on every selection change so the greeting names
                // the chosen contact. Any manual edits to either editor are overwritten.
                emailText();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        public async Task sendEmailCallTask()
        {
            try
            {
                //Se muestra el loader
                IProgressDialog loading = UserDialogs.Instance.Loading("Sending email...");
                bool isOk = false;

                //Se realiza el proceso de envio del correo en segundo plano
                isOk = await Task.Run(async () => await sendEmailTask());

                loading.Hide();

                // The success message depends on the same is_Definitive flag that chose the email
                // template.
                if (isOk)
                {
                    //Se verifica el si es un voucher definitivo el que se esta enviando
                    if (finalVoucher.is_Definitive)
                    {
                        await DisplayAlert("Great!", "Voucher sent successfully!", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Great!", "Update of Group sent successfully!", "Ok");
                    }
                }

                // The page moves to the menu after any non-exception outcome, including a failed
                // send. It does not move when an exception is caught.
                await Navigation.PushAsync(new MenuPage(contact, service));
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        private async Task<bool> sendEmailTask()
        {
            try
            {
                //Se obtienen los datos necesarios para el envio del correo
                string fileHelper = finalVoucher.Service_Date.Month.ToString("00") + finalVoucher.Service_Date.Day.ToString("00");

                string response;
                string wsName = "SendVoucherByEmail";

                // The request uses the ID of the picked supplier contact, the editor texts as
                // currently edited, and the sender's own ID.
                response = await service.SendVoucherByEmail(finalContact.ToString(), eSubject.Text, eBody.Text, finalVoucher.ID_Voucher.ToString(), fileHelper, contact.IDContact.ToString());

                //Se verifica que la respuesta tenga algun error
                checkRes = new Varios(service).CheckResponse(response, pageError, wsName, this, null, contact, null);

                // A failed check returns false, so no success alert is shown.
                if (checkRes) return false;
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cuando se presiona el botón de enviar email se habilita el hilo que llama al task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSendEmail_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Sending is blocked when the picker holds no contacts, because there is no
                // recipient ID to send to.
                if (pContacts.Items.Count == 0)
                {

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Warning!", "Select a contact before sending the email.", "Ok");
                    });

                    return;
                }

                await sendEmailCallTask();
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }

        /// <summary>
        /// This joins the codes with "&amp;". For example, [3, 7, 9] gives "3&amp;7&amp;9", and an
        /// empty list gives an empty string.
        /// </summary>
        private string getListOfCircuitsAsString(List<int> list)
        {
            string result = "";

            try
            {
                //Se recorre la lista de código de circuitos para pasarlos como un string separado por &
                foreach (int item in list)
                {
                    // The first item goes in without a separator because result is still empty at
                    // that point.
                    if (string.IsNullOrEmpty(result))
                    {
                        result = result + item;
                    }
                    else
                    {
                        result = result + "&" + item;
                    }
                }
            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }

            return result;
        }

        /// <summary>
        /// Ciclo de vida de la aplicación | Cuando aparece
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

            }
            catch (Exception ex)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, ex, contact, null);
            }
        }
        private void BtnHamburgerMenuClicked(object sender, EventArgs e)
        {
            // The menu is pushed as a new page rather than popping this one, so this page stays on
            // the navigation stack.
            Navigation.PushAsync(new MenuPage(contact, service));

        }
    }
}
