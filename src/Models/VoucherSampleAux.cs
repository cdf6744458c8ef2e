/*
 * Turns a raw voucher sample row into display values. The "1" flag becomes a boolean plus a white
 * or red color, and the comma-separated circuit descriptions become one circuit per line. The type
 * also derives from a list of its own kind, and sampleInfo returns the instance itself.
 */
using System;
using System.Collections.Generic;

namespace AppMobile.Models
{
    public class VoucherSampleAux : List<VoucherSampleAux>
    {
        public VoucherSampleAux(int idVoucher, string circuitList, string circuitsDescList, int idProduct, string productDesc, string isOK)
        {
            IDVoucher = idVoucher;
            CircuitList = circuitList;
            CircuitDescList = circuitsDescList;
            IDProduct = idProduct;
            ProductDesc = productDesc;
            // Only the exact string "1" counts as OK; "true", " 1" and null all take the red
            // branch.
            if (isOK == "1")
            {
                isOk = true;
                Color = "White";
            }
            else
            {
                isOk = false;
                Color = "#ff0000";
            }
            // Trim strips only the ends, so spaces after each comma remain: "A, B" shows "A" and "
            // B" on two lines.
            CircuitsNames = circuitsDescList.Trim();
            CircuitsNames = CircuitsNames.Replace(",", "\n");

        }

        public List<VoucherSampleAux> sampleInfo
        {
            get { return this; }
        }

        public int IDVoucher { get; set; }
        public string CircuitList { get; set; }
        public string CircuitDescList { get; set; }
        public int IDProduct { get; set; }
        public string ProductDesc { get; set; }

        public bool isOk { get; set; }
        public string Color { get; set; }
        public string CircuitsNames { get; set; }

    }
}
