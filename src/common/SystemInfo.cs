/*
 * Collects identifying details of the client machine: the MAC address of each network interface, a
 * local address found by resolving the host name through DNS, and an internet-facing address
 * fetched over HTTP from the "client_ip_url" system parameter. Lookups that fail return the shared
 * Unknown text. TransModel pairs an SQL string with its SQLite parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using RenlaDex.result;
using RenlaDex.system.model;

namespace RenlaDex.common
{
  public class TransModel
  {
    public string Sql { get; set; }
    public SQLiteParameter[] SqLiteParameters { get; set; }
  }

  public static class SystemInfo
  {
    public static List<string> GetMacByNetworkInterface()
    {
      var result = new List<string>();

      var nics = NetworkInterface.GetAllNetworkInterfaces();
      foreach (var ni in nics)
      {
        string mac = ni.GetPhysicalAddress().ToString();
        if (string.IsNullOrWhiteSpace(mac)) continue;
        if (mac.IndexOf(":") < 0)
        {
          // Adds a colon after every two characters, so "AABBCCDDEEFF" becomes
          // "AA:BB:CC:DD:EE:FF:". The next line then drops the trailing colon.
          string withColons = Regex.Replace(mac, ".{2}", "$0:");
          mac = withColons.Remove(withColons.Length - 1);
        }

        result.Add(mac);
      }

      return result;
    }

    public static String GetClientLocalIPv4Address()
    {
      try
      {
        IPHostEntry ipHost = Dns.Resolve(Dns.GetHostName());
        // The first address in the resolved list is returned, whatever its address family. Any
        // exception, including one from an empty list, yields Unknown.
        IPAddress ipAddr = ipHost.AddressList[0];
        return ipAddr.ToString();
      }
      catch
      {
        return Unknown;
      }
    }

    public static String GetClientInternetIpAddress()
    {
      var api = SystemParam.Get("client_ip_url");
      // A request is made only when the configured value starts with "http", ignoring case. Any
      // other value returns Unknown without a network call.
      if (!api.ToLower().StartsWith("http")) {
        return Unknown;
      }
      var result = ByHttpClient.GetWithoutToken<string>(SystemParam.Get("client_ip_url"));
      // Code "1" marks success. Any other code yields Unknown.
      if (result.Code == "1")
      {
        return result.Data;
      }
      return Unknown;
    }

    public static string Unknown = "unknown";
  }
}
