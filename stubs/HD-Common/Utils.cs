// Replacement for the maker's HD-Common library: helpers for instance names, boot parameters, the
// system, the web server and the instances' clients.
namespace BrilaLix.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Its number, as a string, is the abivalue of the engine settings and boot parameters.
    /// </summary>
    public enum ABISetting
    {
        Auto,
        ArmV7
    }

    public static class Utils
    {
        public static T ToEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// "Android_3" gives "3"; "Android" gives "0".
        /// </summary>
        public static string GetVmIdFromVmName(string vmName)
        {
            int index = vmName.LastIndexOf('_');
            return index < 0 ? "0" : vmName.Substring(index + 1);
        }

        /// <summary>
        /// The auto-reset event that the client sets once it holds its lock.
        /// </summary>
        public static string GetMultiInstanceEventName(string vmName)
        {
            return "BrilaLix_MultiInstance_Event_" + vmName;
        }

        /// <summary>
        /// One more than the last id given out, so that a batch made in one go gets distinct ids.
        /// </summary>
        public static int GetVmIdToCreate()
        {
            int vmId = RegistryManager.Instance.LastVmId + 1;
            RegistryManager.Instance.LastVmId = vmId;
            return vmId;
        }

        public static string GetValueInBootParams(string key, string vmName, string defaultValue)
        {
            string pair = RegistryManager.Instance.Guest[vmName].BootParameters.Split(' ').FirstOrDefault(item => item.StartsWith(key + "="));
            return pair == null ? defaultValue : pair.Substring(key.Length + 1);
        }

        public static void UpdateValueInBootParams(string key, string value, string vmName, bool addIfMissing)
        {
            InstanceRegistry guest = RegistryManager.Instance.Guest[vmName];
            List<string> pairs = guest.BootParameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            int index = pairs.FindIndex(item => item.StartsWith(key + "="));
            if (index >= 0)
            {
                pairs[index] = key + "=" + value;
            }
            else if (addIfMissing)
            {
                pairs.Add(key + "=" + value);
            }
            guest.BootParameters = string.Join(" ", pairs);
        }

        /// <summary>
        /// Asks the VM's client to change its frame rate; Int32.MaxValue means the VM's stored FPS.
        /// </summary>
        public static void SendChangeFPSToInstanceASync(string vmName, int fps)
        {
            if (fps == int.MaxValue)
            {
                fps = RegistryManager.Instance.Guest[vmName].FPS;
            }
            Dictionary<string, string> headers = new Dictionary<string, string> { { "fps", fps.ToString() } };
            HTTPUtils.SendRequestToClientAsync("changeFPS", headers, vmName, 0, null, true, 1, 0);
        }

        public static void OpenUrl(string url)
        {
            Process.Start(url);
        }
    }

    public static class SystemUtils
    {
        /// <summary>
        /// Physical memory in bytes.
        /// </summary>
        public static ulong GetSystemTotalPhysicalMemory()
        {
            return new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
        }
    }

    public static class WebHelper
    {
        public static string GetServerHost()
        {
            return RegistryManager.Instance.Host;
        }

        /// <summary>
        /// The url with the program's common query parameters after '?'.
        /// </summary>
        public static string GetUrlWithParams(string url)
        {
            return string.Format("{0}?prod_ver={1}&lang={2}", url, Assembly.GetEntryAssembly().GetName().Version, CultureInfo.CurrentUICulture.Name);
        }
    }

    public static class HTTPUtils
    {
        /// <summary>
        /// On a background thread, sends route with headers to the VM's client, and data as the body
        /// when there is some. A timeout of 0 keeps the default one.
        /// </summary>
        public static void SendRequestToClientAsync(string route, Dictionary<string, string> headers, string vmName, int timeout,
            string data, bool printResponse, int retries, int sleepTime)
        {
            string url = string.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.Guest[vmName].ClientPort, route);
            new Thread(() =>
            {
                for (int attempt = 1; attempt <= retries; attempt++)
                {
                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        if (timeout > 0)
                        {
                            request.Timeout = timeout;
                        }
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            request.Headers[header.Key] = header.Value;
                        }
                        if (data != null)
                        {
                            request.Method = "POST";
                            byte[] body = Encoding.UTF8.GetBytes(data);
                            using (Stream stream = request.GetRequestStream())
                            {
                                stream.Write(body, 0, body.Length);
                            }
                        }
                        using (WebResponse response = request.GetResponse())
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string answer = reader.ReadToEnd();
                            if (printResponse)
                            {
                                Logger.Info(string.Format("Response of {0} to {1}: {2}", vmName, route, answer));
                            }
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Request {0} to {1} failed (attempt {2}): {3}", route, vmName, attempt, ex.Message);
                        Thread.Sleep(sleepTime);
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
