/*
 * Queries a license server about trials, license checks, transactions and reward status, and
 * identifies the machine by hardware values. Each URL is built from the static base address plus
 * path segments. Five of the request methods first call GetHardwareUnique, which reads the BIOS
 * serial number through WMI, then the OS serial number, and encodes it as hex. unregist and
 * getLimitDate instead send one request for each six-byte adapter address from getMacAll. Replies
 * that start with an XML declaration are parsed, and a value is kept only when the element's email
 * or id equals the caller's value. Web and XML exceptions reach the caller, while the hardware
 * lookups swallow their own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO.Ports;

namespace LicenseUtility
{
    public class License
    {
        /// <summary>
        /// Prefix of every URL built below; the format strings add the separating "/", so this
        /// value needs no trailing slash.
        /// </summary>
        private static string baseUrl = "http://license-server.example";
        public static string licenseId = "";

        /// <summary>
        /// Only builds a string and sends nothing; for license_id "abc" it gives the base address
        /// followed by "/users/checkout/abc", with the id inserted as given.
        /// </summary>
        public static string getCheckoutUrl(string license_id)
        {
            return string.Format("{0}/users/checkout/{1}", baseUrl, license_id);
        }

        /// <summary>
        /// Returns the msg text of the matching result element, or the empty string when the reply
        /// is not XML or no result carries this email.
        /// </summary>
        public static string trial(string email, string appid)
        {
            string ret = "";
            string unique;

            // 端末固有IDを取得
            unique = GetHardwareUnique();

            // When GetHardwareUnique returns "", that segment is empty, so the path holds two
            // adjacent slashes between the email and the appid.
            string url = string.Format("{0}/users/trial/{1}/{2}/{3}.xml", baseUrl, email, unique, appid);
            string resBody = "";

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Encoding = Encoding.GetEncoding("UTF-8");
                    resBody = client.DownloadString(url);

                    // Only a body beginning with exactly this text is parsed; any other reply,
                    // such as one with leading whitespace or an HTML page, leaves ret empty.
                    if (resBody.StartsWith("<?xml version="))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(resBody);

                        // Every result element is examined and ret is overwritten on each match,
                        // so with several matching results the last one wins.
                        foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("result"))
                        {
                            string _email = "";
                            string _msg = "";
                            string _limit = "";

                            // Only direct children named email, msg and limit are read; a missing
                            // child leaves its value "", and limit is collected but not returned.
                            foreach (System.Xml.XmlNode _node in node.ChildNodes)
                            {
                                if (_node.Name == "email")
                                {
                                    _email = _node.InnerText;
                                }
                                else if (_node.Name == "msg")
                                {
                                    _msg = _node.InnerText;
                                }
                                else if (_node.Name == "limit")
                                {
                                    _limit = _node.InnerText;
                                }
                            }

                            // Ordinary string equality is case-sensitive, so "A@x" and "a@x" do
                            // not match and the msg is not taken.
                            if (_email == email)
                            {
                                ret = _msg;
                            }
                        }

                    }
                }
            }
            catch (WebException ex)
            {
                // Download failures such as timeouts or HTTP error codes surface here and go
                // straight to the caller.
                throw ex;
            }
            catch (Exception ex)
            {
                // Covers other failures, such as the XmlException thrown by LoadXml when the body
                // starts like XML but is malformed.
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other request methods, the body is returned unparsed, so the caller must
        /// interpret the JSON; the result is empty only when the server sends an empty body.
        /// </summary>
        public static string check(string license, string appid)
        {
            string ret = "";
            string unique;

            // 端末固有IDを取得
            unique = GetHardwareUnique();

            // For license "L1" and appid "A" the path ends in "/users/check/L1/<hardware
            // hex>/A.json".
            string url = string.Format("{0}/users/check/{1}/{2}/{3}.json", baseUrl, license, unique, appid);
            
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Encoding = Encoding.GetEncoding("UTF-8");
                    ret = client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Returns the status text of the result whose email child equals the license argument, or
        /// "" when the reply is not XML or nothing matches.
        /// </summary>
        public static string transaction(string license, string transactionId)
        {
            string ret = "";
            string unique;

            // 端末固有IDを取得
            unique = GetHardwareUnique();

            string url = string.Format("{0}/users/transaction/{1}/{2}/{3}.xml", baseUrl, license, unique,transactionId);
            string resBody = "";

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Encoding = Encoding.GetEncoding("UTF-8");
                    resBody = client.DownloadString(url);


                    if (resBody.StartsWith("<?xml version="))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(resBody);

                        foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("result"))
                        {
                            string _email = "";
                            string _msg = "";
                            string _status = "";

                            foreach (System.Xml.XmlNode _node in node.ChildNodes)
                            {
                                if (_node.Name == "email")
                                {
                                    _email = _node.InnerText;
                                }
                                else if (_node.Name == "msg")
                                {
                                    _msg = _node.InnerText;
                                }
                                else if (_node.Name == "status")
                                {
                                    _status = _node.InnerText;
                                }
                            }

                            // The email child is compared with the license string, not with an
                            // email address, so only a result whose email text equals the license
                            // contributes its status.
                            if (_email == license)
                            {
                                ret = _status;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Queries the four-segment infotop route and returns the status of the result whose email
        /// child equals the license, or "" otherwise.
        /// </summary>
        public static string infotop(string license, string itemId, string userId, string orderId)
        {
            string ret = "";
            string unique;

            // 端末固有IDを取得
            unique = GetHardwareUnique();

            // For license "L1", itemId "I", userId "U" and orderId "O" the path ends in
            // "/users/infotop/L1/I/U/O.xml".
            string url = string.Format("{0}/users/infotop/{1}/{2}/{3}/{4}.xml", baseUrl, license, itemId, userId,orderId);
            string resBody = "";

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Encoding = Encoding.GetEncoding("UTF-8");
                    resBody = client.DownloadString(url);


                    if (resBody.StartsWith("<?xml version="))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(resBody);

                        foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("result"))
                        {
                            string _email = "";
                            string _msg = "";
                            string _status = "";

                            foreach (System.Xml.XmlNode _node in node.ChildNodes)
                            {
                                if (_node.Name == "email")
                                {
                                    _email = _node.InnerText;
                                }
                                else if (_node.Name == "msg")
                                {
                                    _msg = _node.InnerText;
                                }
                                else if (_node.Name == "status")
                                {
                                    _status = _node.InnerText;
                                }
                            }

                            // As in transaction, the last matching result wins because ret is
                            // reassigned on each match.
                            if (_email == license)
                            {
                                ret = _status;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// 報酬獲得チェック用
        /// </summary>
        /// <param name="license"></param>
        /// <param name="infotop_email"></param>
        /// <returns></returns>
        public static string infotop(string license, string infotop_email)
        {
            string ret = "";
            string unique;

            // 端末固有IDを取得
            unique = GetHardwareUnique();

            // Uses two path segments, so the server tells this request apart from the four-segment
            // overload that shares the same route prefix.
            string url = string.Format("{0}/users/infotop/{1}/{2}.xml", baseUrl, license, infotop_email);
            string resBody = "";

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                    client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    client.Encoding = Encoding.GetEncoding("UTF-8");
                    resBody = client.DownloadString(url);


                    if (resBody.StartsWith("<?xml version="))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(resBody);

                        foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("result"))
                        {
                            string _email = "";
                            string _msg = "";
                            string _status = "";

                            foreach (System.Xml.XmlNode _node in node.ChildNodes)
                            {
                                if (_node.Name == "email")
                                {
                                    _email = _node.InnerText;
                                }
                                else if (_node.Name == "msg")
                                {
                                    _msg = _node.InnerText;
                                }
                                else if (_node.Name == "status")
                                {
                                    _status = _node.InnerText;
                                }
                            }

                            // The email child is compared with the license argument, not with
                            // infotop_email.
                            if (_email == license)
                            {
                                ret = _status;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Returns true if the reply for any adapter address reports completion; the loop does not
        /// stop on success, so a request goes out for every address, and an empty address list
        /// returns false without any request.
        /// </summary>
        public static bool unregist(string license, string appid)
        {
            bool ret = false;
            // 端末のすべてのMacアドレスで登録解除を試みる
            string[] macs = getMacAll();

            foreach (string mac in macs)
            {
                // No ".xml" suffix is added here, but the reply is still parsed only when it
                // starts with an XML declaration.
                string url = string.Format("{0}/users/unregist/{1}/{2}/{3}", baseUrl, license, mac, appid);
                string resBody = "";

                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                        client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                        client.Encoding = Encoding.GetEncoding("UTF-8");
                        resBody = client.DownloadString(url);

                        if (resBody.StartsWith("<?xml version="))
                        {
                            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            xmlDoc.LoadXml(resBody);

                            foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("result"))
                            {
                                // Values are read from attributes, not child elements as in trial;
                                // a missing attribute makes Attributes[...] return null and .Value
                                // throw, which is rethrown below.
                                string id = node.Attributes["id"].Value;
                                string limit = node.Attributes["limit"].Value;
                                string msg = node.Attributes["msg"].Value;

                                if (id == license)
                                {
                                    // Exact, case-sensitive text match; any other message leaves
                                    // ret unchanged for this address.
                                    if (msg == "Unregistration completion")
                                    {
                                        ret = true;
                                    }
                                }
                            }
                        }
                    }

                }
                catch (WebException ex)
                {
                    // Because the exception leaves the foreach, a failure for one address also
                    // skips every remaining address.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }

            return ret;
        }


        /// <summary>
        /// Returns one identifier string, trying three sources in turn: NetworkInterface addresses,
        /// then WMI adapter data through IPAddress2, then the volume serial number of drive C:. Any
        /// exception stops the search and returns whatever was found so far, possibly "".
        /// </summary>
        public static string getMac()
        {
            string mac = "";

            try
            {
                System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                if (networkInterfaces != null)
                {
                    // There is no break, so when several interfaces qualify, the last six-byte
                    // address in enumeration order is kept.
                    foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in networkInterfaces)
                    {
                        // MACアドレスを取得する
                        byte[] bytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                        if (bytes.Length == 6)    //6byteのみ（MACアドレス以外を取得する場合があるため）
                        {
                            // Lowercase hex pairs joined by hyphens, e.g. bytes 00 1A 2B 3C 4D 5E
                            // become "00-1a-2b-3c-4d-5e".
                            mac = string.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}",
                                bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                        }
                    }
                }

                // MACアドレスが取得できなかったら元の方法で取得
                if (string.IsNullOrEmpty(mac))
                {
                    // If this throws, for example when an adapter's MAC string cannot be parsed by
                    // the IPAddress2 constructor, the outer catch swallows it and the disk
                    // fallback is skipped.
                    IPAddress2[] ips = IPAddress2.GetIPAddress();

                    foreach (IPAddress2 ip in ips)
                    {
                        // １つのMACアドレスと認められないmacアドレスがある場合があるのでフォーマットが違ったらskip                        
                        if (ip.MacAddress.Length == 6)
                        {
                            byte[] bytes = ip.MacAddress;
                            mac = string.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}",
                                bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                        }
                    }
                }

                // MACアドレスが取得できなかったらディスクのシリアルナンバーを取得
                if (string.IsNullOrEmpty(mac))
                {
                    // The volume serial is used as plain text, so this result does not have the
                    // hyphenated hex format of the two earlier sources.
                    System.Management.ManagementObject o = new System.Management.ManagementObject("Win32_LogicalDisk.DeviceID=\"C:\"");

                    foreach (System.Management.PropertyData p in o.Properties)
                    {
                        if (p.Name == "VolumeSerialNumber")
                        {
                            // A null property value makes ToString throw; the catch below then
                            // leaves mac as "".
                            mac = p.Value.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            { }


            return mac;
        }

        /// <summary>
        /// Returns every six-byte interface address in enumeration order, formatted like getMac,
        /// without removing duplicates. The array is empty when nothing qualifies. There is no
        /// catch, so exceptions from the network API reach the caller.
        /// </summary>
        public static string[] getMacAll()
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

            System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            if (networkInterfaces != null)
            {
                foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in networkInterfaces)
                {
                    // MACアドレスを取得する
                    byte[] bytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                    // Interfaces whose physical address is not six bytes long, such as those with
                    // an empty address, are left out of the list.
                    if (bytes.Length == 6)    //6byteのみ（MACアドレス以外を取得する場合があるため）
                    {
                        list.Add(string.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}",
                            bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]));
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns the uppercase hex of the ASCII bytes of a serial number: the BIOS value first,
        /// then the OS value, else "". For "AB1" the bytes are 41 42 31, BitConverter gives
        /// "41-42-31", and stripping the hyphens gives "414231". Characters outside ASCII encode as
        /// '?' (3F).
        /// </summary>
        public static string GetHardwareUnique()
        {

            string str = "";

            // BIOSからシリアルナンバ取得
            try
            {
                System.Management.ManagementScope scope = new System.Management.ManagementScope("root\\cimv2");
                // A connection or query failure is caught below, and the method then moves on to
                // the OS serial number.
                scope.Connect();
                System.Management.ObjectQuery query = new System.Management.ObjectQuery("select SerialNumber from Win32_BIOS");
                System.Management.ManagementObjectCollection mos = new System.Management.ManagementObjectSearcher(scope, query).Get();
                if (mos != null)
                {
                    // シリアルナンバ取得
                    foreach (System.Management.ManagementObject mo in mos)
                    {
                        // The first instance with a non-null serial wins because of the break. A
                        // serial of only spaces trims to "" and still falls through to the OS
                        // step.
                        if (mo.GetPropertyValue("SerialNumber") != null)
                        {
                            // A non-string property value makes this cast throw
                            // InvalidCastException, which the empty catch absorbs.
                            str = ((string)mo.GetPropertyValue("SerialNumber")).Trim();
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // BIOSの値を返す
            if (str != "")
                return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(str)).Replace("-", "");


            // OSからシリアルナンバー取得
            try
            {
                System.Management.ManagementClass managementClass = new System.Management.ManagementClass("Win32_OperatingSystem");
                System.Management.ManagementObjectCollection instances = managementClass.GetInstances();
                if (instances != null)
                {
                    // There is no break here, so the last instance with a non-null serial wins.
                    foreach (System.Management.ManagementObject mo in instances)
                    {
                        if (mo["SerialNumber"] != null)
                        {
                            // Hyphens are removed before encoding, e.g. "12-34" becomes "1234" and
                            // then "31323334".
                            str = mo["SerialNumber"].ToString().Replace("-", "");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // OSの値を返す
            if (str != "")
                return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(str)).Replace("-", "");


            // Returning "" rather than null lets the callers' string.Format calls produce an empty
            // path segment instead of failing.
            return "";// MAC取得に任せる
        }
        /// <summary>
        /// 利用開始期限を取得する
        /// </summary>
        /// <param name="email"></param>
        /// <param name="appId"></param>
        /// <returns></returns>
        public static DateTime getLimitDate(string email, string appId)
        {
            // DateTime.MinValue is the result when there are no addresses, no XML reply, no
            // matching license element, or an unparsable limit.
            DateTime ret = DateTime.MinValue;

            string[] macs = getMacAll();
            foreach (string mac in macs)
            {
                // Uses the licenses route and sends one request per adapter address; a match for a
                // later address overwrites the value found for an earlier one.
                string url = string.Format("{0}/licenses/show/{1}/{2}/{3}", baseUrl, email, mac, appId);
                string resBody = "";

                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET4.0C)");
                        client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                        client.Encoding = Encoding.GetEncoding("UTF-8");
                        resBody = client.DownloadString(url);

                        if (resBody.StartsWith("<?xml version="))
                        {
                            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            xmlDoc.LoadXml(resBody);

                            foreach (System.Xml.XmlNode node in xmlDoc.GetElementsByTagName("license"))
                            {
                                // Attributes are read, not child elements, and a missing email or
                                // limit attribute throws a NullReferenceException that is rethrown
                                // below.
                                string id = node.Attributes["email"].Value;
                                string limit = node.Attributes["limit"].Value;

                                if (id == email)
                                {
                                    // TryParse uses the current culture and sets ret to
                                    // DateTime.MinValue on failure, so an unparsable limit also
                                    // erases a date already found for an earlier address.
                                    DateTime.TryParse(limit, out ret);
                                }
                            }
                        }
                    }

                }
                catch (WebException ex)
                {
                    // Leaving the loop through this exception skips the remaining addresses.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return ret;
        }

    }
}
