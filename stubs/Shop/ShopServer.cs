// Stands in for the shop's own servers, which can't be had here: the discount-code service (a small
// working replacement answering from discount-codes.txt) and the receipt check for store purchases (a
// licence check: a stand-in that refuses every receipt). Both listen on 127.0.0.1; Start() puts the
// address in BRIDAVEL_SHOP_URL, which the app's shop addresses follow. The stand-in device runs Start()
// before it starts the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Shop
{
    public static class ShopServer
    {
        /// The environment variable naming the shop's base address.
        public const string AddressVariable = "BRIDAVEL_SHOP_URL";

        /// The answer the app reads as "code not recognised".
        const int UnknownCode = 0;
        const int ExpiredCode = 1;
        const int DiscountCode = 2;
        const int FullDiscountCode = 3;

        /// "The receipt could not be authenticated": every receipt is refused (0 would mean valid).
        const int ReceiptRefused = 21003;

        static readonly object gate = new object();
        static HttpListener listener;

        /// The base address while the servers run, else null.
        public static string BaseAddress { get; private set; }

        /// Starts both servers on a free port of 127.0.0.1 (once; later calls return the same address) and sets BRIDAVEL_SHOP_URL.
        public static string Start()
        {
            lock (gate)
            {
                if (listener == null)
                {
                    for (int attempt = 0; ; attempt++)
                    {
                        var address = "http://127.0.0.1:" + FreePort() + "/";
                        var candidate = new HttpListener();
                        candidate.Prefixes.Add(address);
                        try
                        {
                            candidate.Start();
                        }
                        catch (HttpListenerException) when (attempt < 5)
                        {
                            continue;
                        }
                        listener = candidate;
                        BaseAddress = address.TrimEnd('/');
                        var thread = new Thread(Serve) { IsBackground = true, Name = "shop" };
                        thread.Start(candidate);
                        break;
                    }
                }
                Environment.SetEnvironmentVariable(AddressVariable, BaseAddress);
                return BaseAddress;
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void Serve(object state)
        {
            var server = (HttpListener)state;
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        static void Answer(HttpListenerContext context)
        {
            int status = 200;
            object body;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var form = ReadForm(context.Request);
                if (context.Request.HttpMethod != "POST")
                {
                    status = 405;
                    body = new { error = "POST only" };
                }
                else if (path == "/discount/discountcode.php")
                {
                    form.TryGetValue("code", out var code);
                    body = new { result = CheckDiscountCode(code) };
                }
                else if (path == "/verify/checkplaysub.php")
                {
                    body = new { result = ReceiptRefused, message = "The receipt could not be authenticated." };
                }
                else
                {
                    status = 404;
                    body = new { error = "not found" };
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = new { error = ex.Message };
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            var form = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }
            return form;
        }

        static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        /// 1 expired, 2 discount, 3 full discount, 0 not recognised; codes compare without regard to case.
        public static int CheckDiscountCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return UnknownCode;
            foreach (var line in File.ReadAllLines(CodesFile))
            {
                var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 2 || fields[0].StartsWith("#")) continue;
                if (!string.Equals(fields[0], code.Trim(), StringComparison.OrdinalIgnoreCase)) continue;
                if (fields.Length > 2 && DateTime.TryParseExact(fields[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var lastDay)
                    && lastDay.Date < DateTime.Now.Date)
                    return ExpiredCode;
                switch (fields[1].ToLowerInvariant())
                {
                    case "discount": return DiscountCode;
                    case "full": return FullDiscountCode;
                    case "expired": return ExpiredCode;
                    default: return UnknownCode;
                }
            }
            return UnknownCode;
        }

        static string CodesFile => Path.Combine(Path.GetDirectoryName(typeof(ShopServer).Assembly.Location), "discount-codes.txt");
    }
}
