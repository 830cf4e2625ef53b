// Stand-in for the notifications server: the news of News.xml newer than ticks for culture, each dated
// its age before today, written as XmlSerializer writes List<Notification>.
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Services
{
    internal static class NotificationsServer
    {
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        internal static void Register()
        {
            ServicesProxy.Register("notifications.example", Serve);
        }

        /// <summary>
        /// /notifications/get?ticks={DateTime.Ticks}&amp;culture={code}; the culture matches by
        /// language, so "en" and "en-US" read the same news.
        /// </summary>
        private static ServiceResponse Serve(ServiceRequest request)
        {
            long ticks;
            if (request.Url.AbsolutePath != "/notifications/get")
            {
                return ServiceResponse.Text("Not found", status: 404);
            }
            if (!long.TryParse(request.Query("ticks"), out ticks))
            {
                return ServiceResponse.Text("ticks is required", status: 400);
            }

            var language = (request.Query("culture") ?? string.Empty).Split('-')[0];
            // Ages count back from the start of today, so a day's runs serve the same dates and what
            // the app has read stays read across its restarts.
            var today = DateTime.Today;
            using (var stream = typeof(NotificationsServer).Assembly.GetManifestResourceStream("News.xml"))
            {
                var news = XDocument.Load(stream).Root.Elements("Notification")
                    .Where(n => string.Equals((string)n.Attribute("Culture"), language, StringComparison.OrdinalIgnoreCase))
                    .Select(n => new { Item = n, Date = today.AddDays(-(double)n.Attribute("AgeDays")) })
                    .Where(n => n.Date.Ticks > ticks)
                    .Select(n => new XElement("Notification", n.Item.Elements(),
                        new XElement("CreationDate", XmlConvert.ToString(n.Date, XmlDateTimeSerializationMode.Unspecified))));
                var list = new XElement("ArrayOfNotification", new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd), news);
                return ServiceResponse.Xml(new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + list);
            }
        }
    }
}
