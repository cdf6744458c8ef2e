/*
 * Loads the optional products a guide sold between two picked dates from the ReferencesSearch web
 * service, then fills two list views and two filter pickers and shows price-plus-commission totals
 * split by payment type and currency. taskGetOptionals drives the sequence: it shows a loading
 * mask, runs getOptionals on a worker thread, then picks one of three screen states from the
 * shared error flag and the size of listGO. getOptionals calls calculateTotalCommissions before it
 * labels each item's payment type, because that method clears the card code of cash items. Code
 * running off the UI thread touches controls only through Device.BeginInvokeOnMainThread.
 */
using Acr.UserDialogs;
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppMobile
{
    public partial class GuideOptionalsPage : TabbedPage
    {
        /// <summary>
        /// The outcome comes back through the shared fields listGO, listGOBP and error, not only
        /// through the awaited list, so these fields must be set before the branches below read
        /// them.
        /// </summary>
        public async Task taskGetOptionals()
        {
            try
            {
                // The mask is hidden only at the end of the try block, so it stays on screen until
                // the result has been applied to the page.
                UserDialogs.Instance.ShowLoading("Loading optionals", Acr.UserDialogs.MaskType.Clear);

                // getOptionals runs on a thread-pool thread, which is why it and
                // calculateTotalCommissions post all picker and label changes to the main thread
                // instead of setting them directly.
                await Task.Run(async () =>
                {
                    return listGO = await getOptionals();
                });

                // error is set only when CheckResponse rejects the service response. It is reset
                // here so the next search starts clean, and the list views keep whatever they
                // showed before.
                if (error)
                {
                    error = false;
                    btnMail.IsEnabled = false;
                    btnMail.IsVisible = false;
                }

                else if (listGO.Count == 0)
                {
                    // An empty list clears both list views, so a previous search's rows do not
                    // remain under the new title.
                    OptionalsListView.ItemsSource = listGO;
                    OptionalsListViewBP.ItemsSource = listGO;
                    titleLabel.Text = "There are not optionals products sold by " + contact.FirstName + " " + contact.LastName;
                    // All ten total labels are blanked in one chained assignment.
                    // calculateTotalCommissions is never called for an empty result, so stale
                    // totals would otherwise remain.
                    lblTotalCAD.Text = lblTotalUSD.Text = lblCashCAD.Text = lblCashUSD.Text = lblTPVVisaCAD.Text =
                        lblTPVVisaUSD.Text = lblTPVMasterCAD.Text = lblTPVMasterUSD.Text = lblTPVAmexCAD.Text = lblTPVAmexUSD.Text = "";

                    // The headers, filters and summary grid are hidden because there is nothing to
                    // filter or total.
                    gridHeader.IsVisible = false;
                    lblOptional.IsVisible = false;
                    lblPaymentType.IsVisible = false;
                    OptionalPicker.IsVisible = false;
                    TypePicker.IsVisible = false;
                    gridHeaderBP.IsVisible = false;

                    btnMail.IsEnabled = false;
                    btnMail.IsVisible = false;

                    gridSummary.IsVisible = false;
                }
                else
                {
                    OptionalsListView.ItemsSource = listGO;
                    // The second list view is bound to listGOBP rather than listGO.
                    OptionalsListViewBP.ItemsSource = listGOBP;
                    titleLabel.Text = "Optionals sold by " + contact.FirstName + " " + contact.LastName;

                    gridHeader.IsVisible = true;
                    lblOptional.IsVisible = true;
                    lblPaymentType.IsVisible = true;
                    OptionalPicker.IsVisible = true;
                    TypePicker.IsVisible = true;
                    gridHeaderBP.IsVisible = true;

                    btnMail.IsEnabled = true;
                    btnMail.IsVisible = true;

                    gridSummary.IsVisible = true;
                }

                // HideLoading sits inside the try, after all three branches, so it runs whichever
                // branch was taken.
                UserDialogs.Instance.HideLoading();
            }

            catch (Exception e)
            {
                // Any exception from the search or from updating the page is passed to
                // CheckResponse with the "exception" marker and its result is kept in checkRes.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }

        }

        /// <summary>
        /// Metodo que obtiene los opcionales vendidos por el guia entre las fechas seleccionadas
        /// </summary>
        private async Task<List<GuideOptional>> getOptionals()
        {
            // Builds the result list and the picker sources. On a rejected response it returns the
            // previous listGO unchanged after setting error. On an empty or null payload it
            // returns a new empty list. On an exception it returns whatever listGO holds at that
            // moment without setting error.
            try
            {
                var wsName = "ReferencesSearch";
                // The formatted dates are kept in startDateFinal and endDateFinal for use
                // elsewhere on the page. The call below formats the same pickers again.
                startDateFinal = datePickerFrom.Date.ToString("yyyy-MM-dd");
                endDateFinal = datePickerTo.Date.ToString("yyyy-MM-dd");
                // The service receives every argument as a string: an empty first argument, the
                // contact id, both dates as yyyy-MM-dd, channel code "3", and "1", which is
                // Convert.ToInt64(true) turned into text.
                var channelCode = 3.ToString();

                var res = await service.ReferencesSearch("",
                                                            contact.IDContact.ToString(),
                                                            datePickerFrom.Date.ToString("yyyy-MM-dd"),
                                                            datePickerTo.Date.ToString("yyyy-MM-dd"),
                                                            channelCode,
                                                            Convert.ToInt64(true).ToString());

                //Comprobamos la respuesta
                checkRes = new Varios(service).CheckResponse(res, pageError, wsName, this, null, contact, null);

                // A true result from CheckResponse means the response was not accepted. The method
                // stops here before any deserialization.
                if (checkRes)
                {
                    error = true;
                    return listGO;
                }

                //Si todo ha ido bien, pasamos a deserializar
                listGO = JsonConvert.DeserializeObject<List<GuideOptional>>(res);
                // Both picker lists are rebuilt on each search, so entries from an earlier date
                // range do not carry over.
                optionalsNameList = new List<string>();
                paymentTypesList = new List<string>();

                if (listGO != null && listGO.Count != 0)
                {
                    // This must run before the loop. It clears CardTypeCode on cash items
                    // (IdPaymentType 1), and those items then get the text "Cash" below.
                    calculateTotalCommissions();
                    // "All" is added first to both lists, so index 0 means no filter.
                    optionalsNameList.Add("All");
                    paymentTypesList.Add("All");

                    foreach (GuideOptional item in listGO)
                    {
                        // Builds the display string, for example Price "50", GuideCommission "5"
                        // and CurrencyShort "CAD" give "50+(5) CAD".
                        item.PriceCommissionCurrency = item.Price + "+(" + item.GuideCommission + ") " + item.CurrencyShort;

                        // Product names are added once each, in the order they first appear, and
                        // are not sorted afterwards.
                        if (!optionalsNameList.Exists(x => x.Equals(item.ShortDescription)))
                        {
                            optionalsNameList.Add(item.ShortDescription);
                        }

                        // Transfer items get no PaymentTypeText and add nothing to the
                        // payment-type filter.
                        if (!item.PaymentTypeDesc.Equals("Transfer"))
                        {
                            if (String.IsNullOrEmpty(item.CardTypeCode) == true)
                            {
                                item.PaymentTypeText = "Cash";
                            }
                            else
                            {
                                // The card code goes on a second line inside parentheses, so each
                                // card code becomes its own filter entry.
                                item.PaymentTypeText = "TPV\n(" + item.CardTypeCode + ")";
                            }

                            if (!paymentTypesList.Exists(x => x.Equals(item.PaymentTypeText)))
                            {
                                paymentTypesList.Add(item.PaymentTypeText);
                            }
                        }

                    }

                    // This assigns the same list object, not a copy. Later changes made through
                    // either field affect both.
                    originalListGO = listGO;
                    calculateSummaryByProduct();
                    // Sorting keeps "All" at index 0 here, because the other entries start with
                    // "Cash" or "TPV", which sort after it.
                    paymentTypesList = paymentTypesList.OrderBy(x => x).ToList();

                    // Setting SelectedIndex to 0 after ItemsSource selects "All" in both pickers
                    // for the new data.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OptionalPicker.ItemsSource = optionalsNameList;
                        TypePicker.ItemsSource = paymentTypesList;
                        OptionalPicker.SelectedIndex = 0;
                        TypePicker.SelectedIndex = 0;
                    });

                    return listGO;
                }

                else
                {
                    // Both the returned value and the field become an empty list, so the caller
                    // takes its "no optionals" branch instead of reading null.
                    return listGO = new List<GuideOptional>();
                }
            }
            catch (Exception e)
            {
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }

            return listGO;
        }

        /// <summary>
        /// Metodo que va a calcular los totales con las comisiones de cada opcional
        /// </summary>
        private void calculateTotalCommissions()
        {
            try
            {
                // Builds one price sum and one commission sum for each pair of payment kind and
                // currency. Payment type 1 is counted as cash and 2 as TPV, split by card type 1,
                // 2 or 3. EUR, other currencies, other payment types and other card ids add
                // nothing. Any exception is reported through CheckResponse, and then no label is
                // updated.
                decimal auxCashCAD = 0;
                decimal auxCashUSD = 0;
                decimal auxCashCADComm = 0;
                decimal auxCashUSDComm = 0;
                decimal totalCashCAD = 0;
                decimal totalCashUSD = 0;

                decimal auxTPVVisaCAD = 0;
                decimal auxTPVVisaUSD = 0;
                decimal auxTPVVisaCADComm = 0;
                decimal auxTPVVisaUSDComm = 0;
                decimal totalTPVVisaCAD = 0;
                decimal totalTPVVisaUSD = 0;

                decimal auxTPVMasterCAD = 0;
                decimal auxTPVMasterUSD = 0;
                decimal auxTPVMasterCADComm = 0;
                decimal auxTPVMasterUSDComm = 0;
                decimal totalTPVMasterCAD = 0;
                decimal totalTPVMasterUSD = 0;

                decimal auxTPVAmexCAD = 0;
                decimal auxTPVAmexUSD = 0;
                decimal auxTPVAmexCADComm = 0;
                decimal auxTPVAmexUSDComm = 0;
                decimal totalTPVAmexCAD = 0;
                decimal totalTPVAmexUSD = 0;

                decimal totalCAD = 0;
                decimal totalUSD = 0;

                // Each item's strings are parsed to double and then converted to decimal, so the
                // sums are exact decimal additions of the parsed values.
                foreach (GuideOptional item in listGO)
                {
                    //Pago en efectivo
                    if (item.IdPaymentType == 1)
                    {
                        switch (item.CurrencyShort)
                        {
                            case "CAD":
                                // Each price and commission is parsed with the invariant culture,
                                // so the service must send a dot as the decimal separator, and
                                // keeps its cents: "12.75" adds 12.75. A value that does not parse
                                // throws and ends the whole calculation in the catch below.
                                auxCashCADComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                auxCashCAD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                break;
                            case "USD":
                                auxCashUSDComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                auxCashUSD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                break;
                            case "EUR":
                                break;
                        }

                        // Cash items are stripped of card data here. getOptionals relies on the
                        // empty CardTypeCode to label them "Cash".
                        item.IdCardType = -1;
                        item.CardTypeCode = "";
                        item.CardTypeDesc = "";
                    }

                    //Pago con TPV
                    if (item.IdPaymentType == 2)
                    {
                        switch (item.CurrencyShort)
                        {
                            case "EUR":
                                break;
                            case "CAD":
                                switch (item.IdCardType)
                                {
                                    case 1:
                                        auxTPVVisaCADComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVVisaCAD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                    case 2:
                                        auxTPVMasterCADComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVMasterCAD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                    case 3:
                                        auxTPVAmexCADComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVAmexCAD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                }
                                break;
                            case "USD":
                                switch (item.IdCardType)
                                {
                                    case 1:
                                        auxTPVVisaUSDComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVVisaUSD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                    case 2:
                                        auxTPVMasterUSDComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVMasterUSD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                    case 3:
                                        auxTPVAmexUSDComm += (decimal)Double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                        auxTPVAmexUSD += (decimal)Double.Parse(item.Price, CultureInfo.InvariantCulture);
                                        break;
                                }
                                break;
                        }
                    }

                }

                // Example: two cash CAD items with prices 100 and 50 and commissions 10 and 5 give
                // auxCashCAD 150, auxCashCADComm 15 and totalCashCAD 165.
                totalCashCAD = auxCashCAD + auxCashCADComm;
                totalCashUSD = auxCashUSD + auxCashUSDComm;
                totalTPVVisaCAD = auxTPVVisaCAD + auxTPVVisaCADComm;
                totalTPVVisaUSD = auxTPVVisaUSD + auxTPVVisaUSDComm;
                totalTPVMasterCAD = auxTPVMasterCAD + auxTPVMasterCADComm;
                totalTPVMasterUSD = auxTPVMasterUSD + auxTPVMasterUSDComm;
                totalTPVAmexCAD = auxTPVAmexCAD + auxTPVAmexCADComm;
                totalTPVAmexUSD = auxTPVAmexUSD + auxTPVAmexUSDComm;

                // The grand total for each currency is the sum of its four combined totals, and it
                // drives the total label and the column visibility.
                totalCAD = totalCashCAD + totalTPVVisaCAD + totalTPVMasterCAD + totalTPVAmexCAD;
                totalUSD = totalCashUSD + totalTPVVisaUSD + totalTPVMasterUSD + totalTPVAmexUSD;

                // All label and grid changes are posted to the main thread, because this method
                // runs inside the worker task started by taskGetOptionals.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblTotalCAD.Text = "";
                    lblTotalUSD.Text = "";

                    //Label de efectivo
                    if (totalCashCAD == 0)
                    {
                        lblCashCAD.Text = "-";
                    }
                    else
                    {
                        lblCashCAD.Text = auxCashCAD + "+" + auxCashCADComm + " = " + totalCashCAD;
                    }

                    if (totalCashUSD == 0)
                    {
                        lblCashUSD.Text = "-";
                    }
                    else
                    {
                        lblCashUSD.Text = auxCashUSD + "+" + auxCashUSDComm + " = " + totalCashUSD;
                    }

                    //Label de TPV con Visa
                    if (totalTPVVisaCAD == 0)
                    {
                        lblTPVVisaCAD.Text = "-";
                    }
                    else
                    {
                        lblTPVVisaCAD.Text = auxTPVVisaCAD + "+" + auxTPVVisaCADComm + " = " + totalTPVVisaCAD;
                    }

                    if (totalTPVVisaUSD == 0)
                    {
                        lblTPVVisaUSD.Text = "-";
                    }
                    else
                    {
                        lblTPVVisaUSD.Text = auxTPVVisaUSD + "+" + auxTPVVisaUSDComm + " = " + totalTPVVisaUSD;
                    }

                    //Label de TPV con MasterCard
                    if (totalTPVMasterCAD == 0)
                    {
                        lblTPVMasterCAD.Text = "-";
                    }
                    else
                    {
                        lblTPVMasterCAD.Text = auxTPVMasterCAD + "+" + auxTPVMasterCADComm + " = " + totalTPVMasterCAD;
                    }

                    if (totalTPVMasterUSD == 0)
                    {
                        lblTPVMasterUSD.Text = "-";
                    }
                    else
                    {
                        lblTPVMasterUSD.Text = auxTPVMasterUSD + "+" + auxTPVMasterUSDComm + " = " + totalTPVMasterUSD;
                    }

                    //Label de TPV con Amex
                    if (totalTPVAmexCAD == 0)
                    {
                        lblTPVAmexCAD.Text = "-";
                    }
                    else
                    {
                        lblTPVAmexCAD.Text = auxTPVAmexCAD + "+" + auxTPVAmexCADComm + " = " + totalTPVAmexCAD;
                    }

                    if (totalTPVAmexUSD == 0)
                    {
                        lblTPVAmexUSD.Text = "-";
                    }
                    else
                    {
                        lblTPVAmexUSD.Text = auxTPVAmexUSD + "+" + auxTPVAmexUSDComm + " = " + totalTPVAmexUSD;
                    }

                    //Label de Totales
                    if (totalCAD == 0)
                    {
                        lblTotalCAD.Text = "-";
                    }
                    else
                    {
                        // The grand-total label recomputes its price and commission parts from the
                        // same sums as the rows. With the figures above and no card sales it reads
                        // "150+15=165", with no spaces around "=".
                        var auxTotalCAD = auxCashCAD + auxTPVAmexCAD + auxTPVVisaCAD + auxTPVMasterCAD;
                        var auxTotalCADComm = auxCashCADComm + auxTPVAmexCADComm + auxTPVVisaCADComm + auxTPVMasterCADComm;

                        lblTotalCAD.Text = auxTotalCAD + "+" + auxTotalCADComm + "=" + totalCAD;
                    }

                    if (totalUSD == 0)
                    {
                        lblTotalUSD.Text = "-";
                    }
                    else
                    {
                        var auxTotalUSD = auxCashUSD + auxTPVAmexUSD + auxTPVVisaUSD + auxTPVMasterUSD;
                        var auxTotalUSDComm = auxCashUSDComm + auxTPVAmexUSDComm + auxTPVVisaUSDComm + auxTPVMasterUSDComm;

                        lblTotalUSD.Text = auxTotalUSD + "+" + auxTotalUSDComm + "=" + totalUSD;
                    }

                    // Rows and columns an earlier range hid show again before this range hides its own.
                    rowCash.Height = rowVisa.Height = rowMaster.Height = rowAmex.Height = 25;
                    // Both currency columns get an equal star share (60 each), so two visible
                    // columns split the width evenly.
                    colCAD.Width = colUSD.Width = new GridLength(60, GridUnitType.Star);

                    //Establecemos las filas
                    if (totalCashCAD == 0 && totalCashUSD == 0)
                    {
                        rowCash.Height = 0;
                    }

                    if (totalTPVVisaCAD == 0 && totalTPVVisaUSD == 0)
                    {
                        rowVisa.Height = 0;
                    }

                    if (totalTPVMasterCAD == 0 && totalTPVMasterUSD == 0)
                    {
                        rowMaster.Height = 0;
                    }

                    if (totalTPVAmexCAD == 0 && totalTPVAmexUSD == 0)
                    {
                        rowAmex.Height = 0;
                    }

                    //Establecemos las columnas
                    if (totalCashCAD == 0 && totalTPVVisaCAD == 0 && totalTPVMasterCAD == 0 && totalTPVAmexCAD == 0)
                    {
                        colCAD.Width = 0;
                    }

                    if (totalCashUSD == 0 && totalTPVVisaUSD == 0 && totalTPVMasterUSD == 0 && totalTPVAmexUSD == 0)
                    {
                        colUSD.Width = 0;
                    }

                    // The flag is set as the last step on the main thread, after every label and
                    // grid size has been updated. An exception before the dispatch leaves it
                    // unset.
                    flagEndPrimaryThread = true;

                });
            }
            catch (Exception e)
            {
                // Parse or other errors here are handled inside this method, so getOptionals goes
                // on to build its picker lists even when the totals fail.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, contact, null);
            }
        }

    }
}
