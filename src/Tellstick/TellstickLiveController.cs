/*
 * Builds signed GET requests against the online XML API and turns the replies into strings or
 * plain data objects. Every request goes through SendCommand, which signs the URL with the four
 * keys held in a ConnectionDetails and returns the reply body as text. Command-style methods hand
 * that text back as it is. The field readers and the Get* methods load it with XDocument and then
 * either join one attribute across all rows with "|" or copy attributes by name into the data
 * classes at the end. GetSensors also sends one extra request per sensor to collect its readings.
 */
namespace Tellstick
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    using Tellstick.OAuth;

    /// <summary>
    /// Static helpers that build request URLs for the online XML API and send each one as a signed
    /// GET through SendCommand. Text values (names, settings) are escaped into the query; ids and
    /// values chosen by the code are concatenated as they are.
    /// </summary>
    public class TellstickLiveController
    {
        #region Take Action with the Controller(s)

        public const int TELLSTICK_TURNON = 1;
        public const int TELLSTICK_TURNOFF = 2;
        public const int TELLSTICK_DIM = 16;

        /// <summary>
        /// The action string becomes the path segment unchanged, so Action(5, "TurnOff", c)
        /// requests Address + "/xml/device/TurnOff?id=5"; Dim relies on this for level 0.
        /// </summary>
        public static string Action(int id, string action, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/device/" + action + "?id=" + id, connection);
        }

        public static string Add(int clientID, string name, string protocol, string model, ConnectionDetails connection)
        {
            return SendCommand(
                TellstickLive.Address + "/xml/device/Add?clientId=" + clientID + "&name=" + Uri.EscapeDataString(name) +
                "&protocol=" + Uri.EscapeDataString(protocol) + "&model=" + Uri.EscapeDataString(model), connection);
        }

        /// <summary>
        /// A null value is sent as an empty value parameter, while method goes into the query
        /// exactly as passed.
        /// </summary>
        public static string Command(int id, string method, string value, ConnectionDetails connection)
        {
            return
                SendCommand(
                    TellstickLive.Address + "/xml/device/command?id=" + id + "&method=" + method + "&value=" + Uri.EscapeDataString(value ?? ""),
                    connection);
        }

        /// <summary>
        /// field picks both the endpoint and the parameter name, so Set(3, "Lamp", "Name", c)
        /// requests "/xml/device/SetName?id=3&amp;Name=Lamp"; only newvalue is escaped.
        /// </summary>
        public static string Set(int id, string newvalue, string field, ConnectionDetails connection)
        {
            return SendCommand(
                TellstickLive.Address + "/xml/device/Set" + field + "?id=" + id + "&" + field + "=" + Uri.EscapeDataString(newvalue), connection);
        }

        public static string SetParameter(int id, string parameter, string value, ConnectionDetails connection)
        {
            return
                SendCommand(
                    TellstickLive.Address + "/xml/device/SetParameter?id=" + id + "&parameter=" + Uri.EscapeDataString(parameter) + "&value="
                    + Uri.EscapeDataString(value), connection);
        }

        #endregion

        #region General Methods For Controlling Devices, Clients

        /// <summary>
        /// supportedMethods and extra are placed into the query verbatim, so any reserved
        /// characters in them must already be encoded by the caller.
        /// </summary>
        public static string Info(int id, string supportedMethods, string extra, ConnectionDetails connection)
        {
            return
                SendCommand(
                    TellstickLive.Address + "/xml/device/info?id=" + id + "&supportedMethods=" + supportedMethods + "&extra=" + extra, connection);
        }

        /// <summary>
        /// Same query shape as Info, sent to the client endpoint.
        /// </summary>
        public static string ClientInfo(int id, string supportedMethods, string extra, ConnectionDetails connection)
        {
            return
                SendCommand(
                    TellstickLive.Address + "/xml/client/info?id=" + id + "&supportedMethods=" + supportedMethods + "&extra=" + extra, connection);
        }

        public static object ClientRegister(int id, string uuid, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/client/register?id=" + id + "&uuid=" + uuid, connection);
        }

        public static string ClientRemove(int id, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/client/remove?id=" + id, connection);
        }

        public static string ClientSetName(int id, string name, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/client/setname?id=" + id + "&name=" + Uri.EscapeDataString(name), connection);
        }

        /// <summary>
        /// Returns the raw list XML; ClientListField parses this same reply.
        /// </summary>
        public static string ClientListXml(string extra, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/clients/list?extra=" + extra, connection);
        }

        /// <summary>
        /// Gathers the value of the attribute named by field from every client element, joined with
        /// "|"; with field "name" and two clients this gives, for example, "Kitchen|Garage". A
        /// client without that attribute adds nothing, so positions need not line up with clients,
        /// and an empty list yields "".
        /// </summary>
        public static string ClientListField(string extra, string field, ConnectionDetails connection)
        {
            var strClientListXml = ClientListXml(extra, connection);

            // The reply text is turned back into UTF-8 bytes so XmlReader can read it from a
            // stream; DTD processing is ignored and the resolver is null, so a DOCTYPE is skipped
            // and nothing beyond the body is loaded.
            var buffer = Encoding.UTF8.GetBytes(strClientListXml);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

            // There can be several clients - we want to return them all delimited by |
            IEnumerable<XElement> clients;
            IEnumerable<XAttribute> attributes;
            List<string> returnList = new List<string>();

            // A reply that is not XML, such as the literal "Error" from SendCommand, already
            // throws in XDocument.Load. A reply with a different root makes root null, and the
            // Elements call then throws outside the try, so the exception reaches the caller.
            XElement root = doc.Element("clients");

            clients = root.Elements("client");
            foreach (var clientElement in clients)
            {
                // The try wraps only the reads for one client, and a failure there skips just that
                // client.
                try
                {
                    attributes = clientElement.Attributes();
                    foreach (var attribute in attributes)
                    {
                        // Matching uses the local name and is case-sensitive, so "Name" does not
                        // match a "name" attribute.
                        if (attribute.Name.LocalName == field)
                        {
                            returnList.Add(attribute.Value);
                        }
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return string.Join("|", returnList.ToArray());
        }

        public static string DeviceListXml(string extra, string supportedMethods, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/devices/list?extra=" + extra + "&supportedMethods=" + supportedMethods, connection);
        }

        /// <summary>
        /// Same pattern as ClientListField, applied to the device elements under a devices root.
        /// </summary>
        public static string DeviceListField(string extra, string field, string supportedMethods, ConnectionDetails connection)
        {
            var strDeviceListXml = DeviceListXml(extra, supportedMethods, connection);

            var buffer = Encoding.UTF8.GetBytes(strDeviceListXml);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

            // There can be several devices - we want to return them all delimited by |
            IEnumerable<XElement> devices;
            IEnumerable<XAttribute> attributes;
            List<string> returnList = new List<string>();

            XElement root = doc.Element("devices");

            devices = root.Elements("device");
            foreach (var deviceElement in devices)
            {
                try
                {
                    attributes = deviceElement.Attributes();
                    foreach (var attribute in attributes)
                    {
                        if (attribute.Name.LocalName == field)
                        {
                            returnList.Add(attribute.Value);
                        }
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return string.Join("|", returnList.ToArray());
        }

        public static string SchedulerJobListXml(ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/scheduler/jobList", connection);
        }

        /// <summary>
        /// Same pattern, applied to the job elements under a scheduler root.
        /// </summary>
        public static string SchedulerJobListField(string field, ConnectionDetails connection)
        {
            var strSchedulerListXml = SchedulerJobListXml(connection);

            var buffer = Encoding.UTF8.GetBytes(strSchedulerListXml);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

            // There can be several jobs - we want to return them all delimited by |
            IEnumerable<XElement> jobs;
            IEnumerable<XAttribute> attributes;
            List<string> returnList = new List<string>();

            XElement root = doc.Element("scheduler");

            jobs = root.Elements("job");
            foreach (var jobElement in jobs)
            {
                try
                {
                    attributes = jobElement.Attributes();
                    foreach (var attribute in attributes)
                    {
                        if (attribute.Name.LocalName == field)
                        {
                            returnList.Add(attribute.Value);
                        }
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return string.Join("|", returnList.ToArray());
        }

        /// <summary>
        /// Reads an attribute of the scheduler root itself, not of a child element, and returns the
        /// first match.
        /// </summary>
        public static string SchedulerJobInfo(string id, string field, ConnectionDetails connection)
        {
            var strSchedulerJobInfoXml = SendCommand(TellstickLive.Address + "/xml/scheduler/jobInfo?id=" + id, connection);

            var buffer = Encoding.UTF8.GetBytes(strSchedulerJobInfoXml);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

            IEnumerable<XAttribute> attributes;
            XElement root = doc.Element("scheduler");

            // A missing scheduler root makes root null, and Attributes then throws inside this
            // try, so that case also ends in "" rather than an exception.
            try
            {
                attributes = root.Attributes();
                foreach (var attribute in attributes)
                {
                    if (attribute.Name.LocalName == field)
                    {
                        return attribute.Value;
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        public static string SchedulerRemoveJob(string id, ConnectionDetails connection)
        {
            return SendCommand(TellstickLive.Address + "/xml/scheduler/removeJob?id=" + id, connection);
        }

        /// <summary>
        /// All twelve values are placed into the query unescaped, in the order of the placeholders
        /// {0} to {11}; swapping arguments silently changes which parameter they fill.
        /// </summary>
        public static string SchedulerSetJob(string id, string deviceid, string method, string methodvalue, string type, string hour, string minute, string offset, string randominterval, string retries, string retryinterval, string weekdays, ConnectionDetails connection)
        {
            return
                SendCommand(
                    String.Format(
                        TellstickLive.Address + "/xml/scheduler/setJob?id={0}&deviceId={1}&method={2}&methodValue={3}&type={4}&hour={5}&minute={6}&offset={7}&randomInterval={8}&retries={9}&retryInterval={10}&weekdays={11}",
                        id, deviceid, method, methodvalue, type, hour, minute, offset, randominterval, retries,
                        retryinterval, weekdays), connection);
        }

        #endregion
        /// <param name="dimValue">Value of 0-255</param>
        public static string Dim(int deviceID, int dimValue, ConnectionDetails connection)
        {
            // Level 0 is sent as a TurnOff action rather than a dim request, and every other value
            // is passed through as a level without a range check.
            if (dimValue == 0)
            {
                return Action(deviceID, "TurnOff", connection);
            }
            return SendCommand(TellstickLive.Address + "/xml/device/dim?id=" + deviceID + "&level=" + dimValue, connection);
        }

        /// <summary>
        /// Sends one list request and then one request per device, one after another, discarding
        /// each reply. An exception from any request ends the loop, so the devices after it are not
        /// switched.
        /// </summary>
        public static void TurnAll(bool on, ConnectionDetails connection)
        {
            var devices = TellstickLiveController.GetDevices(connection);
            foreach (TellStickLiveDevice device in devices)
            {
                if (on)
                {
                    TellstickLiveController.SendCommand(TellstickLive.Address + "/xml/device/turnOn?id=" + device.id, connection);
                }
                else
                {
                    TellstickLiveController.SendCommand(TellstickLive.Address + "/xml/device/turnOff?id=" + device.id, connection);
                }
            }
        }

        #region Data Access

        /// <summary>
        /// Each device element becomes one TellStickLiveDevice whose fields are set by attribute
        /// name, and unknown attributes are ignored. Missing attributes keep the defaults of 0 or
        /// null.
        /// </summary>
        public static List<TellStickLiveDevice> GetDevices(ConnectionDetails connection)
        {
            var devices = new List<TellStickLiveDevice>();
            // The supportedMethods value is fixed in the URL, unlike DeviceListXml, which takes it
            // as an argument.
            string strDevices =
                SendCommand(TellstickLive.Address + "/xml/devices/list?supportedMethods=255", connection);
            var buffer = Encoding.UTF8.GetBytes(strDevices);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            XElement root = doc.Element("devices");
            var rows = root.Elements("device");
            TellStickLiveDevice tellStickLiveDevice;

            IEnumerable<XAttribute> attributes;
            foreach (var row in rows)
            {
                try
                {
                    attributes = row.Attributes();
                    // A fresh object is created per row, so a row that fails to parse leaves no
                    // half-filled entry behind.
                    tellStickLiveDevice = new TellStickLiveDevice();
                    foreach (var attribute in attributes)
                    {
                        switch (attribute.Name.LocalName)
                        {
                            case "client":
                                // If int.Parse throws for any numeric attribute, the catch drops
                                // the whole device rather than just that field.
                                tellStickLiveDevice.client = int.Parse(attribute.Value);
                                break;

                            case "clientName":
                                tellStickLiveDevice.clientName = attribute.Value;
                                break;

                            case "editable":
                                tellStickLiveDevice.editable = int.Parse(attribute.Value);
                                break;

                            case "id":
                                tellStickLiveDevice.id = int.Parse(attribute.Value);
                                break;

                            case "methods":
                                tellStickLiveDevice.methods = int.Parse(attribute.Value);
                                break;

                            case "name":
                                tellStickLiveDevice.name = attribute.Value;
                                break;

                            case "online":
                                tellStickLiveDevice.online = int.Parse(attribute.Value);
                                break;

                            case "state":
                                tellStickLiveDevice.state = int.Parse(attribute.Value);
                                break;

                            case "statevalue":
                                tellStickLiveDevice.stateValue = attribute.Value;
                                break;
                        }
                    }
                    // The device is added only after all its attributes have parsed.
                    devices.Add(tellStickLiveDevice);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return devices;
        }

        /// <summary>
        /// Follows the same pattern as GetDevices for client elements. An id, editable or online
        /// value that is not numeric drops that client.
        /// </summary>
        public static List<TellStickLiveClient> GetClients(ConnectionDetails connection)
        {
            var clients = new List<TellStickLiveClient>();
            string strClients = SendCommand(TellstickLive.Address + "/xml/clients/list", connection);
            var buffer = Encoding.UTF8.GetBytes(strClients);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            XElement root = doc.Element("clients");
            var rows = root.Elements("client");
            TellStickLiveClient tellStickLiveClient;

            IEnumerable<XAttribute> attributes;
            foreach (var row in rows)
            {
                try
                {
                    attributes = row.Attributes();
                    tellStickLiveClient = new TellStickLiveClient();
                    foreach (var attribute in attributes)
                    {
                        switch (attribute.Name.LocalName)
                        {
                            case "id":
                                tellStickLiveClient.id = int.Parse(attribute.Value);
                                break;

                            case "uuid":
                                tellStickLiveClient.uuid = attribute.Value;
                                break;

                            case "editable":
                                tellStickLiveClient.editable = int.Parse(attribute.Value);
                                break;

                            case "name":
                                tellStickLiveClient.name = attribute.Value;
                                break;

                            case "online":
                                tellStickLiveClient.online = int.Parse(attribute.Value);
                                break;

                            case "version":
                                tellStickLiveClient.version = attribute.Value;
                                break;

                            case "type":
                                tellStickLiveClient.type = attribute.Value;
                                break;
                        }
                    }
                    clients.Add(tellStickLiveClient);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return clients;
        }

        /// <summary>
        /// An empty methodValue, as on and off jobs have, reads as 0; a job with a non-numeric value
        /// in any int field is left out of the result entirely.
        /// </summary>
        public static List<TellStickLiveSchedulerJob> GetSchedulerJobs(ConnectionDetails connection)
        {
            // A missing scheduler root throws NullReferenceException outside the per-row try,
            // which is raised to the caller.
            var schedulerJobs = new List<TellStickLiveSchedulerJob>();
            string strJobList = SendCommand(TellstickLive.Address + "/xml/scheduler/jobList", connection);
            var buffer = Encoding.UTF8.GetBytes(strJobList);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            XElement root = doc.Element("scheduler");
            var rows = root.Elements("job");
            TellStickLiveSchedulerJob tellStickLiveSchedulerJob;

            IEnumerable<XAttribute> attributes;
            foreach (var row in rows)
            {
                try
                {
                    attributes = row.Attributes();
                    tellStickLiveSchedulerJob = new TellStickLiveSchedulerJob();
                    foreach (var attribute in attributes)
                    {
                        switch (attribute.Name.LocalName)
                        {
                            case "id":
                                tellStickLiveSchedulerJob.id = int.Parse(attribute.Value);
                                break;

                            case "deviceId":
                                tellStickLiveSchedulerJob.deviceId = int.Parse(attribute.Value);
                                break;

                            case "hour":
                                tellStickLiveSchedulerJob.hour = int.Parse(attribute.Value);
                                break;

                            case "method":
                                tellStickLiveSchedulerJob.method = int.Parse(attribute.Value);
                                break;

                            case "methodValue":
                                tellStickLiveSchedulerJob.methodValue = attribute.Value == "" ? 0 : int.Parse(attribute.Value);
                                break;

                            case "minute":
                                tellStickLiveSchedulerJob.minute = int.Parse(attribute.Value);
                                break;

                            case "offset":
                                tellStickLiveSchedulerJob.offset = int.Parse(attribute.Value);
                                break;

                            case "randomInterval":
                                tellStickLiveSchedulerJob.randomInterval = int.Parse(attribute.Value);
                                break;

                            case "retries":
                                tellStickLiveSchedulerJob.retries = int.Parse(attribute.Value);
                                break;

                            case "retryInterval":
                                tellStickLiveSchedulerJob.retryInterval = int.Parse(attribute.Value);
                                break;

                            case "nextRunTime":
                                tellStickLiveSchedulerJob.nextRunTime = attribute.Value;
                                break;

                            case "type":
                                tellStickLiveSchedulerJob.type = attribute.Value;
                                break;

                            case "weekdays":
                                tellStickLiveSchedulerJob.weekdays = attribute.Value;
                                break;
                        }
                    }
                    schedulerJobs.Add(tellStickLiveSchedulerJob);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return schedulerJobs;
        }

        /// <summary>
        /// Reads the sensor list, then requests the info for each sensor by id to fill its data
        /// list, so n sensors cost n + 1 requests.
        /// </summary>
        public static List<TellStickLiveSensor> GetSensors(ConnectionDetails connection)
        {
            var sensors = new List<TellStickLiveSensor>();
            string strSensors = SendCommand(TellstickLive.Address + "/xml/sensors/list", connection);
            var buffer = Encoding.UTF8.GetBytes(strSensors);
            var ms = new MemoryStream(buffer);
            var doc = XDocument.Load(XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            XElement root = doc.Element("sensors");
            var rows = root.Elements("sensor");
            TellStickLiveSensor tellStickLiveSensor;

            IEnumerable<XAttribute> attributes;
            foreach (var row in rows)
            {
                try
                {
                    attributes = row.Attributes();
                    tellStickLiveSensor = new TellStickLiveSensor();
                    foreach (var attribute in attributes)
                    {
                        switch (attribute.Name.LocalName)
                        {
                            case "id":
                                tellStickLiveSensor.id = int.Parse(attribute.Value);
                                break;

                            case "name":
                                tellStickLiveSensor.name = attribute.Value;
                                break;

                            case "lastUpdate":
                                // The reply attribute lastUpdate is stored in the field
                                // lastUpdated.
                                tellStickLiveSensor.lastUpdated = attribute.Value;
                                break;

                            case "ignored":
                                tellStickLiveSensor.ignored = int.Parse(attribute.Value);
                                break;

                            case "client":
                                tellStickLiveSensor.client = int.Parse(attribute.Value);
                                break;

                            case "clientName":
                                tellStickLiveSensor.clientName = attribute.Value;
                                break;

                            case "online":
                                tellStickLiveSensor.online = int.Parse(attribute.Value);
                                break;

                            case "editable":
                                tellStickLiveSensor.editable = int.Parse(attribute.Value);
                                break;
                        }
                    }

                    // SENSOR INFO FOR MORE VALUES!
                    string strSensorInfo =
                        SendCommand(TellstickLive.Address + "/xml/sensor/info?id=" + tellStickLiveSensor.id, connection);

                    // Any failure in this second request or its parsing jumps to the outer catch,
                    // which drops the whole sensor, including the list fields already read.
                    var buffer2 = Encoding.UTF8.GetBytes(strSensorInfo);
                    var ms2 = new MemoryStream(buffer2);
                    var doc2 = XDocument.Load(XmlReader.Create(ms2, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    // The info reply has a sensor root whose data children each carry a name and a
                    // value; the readings are added in reply order.
                    XElement root2 = doc2.Element("sensor");
                    var rows2 = root2.Elements("data");
                    TellStickLiveSensorData tellStickLiveSensorData;

                    IEnumerable<XAttribute> attributes2;
                    foreach (var row2 in rows2)
                    {
                        // The inner try covers one reading only, so a bad data element is skipped
                        // while the sensor is kept.
                        try
                        {
                            attributes2 = row2.Attributes();
                            tellStickLiveSensorData = new TellStickLiveSensorData();
                            foreach (var attribute in attributes2)
                            {
                                switch (attribute.Name.LocalName)
                                {
                                    case "value":
                                        tellStickLiveSensorData.value = attribute.Value;
                                        break;

                                    case "name":
                                        tellStickLiveSensorData.name = attribute.Value;
                                        break;
                                }
                            }
                            tellStickLiveSensor.data.Add(tellStickLiveSensorData);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    sensors.Add(tellStickLiveSensor);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return sensors;
        }
        #endregion
        #region Communications with TelL Stick
        /// <summary>
        /// Puts the four keys into the OAuth Manager, then signs the request, sends it and reads
        /// the whole body as a string.
        /// </summary>
        public static string SendCommand(string url,ConnectionDetails connection)
        {
            var oauth = new Manager
            {
                ["consumer_key"] = connection.consumerKey,
                ["consumer_secret"] = connection.consumerSecret,
                ["token"] = connection.token,
                ["token_secret"] = connection.tokensecret
            };

            // With any key missing, the method returns the literal "Error" without making a
            // network call. Callers that parse the reply then fail in XDocument.Load, because
            // "Error" is not XML.
            if (!connection.isFull)
            {
                return "Error";
            }

            #region Signing
            // The header is generated from this same url string and the GET method, so the URL
            // must not change between signing and sending.
            string header = oauth.GenerateAuthzHeader(url, "GET");
            #endregion

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.PreAuthenticate = true;
            request.AllowWriteStreamBuffering = true;

            request.Headers.Add("Authorization", header);

            // This "Error" is overwritten whenever GetResponse returns. HTTP error statuses make
            // GetResponse throw a WebException, so the caller sees an exception rather than this
            // string.
            string responseStr = "Error";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Stream dataStream = response.GetResponseStream();
                // Open the stream using a StreamReader for easy access.
                StreamReader reader = new StreamReader(dataStream);
                // Read the content.
                responseStr = reader.ReadToEnd();
                // Clean up the streams.
                reader.Close();
                // Notice that the Response get disposed by the using statement.
                // That's why the dataStream should get closed at this point.
                dataStream.Close();
            }
            return responseStr;
        }
        #endregion

        public TellstickLiveController()
        {
        }
    }

    /// <summary>
    /// isFull is worked out once in the constructor; the fields are public, so assigning a key
    /// later does not update it.
    /// </summary>
    public class ConnectionDetails
    {
        public string consumerKey;
        public string consumerSecret;
        public string token;
        public string tokensecret;
        public bool isFull;

        public ConnectionDetails(string ck, string csk, string t, string ts)
        {
            consumerKey = ck;
            consumerSecret = csk;
            token = t;
            tokensecret = ts;

            // Each of the four keys must be non-null and non-empty; for example, an empty token
            // secret leaves isFull false and SendCommand returns "Error".
            if (string.IsNullOrEmpty(ck) || string.IsNullOrEmpty(csk) || string.IsNullOrEmpty(t) || string.IsNullOrEmpty(ts))
            {
                isFull = false;
                return;
            }

            isFull = true;
        }
    }

    #region Data Classes

    /// <summary>
    /// Fields shared by clients, devices and sensors; the parsers fill them from the attributes of
    /// the same names.
    /// </summary>
    public class TellStickStock
    {
        public int online;
        public int editable;
        public int id;
        public string name;
    }

    public class TellStickLiveClient : TellStickStock
    {
        public string uuid;
        public string version;
        public string type;
    }

    public class TellStickLiveDevice : TellStickStock
    {
        public int state;
        public string stateValue;
        public int methods;
        public int client;
        public string clientName;
    }

    public class TellStickLiveSensor : TellStickStock
    {
        public string lastUpdated;
        public int ignored;
        public int client;
        public string clientName;
        /// <summary>
        /// Starts as an empty list so GetSensors can add readings without a null check.
        /// </summary>
        public List<TellStickLiveSensorData> data = new List<TellStickLiveSensorData>();
    }

    public class TellStickLiveSchedulerJob
    {
        public int id;
        public int deviceId;
        public int method;
        /// <summary>
        /// Holds 0 when the reply carries an empty methodValue.
        /// </summary>
        public int methodValue;
        public string nextRunTime;
        //Type
        public string type;
        public int hour;
        public int minute;
        public int offset;
        public int randomInterval;
        public int retries;
        public int retryInterval;
        public string weekdays;
    }

    public class TellStickLiveSensorData
    {
        public string name;
        public string value;
    }
    #endregion
}
