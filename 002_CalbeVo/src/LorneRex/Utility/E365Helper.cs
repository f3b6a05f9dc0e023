using System;
using System.Linq;
using System.Reflection;
using LorneRex.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorneRex.Utility
{
    public static class E365Helper
    {
        public static string JsonSerialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Runs the command {"method": name, "parameters": [strings]} on the server and returns its answer
        /// </summary>
        public static string InvokeMethod(string message, IE365Server server)
        {
            try
            {
                JObject request = JObject.Parse(message);
                string name = (string)request["method"];
                object[] parameters = (request["parameters"] ?? new JArray()).Select(x => (object)(string)x).ToArray();

                MethodInfo method = server.GetType().GetMethods().FirstOrDefault(m => m.Name == name
                    && m.ReturnType == typeof(string) && m.GetParameters().Length == parameters.Length);
                if (method == null)
                    return JsonSerialize(new { error = "No method " + name + " with " + parameters.Length + " parameters" });

                return (string)method.Invoke(server, parameters);
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Telemetry.Concrete.EventLogger.LogException(cause);
                return JsonSerialize(new { error = cause.Message });
            }
        }
    }
}
