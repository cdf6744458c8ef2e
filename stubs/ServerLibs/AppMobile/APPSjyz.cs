// Stand-in for AppMobile.APPSjyz, the SMS sender the handlers use (its gateway can't be had): SendDx sends nothing, leaves
// the message in the server's log and answers that no SMS gateway is configured.
using System;

namespace AppMobile
{
    public partial class APPSjyz
    {
        public string SendDx(string lxdh, string text)
        {
            Console.Error.WriteLine("APPSjyz.SendDx to " + lxdh + ": " + text);
            return "no SMS gateway is configured: the message was not sent";
        }
    }
}
