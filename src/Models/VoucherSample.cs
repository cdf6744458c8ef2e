namespace AppMobile.Models
{
    /*
         * LISTA DE VOUCHERS TIPO PARA SELECCIONAR EN LOS PASOS PREVIOS A LA
         * PASARELA DE VOUCHERS DE ALIMENTACIÓN
         */
    public class VoucherSample
    {
        public int ID_Voucher { get; set; }
        public string Circuit_List { get; set; }
        public string Circuit_Desc_List { get; set; }
        public int ID_Product { get; set; }
        public string Product_Desc { get; set; }
        /// <summary>
        /// isOk comes as text; VoucherSampleAux treats only "1" as true.
        /// </summary>
        public string isOk { get; set; }
    }
}
