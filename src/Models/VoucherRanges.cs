namespace AppMobile.Models
{
    /*
         * IDENTIFICA UN RANGO DE EDADES PARA UN VOUCHER DETERMINADO, JUNTO CON EL NUMERO DE PASAJEROS
         * NECESARIOS PARA CUBRIR DICHO RANGO, Y EL NUMERO MAXIMO DE PASAJEROS QUE SE HAN REGISTRADO
         * PARA ESTE MISMO VOUCHER.
         */
    public class VoucherRanges
    {
        /// <summary>
        /// Each row is one age band of a voucher, with how many guests it needs and the highest
        /// number registered for it.
        /// </summary>
        public int ID_Voucher { get; set; }
        public int age_from { get; set; }
        public int age_to { get; set; }
        public int num_Guests { get; set; }
        public int max_Num_Guests { get; set; }
    }
}
