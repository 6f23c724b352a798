// Stand-in for the MTS Premium service (not reachable from here): an HttpListener server on 127.0.0.1 with
// in-memory locations, subscribers and the history items it was sent, answering the plugin's client:
// 401 on a wrong token, 404 on an unknown location or user, the stored status and address, history appended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MtsPremium.Server
{
    public class Location
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public string Address { get; set; }
    }

    public class Subscriber
    {
        public Guid UserId { get; set; }
        public string UserNumber { get; set; }
        public Guid PremiumId { get; set; }
        public bool IsActive { get; set; }
    }

    public class HistoryItem
    {
        public Guid PremiumId { get; set; }
        public string LocationId { get; set; }
        public Guid OrderId { get; set; }
        public DateTime BillTime { get; set; }
        public List<HistoryPreference> Preferences { get; set; }
    }

    public class HistoryPreference
    {
        public string Type { get; set; }
        public decimal Percent { get; set; }
        public decimal Size { get; set; }
    }

    public sealed class MtsPremiumServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private volatile bool _stopped;

        public MtsPremiumServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Address = $"http://127.0.0.1:{port}/api";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>The service's address, for the plugin's config.</summary>
        public string Address { get; }

        public List<Location> Locations { get; } = new List<Location>();
        public List<Subscriber> Subscribers { get; } = new List<Subscriber>();
        public List<HistoryItem> History { get; } = new List<HistoryItem>();

        private void Listen()
        {
            while (!_stopped)
            {
                try
                {
                    var context = _listener.GetContext();
                    var (status, body) = Answer(context.Request);
                    var bytes = Encoding.UTF8.GetBytes(body == null ? "" : JsonConvert.SerializeObject(body));
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception) when (_stopped)
                {
                }
            }
        }

        private (int Status, object Body) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            lock (History)
            {
                // GET api/locations/{id}
                if (request.HttpMethod == "GET" && path.Length == 3 && path[1] == "locations")
                {
                    return Authorize(request, path[2], out var location) ?? (200, new { address = location.Address });
                }

                // GET api/locations/{id}/premium-status?orderId=&userId= | &userNumber=
                if (request.HttpMethod == "GET" && path.Length == 4 && path[1] == "locations" && path[3] == "premium-status")
                {
                    var refused = Authorize(request, path[2], out _);
                    if (refused != null) return refused.Value;

                    var userId = request.QueryString["userId"];
                    var userNumber = request.QueryString["userNumber"];
                    var subscriber = Subscribers.FirstOrDefault(s => userId != null
                        ? s.UserId.ToString() == userId.ToLowerInvariant()
                        : s.UserNumber == userNumber);
                    if (subscriber == null) return (404, new { error = "user not found" });

                    return (200, new
                    {
                        status = subscriber.IsActive ? "Active" : "NotActive",
                        properties = new { guid = subscriber.PremiumId }
                    });
                }

                // POST api/premiums/{premiumId}/history
                if (request.HttpMethod == "POST" && path.Length == 4 && path[1] == "premiums" && path[3] == "history")
                {
                    JObject item;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        item = JObject.Parse(reader.ReadToEnd());
                    }
                    var refused = Authorize(request, (string)item["locationId"], out _);
                    if (refused != null) return refused.Value;
                    if (!Guid.TryParse(path[2], out var premiumId) || Subscribers.All(s => s.PremiumId != premiumId))
                    {
                        return (404, new { error = "premium not found" });
                    }

                    History.Add(new HistoryItem
                    {
                        PremiumId = premiumId,
                        LocationId = (string)item["locationId"],
                        OrderId = (Guid)item["orderId"],
                        BillTime = (DateTime)item["billTime"],
                        Preferences = item["preferences"].ToObject<List<HistoryPreference>>()
                    });
                    return (200, null);
                }

                return (404, new { error = "not found" });
            }
        }

        private (int, object)? Authorize(HttpListenerRequest request, string locationId, out Location location)
        {
            location = Locations.FirstOrDefault(l => l.Id == locationId);
            if (location == null) return (404, new { error = "location not found" });
            if (request.Headers["Authorization"] != location.Token) return (401, new { error = "unauthorized" });
            return null;
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Close();
        }
    }
}
