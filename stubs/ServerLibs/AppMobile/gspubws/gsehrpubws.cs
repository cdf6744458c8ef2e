// Stand-in for the proxy AppMobile.gspubws.gsehrpubws of the maker's remote public web service, which can't be had.
// It lets the handlers run: each call leaves a line in the server's log and hands the text back unchanged.
using System;

namespace AppMobile.gspubws
{
    public partial class gsehrpubws
    {
        /// <summary>The remote service turns a password into its old stored form; without the service the text stays as given.</summary>
        public string StrToPassword(string mm)
        {
            Console.Error.WriteLine("gsehrpubws.StrToPassword: no remote service is configured; the password is used as given");
            return mm;
        }

        /// <summary>The remote service turns a stored (encrypted) phone number back into the number; without it the text stays as stored.</summary>
        public string DencTel(string lxdh)
        {
            Console.Error.WriteLine("gsehrpubws.DencTel: no remote service is configured; the phone number is used as stored");
            return lxdh;
        }
    }
}
