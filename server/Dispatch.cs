using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;
using JGeneral;

namespace AppMobile
{
    /// <summary>
    /// The start of the server: ams.ashx?c=AMS_Login&amp;m=AMS_LoginTap creates the handler class named by c with the
    /// HttpContext and writes the JSON that its public parameterless string method named by m returns. Anything else
    /// gets a JSON error; an exception of the handler gives ASP.NET's error page.
    /// </summary>
    public class Dispatch : IHttpHandler
    {
        private static readonly string[] Handlers = { "AMS_Login", "AMS_Index", "AMSDeb", "AMSEtbj", "AMS_Fnbj", "AMS_Yw", "AMS_Zsk" };

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            string c = context.Request["c"], m = context.Request["m"];
            Type type = Handlers.Contains(c) ? typeof(Dispatch).Assembly.GetType("AppMobile." + c) : null;
            MethodInfo method = type == null || string.IsNullOrEmpty(m) ? null : type.GetMethod(m, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (type == null || method == null || method.ReturnType != typeof(string) || method.DeclaringType != type)
            {
                context.Response.Write(JString.CallBackCode(JString._error, type == null ? "unknown handler class: " + c : "unknown handler method: " + c + "." + m, "", ""));
                return;
            }
            try
            {
                object handler = Activator.CreateInstance(type, context);
                context.Response.Write((string)method.Invoke(handler, null));
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
