namespace AppMobile
{
    /// <summary>
    /// Values shared by the whole app.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// Identifier of the app's user; VoucherMealsViewPage keeps it upper-case.
        /// </summary>
        public static string ident_Usuario = "";
    }
}
