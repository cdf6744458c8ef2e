/*
 * Builds the guide optional-charge list from Staticsession.guideAllPagos and handles its pay
 * button. ShowList turns each guide item into a header row, numbered passenger rows and a total
 * row. WithGroups then orders these by ProductId, and UpdateTotal sums the totals into TotalLabel
 * and collects the header rows into listaStringSelectGuia. onPayGuideOptionalClick reads that
 * collection and TotalLabel's text, so ShowList must run before paying. After a successful save it
 * removes the matching rows from PaxListString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json;
using AppMobile.Classes.DataTemplate;
using AppMobile.Classes.Pagos;
using Xamarin.Forms;
using AppMobile.Classes;
using AppMobile.Classes.Reportes;
using static AppMobile.Classes.Reportes.PaxListGuideOptional;
using static AppMobile.Classes.Utilerias;

namespace AppMobile
{
    public delegate void PaxListExtra();
    public partial class GuideOptionalsPage : TabbedPage
    {

        public String idAgencia;
        /// <summary>
        /// Rows with IsState true from the last UpdateTotal call; cleared and refilled on each call
        /// and read by the pay handler.
        /// </summary>
        List<Final_Row_List> listaStringSelectGuia = new List<Final_Row_List>();
        public int NumberItemsSelect = 0;
        /// <summary>
        /// Ungrouped header and passenger rows, in the order of Staticsession.guideAllPagos;
        /// rebuilt by ShowList.
        /// </summary>
        public List<Final_Row_List> PaxListString = new List<Final_Row_List>();
        /// <summary>
        /// One total row per guide item; WithGroups flips IsTotalGenerate on these same entries.
        /// </summary>
        public List<Final_Row_TotalList> TotalString = new List<Final_Row_TotalList>();

        public GuideOptionalsPage()
        {
            InitializeComponent();
        }

        public void ShowList()
        {
            //clear array
            PaxListString.RemoveRange(0, PaxListString.Count);
            // Both lists are emptied so repeated calls rebuild from session data instead of
            // appending duplicates.
            TotalString.RemoveRange(0, TotalString.Count);
            foreach (PersonPagoGuide itemGuide in Staticsession.guideAllPagos)
            {
                List<Final_Row_List> PaxListString2 = new List<Final_Row_List>();
                // Numbering restarts at 1 for each guide item, giving labels such as "1 <Type>
                // <FirstName> <LastName>".
                int Num = 1;
                foreach (PassengerExtra pax in itemGuide.passengers)
                {
                    PaxListString2.Add(new Final_Row_List { IsState = false, ProductId = itemGuide.ProductId, state = (int)pax.state, PerId = "pax" + pax.Id, Name_Type = (Num) + " "+ pax.Type + " " + pax.FirstName + " " + pax.LastName});
                    Num++;
                }
                //Add data
                PaxListString.Add(new Final_Row_List
                {
                    IsState = true,
                    state = itemGuide.State,
                    ProductId = itemGuide.ProductId,
                    Name_Type = itemGuide.Servicename + " "+ itemGuide.Sessionname,
                    PerId = "guide" + itemGuide.Activityid
                });
                // The header goes in before its passengers. The total below reads pagos[0], so
                // each guide item needs at least one payment entry or an
                // ArgumentOutOfRangeException is thrown.
                PaxListString.AddRange(PaxListString2);
                //total
                TotalString.Add(new Final_Row_TotalList
                {
                    ProductId = itemGuide.ProductId,
                    PerId = "total" + itemGuide.Activityid,
                    Amount = itemGuide.pagos[0].Total,
                    IsTotalGenerate = false
                });
            }
            //Print data
            List<Final_Row_List> PaxListFinal = WithGroups(PaxListString, TotalString);
            // Clearing ItemsSource before assigning drops the old binding, so the view rebuilds
            // from the new list.
            ListaPagadoGuia.ItemsSource = null;
            ListaPagadoGuia.ItemsSource = PaxListFinal;
            ListaPagadoGuia.IsRefreshing = false;

            UpdateTotal(PaxListFinal);
        }

        // Esta lista con groupos
        // PaxListString es la lista de items con productId, Total, PerId
        //
        public List<Final_Row_List> WithGroups(List<Final_Row_List> PaxListString, List<Final_Row_TotalList> TotalString)
        {
            // Works on a copy so finished groups can be filtered out without touching the caller's
            // list; the loop ends when the copy is empty.
            List<Final_Row_List> PaxListDB = new List<Final_Row_List>(PaxListString);
            List<Final_Row_List> FinalRow = new List<Final_Row_List>();
            while (PaxListDB.Count >= 1)
            {
                var ProductIdGroup = PaxListDB[0].ProductId;
                // Groups follow the order of first occurrence, and every row of the group is
                // pulled from the full list even when separated. Example: rows A1, B1, A2 become
                // A1, A2, A's total, B1, B's total.
                foreach (Final_Row_List row in PaxListString)
                {
                    if (ProductIdGroup == row.ProductId)
                    {
                        FinalRow.Add(row);
                    }
                }
                foreach (Final_Row_TotalList row_total in TotalString)
                {
                    if (ProductIdGroup == row_total.ProductId)
                    {
                        // The flag is set on the shared TotalString entry, so each total is added
                        // once. A second call with the same TotalString adds no totals, and totals
                        // whose ProductId has no row are never added.
                        if(!row_total.IsTotalGenerate) {
                            FinalRow.Add(new Final_Row_List
                                {
                                    ProductId = row_total.ProductId,
                                    PerId = row_total.PerId,
                                    Amount = row_total.Amount
                                }
                           );
                        row_total.IsTotalGenerate = true;
                        }
                       
                    }
                }
                // Dropping the whole group guarantees progress: each pass removes at least the row
                // at index 0.
                PaxListDB = PaxListDB.Where(x => x.ProductId != ProductIdGroup).ToList();
            }

            return FinalRow;
        }

        public void AddRemoveListSelect()
        {
            // Rebuilds everything from session data rather than changing single rows; ReomveList
            // does the same.
            ShowList();
        }

        public void UpdateTotal(List<Final_Row_List> Lista)
        {
            decimal TotalDec = 0;
            int Cont = 0;
            this.listaStringSelectGuia.Clear();
            foreach (Final_Row_List item in Lista)
            {
                // Total rows add to the sum and count; header rows are kept as the rows to charge;
                // passenger rows fall through both checks.
                if (item.IsTotal)
                {
                    TotalDec = TotalDec + item.Amount;
                    Cont++;
                }
                else if (item.IsState)
                {
                    this.listaStringSelectGuia.Add(item);
                }
            }
            // This text is reused in the confirm message and stored as TotalText in the cart.
            TotalLabel.Text = "Cantidad de cobros:" + Cont + " total: " + TotalDec;
        }

        public void ReomveList()
        {
            ShowList();
        }

        private async void onPayGuideOptionalClick(object sender, EventArgs e)
        {
            // Counts the header rows gathered by the last UpdateTotal, not per-row choices.
            if (this.listaStringSelectGuia.Count >= 1)
            {
                NumberItemsSelect = this.listaStringSelectGuia.Count;

                var confirm = await UserDialogs.Instance.ConfirmAsync(
                    "Desea realizar el pago por el valor total mostrado en la pantalla con valor de " + TotalLabel.Text,
                    "Guardar", "Si", "No");

                if (confirm)
                {
                    // Guardar pagos en RealizarPagosGuias
                    PersonCartGuide cartuideOptional = new PersonCartGuide()
                    {
                        Currency_selected = "CAD",
                        Cantidad = this.listaStringSelectGuia.Count,
                        TotalText = TotalLabel.Text,
                        Pay_intent = "Intent_guide",
                        Pay_type = "guide",
                        episession = "guide",
                        Pay_state = true
                    };
                    // Rows are removed only when ReportAddPay.Init reports success.
                    if (ReportAddPay.Init(true, "guide", cartuideOptional))
                    {
                        UserDialogs.Instance.Alert("Se almaceno con exito", "Pagos Opcionales");
                        List<Final_Row_List> Delete = new List<Final_Row_List>();
                        // Matches are collected first because removing from PaxListString while
                        // enumerating it would throw. Only header rows can match, since passenger
                        // PerIds start with "pax". ListaPagadoGuia keeps its current ItemsSource
                        // until ShowList runs again.
                        foreach (Final_Row_List ItemDelete in this.PaxListString)
                        {
                            foreach (var item in this.listaStringSelectGuia)
                            {
                                if (item.PerId == ItemDelete.PerId)
                                {
                                    Delete.Add(ItemDelete);
                                }
                            }
                        }
                        foreach (Final_Row_List Del in Delete)
                        {
                            this.PaxListString.Remove(Del);
                        }

                    }
                    else
                    {
                        UserDialogs.Instance.Alert("No se almaceno con exito", "Pagos Opcionales");
                    }
                }
            }
            else
            {
                UserDialogs.Instance.Alert("No hay pax seleccionados para cobrar", "Pagos Opcionales");
            }
        }

    }

}
