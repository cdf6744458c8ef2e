/*
 * Builds the per-product summary of guide optionals: each sale not paid by "Transfer" is added to
 * a row for its product and card type and to a row for its product under "All", which accumulate a
 * guest count and CAD or USD price, commission and total. The rows are then sorted by their
 * display label and folded into one entry per product, whose type, guest and total fields become
 * newline-joined text columns. A final TOTAL entry copies the page's CAD and USD total labels. The
 * work waits on flagEndPrimaryThread, which is raised elsewhere in the class, and clears it before
 * starting, so each run uses up one raise. The result replaces listGOBP, and any failure goes to
 * CheckResponse.
 */
using AppMobile.Models;
using AppMobile.Models.dao;
using AppMobile.RestWebService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace AppMobile
{
    public partial class GuideOptionalsPage : TabbedPage
    {
        private void calculateSummaryByProduct()
        {
            try
            {
                // Waits until flagEndPrimaryThread is set, so this must run off the UI thread; the
                // flag is re-read on each turn and the wait blocks forever if it is never raised.
                System.Threading.SpinWait.SpinUntil(() => flagEndPrimaryThread);
                // The flag is cleared at once, so the next call waits for a fresh raise instead of
                // passing straight through.
                flagEndPrimaryThread = false;
                // listGOBP is rebuilt from scratch here. If a parse fails later, it is left
                // holding the per-type rows built so far, not the merged form.
                listGOBP = new List<GuideOptionalByProduct>();

                // Items whose PaymentTypeDesc is "Transfer" add no guest and no amount. A null
                // PaymentTypeDesc makes Equals throw into the catch.
                foreach (var item in originalListGO)
                    if (item.PaymentTypeDesc.Equals("Transfer"))
                        continue;
                    else
                    {
                        // Using CardType
                        if (listGOBP.Exists(x => x.ProductName.Equals(item.ShortDescription) && x.Type.Equals(item.CardTypeDesc ?? "")))
                        {
                            // Keys are compared with case-sensitive string Equals, so "visa" and
                            // "Visa" land in separate rows.
                            var auxGOBP = listGOBP.Find(x => x.ProductName.Equals(item.ShortDescription) && x.Type.Equals(item.CardTypeDesc ?? ""));
                            // Guests counts items, one per item, whatever the currency. An item in
                            // a currency other than CAD or USD raises the count but adds no money.
                            auxGOBP.Guests += 1;

                            switch (item.CurrencyShort)
                            {
                                case "CAD":
                                    // Each amount is parsed with the invariant culture, so "12.50"
                                    // reads the same on any device locale, and keeps its cents:
                                    // "12.99" adds 12.99. A value that is not a number throws and
                                    // ends the whole summary in the catch below.
                                    auxGOBP.PriceCAD += (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionCAD += (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    // The total is recomputed from the running sums: CAD items of
                                    // 40+5 and 30+3 leave PriceCAD 70, CommissionCAD 8 and
                                    // TotalCAD 78.
                                    auxGOBP.TotalCAD = auxGOBP.PriceCAD + auxGOBP.CommissionCAD;
                                    break;
                                case "USD":
                                    auxGOBP.PriceUSD += (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionUSD += (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalUSD = auxGOBP.PriceUSD + auxGOBP.CommissionUSD;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {                          
                            // This is the first item for this product and card type, so the row
                            // starts with one guest and this item's amounts, and the other
                            // currency stays at zero.
                            var auxGOBP = new GuideOptionalByProduct();
                            auxGOBP.ProductName = item.ShortDescription;
                            // Null and empty CardTypeDesc both become "", which matches the ?? ""
                            // used in the lookup above.
                            if (string.IsNullOrEmpty(item.CardTypeDesc))
                                auxGOBP.Type = "";
                            else
                                auxGOBP.Type = item.CardTypeDesc;
                            // AuxType is the label shown. No card type reads "Cash", "All" reads
                            // "All", and any other card type is wrapped, so "Visa" gives
                            // "TPV(Visa)".
                            if (string.IsNullOrEmpty(auxGOBP.Type))
                                auxGOBP.AuxType = "Cash";
                            else if (auxGOBP.Type.Equals("All"))
                                auxGOBP.AuxType = "All";
                            else
                                auxGOBP.AuxType = "TPV(" + auxGOBP.Type + ")";
                            auxGOBP.Guests = 1;
                            auxGOBP.GuestsText = "";

                            auxGOBP.PriceCAD = 0;
                            auxGOBP.CommissionCAD = 0;
                            auxGOBP.TotalCAD = 0;
                            auxGOBP.TotalTextCAD = "";
                            auxGOBP.PriceUSD = 0;
                            auxGOBP.CommissionUSD = 0;
                            auxGOBP.TotalUSD = 0;
                            auxGOBP.TotalTextUSD = "";

                            // With no default case, an unknown currency leaves both currencies at
                            // the zeros set above.
                            switch (item.CurrencyShort)
                            {
                                case "CAD":
                                    auxGOBP.PriceCAD = (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionCAD = (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalCAD = auxGOBP.PriceCAD + auxGOBP.CommissionCAD;
                                    break;
                                case "USD":
                                    auxGOBP.PriceUSD = (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionUSD = (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalUSD = auxGOBP.PriceUSD + auxGOBP.CommissionUSD;
                                    break;
                            }
                            // Reached only for the first item of each product and card type; a
                            // null CardTypeDesc is matched as the empty Type in the check above.
                            this.listGOBP.Add(auxGOBP);
                        }

                        // Using All
                        if (listGOBP.Exists(x => x.ProductName.Equals(item.ShortDescription) && x.Type.Equals("All")))
                        {
                            // This is the same accumulation as above, aimed at the product's "All"
                            // row, which each non-transfer item of the product reaches.
                            var auxGOBP = listGOBP.Find(x => x.ProductName.Equals(item.ShortDescription) && x.Type.Equals("All"));
                            auxGOBP.Guests += 1;

                            switch (item.CurrencyShort)
                            {
                                case "CAD":
                                    auxGOBP.PriceCAD += (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionCAD += (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalCAD = auxGOBP.PriceCAD + auxGOBP.CommissionCAD;
                                    break;
                                case "USD":
                                    auxGOBP.PriceUSD += (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionUSD += (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalUSD = auxGOBP.PriceUSD + auxGOBP.CommissionUSD;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            var auxGOBP = new GuideOptionalByProduct();
                            auxGOBP.ProductName = item.ShortDescription;
                            // Type is fixed to "All", so the checks below always pick the "All"
                            // label.
                            auxGOBP.Type = "All";
                            if (string.IsNullOrEmpty(auxGOBP.Type))
                                auxGOBP.AuxType = "Cash";
                            else if (auxGOBP.Type.Equals("All"))
                                auxGOBP.AuxType = "All";
                            else
                                auxGOBP.AuxType = "TPV(" + auxGOBP.Type + ")";
                            auxGOBP.Guests = 1;
                            auxGOBP.GuestsText = "";

                            auxGOBP.PriceCAD = 0;
                            auxGOBP.CommissionCAD = 0;
                            auxGOBP.TotalCAD = 0;
                            auxGOBP.TotalTextCAD = "";
                            auxGOBP.PriceUSD = 0;
                            auxGOBP.CommissionUSD = 0;
                            auxGOBP.TotalUSD = 0;
                            auxGOBP.TotalTextUSD = "";

                            switch (item.CurrencyShort)
                            {
                                case "CAD":
                                    auxGOBP.PriceCAD = (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionCAD = (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalCAD = auxGOBP.PriceCAD + auxGOBP.CommissionCAD;
                                    break;
                                case "USD":
                                    auxGOBP.PriceUSD = (decimal)double.Parse(item.Price, CultureInfo.InvariantCulture);
                                    auxGOBP.CommissionUSD = (decimal)double.Parse(item.GuideCommission, CultureInfo.InvariantCulture);
                                    auxGOBP.TotalUSD = auxGOBP.PriceUSD + auxGOBP.CommissionUSD;
                                    break;
                            }
                            this.listGOBP.Add(auxGOBP);
                        }
                    }

                var auxlistGOBP = new List<GuideOptionalByProduct>();
                // Sorting by AuxType sets the line order inside each product: "All" comes before
                // "Cash", and "Cash" comes before the "TPV(...)" rows. The first row of each
                // product becomes its entry.
                listGOBP = listGOBP.OrderBy(x => x.AuxType).ToList();
                // This loop folds the sorted rows into one entry per product, keeping the order in
                // which products first appear after the sort.
                foreach (var item in listGOBP)
                {
                    if (auxlistGOBP.Exists(x => x.ProductName.Equals(item.ProductName)))
                    {
                        var auxResult = auxlistGOBP.Find(x => x.ProductName.Equals(item.ProductName));
                        // Each later row appends one line to every text column, so line n of Type,
                        // GuestsText and the total texts all describe the same card type. For
                        // example, "All" then "Cash" gives a Type of "All\nCash".
                        auxResult.Type = auxResult.Type + "\n" + item.AuxType;
                        auxResult.GuestsText = auxResult.GuestsText + "\n" + item.Guests;

                        // A zero total shows "-"; otherwise the line reads as
                        // price+commission=total, such as "70+8=78".
                        if (item.TotalCAD == 0)
                            auxResult.TotalTextCAD = auxResult.TotalTextCAD + "\n-";
                        else
                            auxResult.TotalTextCAD = auxResult.TotalTextCAD + "\n" + item.PriceCAD + "+" + item.CommissionCAD + "=" + item.TotalCAD;

                        if (item.TotalUSD == 0)
                            auxResult.TotalTextUSD = auxResult.TotalTextUSD + "\n-";
                        else
                            auxResult.TotalTextUSD = auxResult.TotalTextUSD + "\n" + item.PriceUSD + "+" + item.CommissionUSD + "=" + item.TotalUSD;
                    }
                    else
                    {
                        var auxResult = new GuideOptionalByProduct();
                        auxResult.ProductName = item.ProductName;
                        auxResult.Type = item.AuxType;
                        auxResult.AuxType = item.AuxType;
                        // Merged entries keep no numbers: Guests and the price, commission and
                        // total fields are set to -1, and only the text columns carry values.
                        auxResult.Guests = -1;
                        auxResult.GuestsText = item.Guests + "";

                        auxResult.PriceCAD = -1;
                        auxResult.CommissionCAD = -1;
                        auxResult.TotalCAD = -1;
                        if (item.TotalCAD == 0)
                            auxResult.TotalTextCAD = "-";
                        else
                            auxResult.TotalTextCAD = item.PriceCAD + "+" + item.CommissionCAD + "=" + item.TotalCAD;

                        auxResult.PriceUSD = -1;
                        auxResult.CommissionUSD = -1;
                        auxResult.TotalUSD = -1;
                        if (item.TotalUSD == 0)
                            auxResult.TotalTextUSD = "-";
                        else
                            auxResult.TotalTextUSD = item.PriceUSD + "+" + item.CommissionUSD + "=" + item.TotalUSD;

                        auxlistGOBP.Add(auxResult);
                    }
                }

                // The TOTAL entry is appended last and copies the text that lblTotalCAD and
                // lblTotalUSD hold when this runs.
                var auxFinalResult = new GuideOptionalByProduct();
                auxFinalResult.ProductName = "TOTAL";
                auxFinalResult.Type = "";
                auxFinalResult.GuestsText = "";
                auxFinalResult.TotalTextCAD = lblTotalCAD.Text;
                auxFinalResult.TotalTextUSD = lblTotalUSD.Text;
                auxlistGOBP.Add(auxFinalResult);

                // listGOBP is replaced with the merged list only here, so the merged form appears
                // only after a run with no exception.
                listGOBP = auxlistGOBP;
            }
            catch (Exception e)
            {
                // Any exception, including a failed parse or a null field, is passed to
                // CheckResponse together with the page, the contact and pageError, and its result
                // is kept in checkRes. listGOBP is not reset.
                checkRes = new Varios(service).CheckResponse("exception", pageError, null, this, e, this.contact, null);
            }
        }
    }
}
