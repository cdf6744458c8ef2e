// Stand-in for the maker's AppPublic.AppLogin: SystemPushMsg hands messages to the app push service, which can't be had
// here, so each message (one objTsxx or a list of them) is left in the server's log with the operator it was meant for.
using System;
using System.Collections.Generic;
using db;

namespace AppPublic
{
    public static partial class AppLogin
    {
        /// <summary>Pushes the messages; lkts: also to users whose app is not running (offline push).</summary>
        public static void SystemPushMsg(List<objTsxx> tsxx, bool lkts)
        {
            foreach (objTsxx x in tsxx)
                Console.Error.WriteLine("AppLogin.SystemPushMsg (no push service, offline " + lkts + ") to " + x.jsdx + " "
                    + (x.czyid ?? x.jsrid) + ": " + x.title + ": " + x.xx);
        }

        public static void SystemPushMsg(objTsxx tsxx, bool lkts)
        {
            SystemPushMsg(new List<objTsxx> { tsxx }, lkts);
        }
    }
}
