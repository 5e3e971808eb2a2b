// Stand-in for the application's API server and the library catalogue's SRU/IIIF server: the catalogue's search and image routes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using StbImageWriteSharp;

namespace PelvotixServer
{
    /// <summary>One entry of data/catalogue/records.json; width and height are the image's native size.</summary>
    class CatalogueRecord
    {
        public string ark;
        public string title;
        public CatalogueAuthor author;
        public string[] keywords;
        public int width;
        public int height;
    }

    class CatalogueAuthor
    {
        public string name;
        public string firstName;
        public string dates;
    }

    static class Catalogue
    {
        const string Srw = "http://www.loc.gov/zing/srw/";
        const string Mxc = "info:lc/xmlns/marcxchange-v2";
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

        static List<CatalogueRecord> Records()
        {
            return JsonSerializer.Deserialize<List<CatalogueRecord>>(File.ReadAllText(Path.Combine(Program.DataDir, "catalogue", "records.json")), options);
        }

        internal static bool Handle(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (request.HttpMethod != "GET")
                return false;
            Match m;
            if (path == "/api/SRU")
                Search(request, response);
            else if ((m = Regex.Match(path, "^/ark:/12148/([A-Za-z0-9]+)/f1/(thumbnail|lowres|medres|highres)$")).Success)
            {
                int box = m.Groups[2].Value switch { "thumbnail" => 128, "lowres" => 300, "medres" => 600, _ => int.MaxValue };
                SendImage(response, m.Groups[1].Value, r => Fit(r.width, r.height, box));
            }
            else if ((m = Regex.Match(path, "^/iiif/ark:/12148/([A-Za-z0-9]+)/f1/info\\.json$")).Success)
            {
                CatalogueRecord r = Records().Find(x => x.ark == m.Groups[1].Value);
                if (r == null)
                    Program.Send(response, 404, "text/plain", "unknown ark " + m.Groups[1].Value);
                else
                    Program.Send(response, 200, "application/json", "{\"@id\":\"" + Program.BaseUrl + "iiif/ark:/12148/" + r.ark + "/f1\",\"width\":" + r.width + ",\"height\":" + r.height + ",\"profile\":\"http://iiif.io/api/image/2/level1.json\"}");
            }
            else if ((m = Regex.Match(path, "^/iiif/ark:/12148/([A-Za-z0-9]+)/f1/([^/]+)/([^/]+)/0/native\\.jpg$")).Success)
                SendImage(response, m.Groups[1].Value, r => IIIFSize(r, m.Groups[2].Value, m.Groups[3].Value));
            else
                return false;
            return true;
        }

        #region SRU searchRetrieve

        static void Search(HttpListenerRequest request, HttpListenerResponse response)
        {
            string raw = request.RawUrl.Contains('?') ? request.RawUrl.Substring(request.RawUrl.IndexOf('?') + 1) : "";
            var query = new Dictionary<string, string>();
            foreach (string pair in raw.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                query[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            if (query.GetValueOrDefault("operation") != "searchRetrieve")
            {
                Program.Send(response, 400, "text/plain", "only operation=searchRetrieve is served");
                return;
            }
            // The code sends: bib.anywhere all "<term>" and bib.doctype all "i" and bib.digitized all "freeAccess".
            string term = Regex.Match(query.GetValueOrDefault("query") ?? "", "all\\s+\"([^\"]*)\"").Groups[1].Value;
            int max = Math.Clamp(int.TryParse(query.GetValueOrDefault("maximumRecords"), out int mr) ? mr : 10, 0, 50);
            int start = Math.Max(1, int.TryParse(query.GetValueOrDefault("startRecord"), out int sr) ? sr : 1);

            // Only the first all "..." term of the CQL query is searched. The doctype and
            // digitized clauses are never checked, whereas an SRU server evaluates the whole
            // query.
            string[] words = Words(term);
            List<CatalogueRecord> found = Records().FindAll(r =>
            {
                string[] own = Words(string.Join(" ", new[] { r.title, r.author?.name, r.author?.firstName }.Concat(r.keywords ?? new string[0])));
                return words.Length > 0 && words.All(w => own.Any(o => string.Compare(o, w, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0));
            });

            var body = new MemoryStream();
            using (var w = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                w.WriteStartElement("srw", "searchRetrieveResponse", Srw);
                w.WriteElementString("srw", "version", Srw, "1.2");
                w.WriteElementString("srw", "numberOfRecords", Srw, found.Count.ToString());
                w.WriteStartElement("srw", "records", Srw);
                int position = start;
                foreach (CatalogueRecord r in found.Skip(start - 1).Take(max))
                {
                    w.WriteStartElement("srw", "record", Srw);
                    w.WriteElementString("srw", "recordSchema", Srw, "unimarcxchange");
                    w.WriteElementString("srw", "recordPacking", Srw, "xml");
                    w.WriteStartElement("srw", "recordData", Srw);
                    w.WriteStartElement("mxc", "record", Mxc);
                    w.WriteAttributeString("format", "Unimarc");
                    w.WriteAttributeString("type", "Bibliographic");
                    w.WriteAttributeString("id", "ark:/12148/" + r.ark);
                    Field(w, "200", "1", " ", ("a", r.title));
                    if (r.author != null)
                        Field(w, "700", " ", "1", ("a", r.author.name), ("b", r.author.firstName), ("f", r.author.dates));
                    foreach (string keyword in r.keywords ?? new string[0])
                        Field(w, "606", " ", " ", ("a", keyword));
                    Field(w, "856", "4", " ", ("u", Program.BaseUrl + "ark:/12148/" + r.ark));
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteElementString("srw", "recordIdentifier", Srw, "ark:/12148/" + r.ark);
                    w.WriteElementString("srw", "recordPosition", Srw, (position++).ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                if (start - 1 + max < found.Count)
                    w.WriteElementString("srw", "nextRecordPosition", Srw, (start + max).ToString());
                w.WriteEndElement();
            }
            Program.Send(response, 200, "text/xml; charset=utf-8", body.ToArray());
        }

        static string[] Words(string text)
        {
            return Regex.Split(text ?? "", "[^\\p{L}\\p{N}]+").Where(s => s != "").ToArray();
        }

        static void Field(XmlWriter w, string tag, string ind1, string ind2, params (string code, string value)[] subfields)
        {
            w.WriteStartElement("mxc", "datafield", Mxc);
            w.WriteAttributeString("tag", tag);
            w.WriteAttributeString("ind1", ind1);
            w.WriteAttributeString("ind2", ind2);
            foreach (var (code, value) in subfields.Where(s => !string.IsNullOrEmpty(s.value)))
            {
                w.WriteStartElement("mxc", "subfield", Mxc);
                w.WriteAttributeString("code", code);
                w.WriteString(value);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        #endregion

        #region Images: a placeholder JPEG per record, in the record's colour, at the asked size

        static (int, int) Fit(int width, int height, int box)
        {
            double scale = Math.Min(1.0, (double)box / Math.Max(width, height));
            return (Math.Max(1, (int)Math.Round(width * scale)), Math.Max(1, (int)Math.Round(height * scale)));
        }

        /// <summary>IIIF Image API region (full, x,y,w,h) and size (full, max, w,h, w, or ,h); (0, 0) when invalid.</summary>
        static (int, int) IIIFSize(CatalogueRecord r, string region, string size)
        {
            int rw = r.width, rh = r.height;
            Match m = Regex.Match(region, "^(\\d+),(\\d+),(\\d+),(\\d+)$");
            if (m.Success)
            {
                rw = Math.Min(int.Parse(m.Groups[3].Value), r.width - int.Parse(m.Groups[1].Value));
                rh = Math.Min(int.Parse(m.Groups[4].Value), r.height - int.Parse(m.Groups[2].Value));
            }
            else if (region != "full")
                return (0, 0);
            if (rw <= 0 || rh <= 0)
                return (0, 0);
            if (size == "full" || size == "max")
                return (rw, rh);
            // Only the w,h, w, and ,h forms are read here. The IIIF Image API's pct:n and !w,h
            // size forms give (0, 0), and SendImage answers those with 400.
            m = Regex.Match(size, "^(\\d*),(\\d*)$");
            if (!m.Success || m.Groups[1].Value + m.Groups[2].Value == "")
                return (0, 0);
            int w = m.Groups[1].Value != "" ? int.Parse(m.Groups[1].Value) : (int)Math.Round((double)int.Parse(m.Groups[2].Value) * rw / rh);
            int h = m.Groups[2].Value != "" ? int.Parse(m.Groups[2].Value) : (int)Math.Round((double)w * rh / rw);
            return (w, h);
        }

        static void SendImage(HttpListenerResponse response, string ark, Func<CatalogueRecord, (int, int)> size)
        {
            CatalogueRecord r = Records().Find(x => x.ark == ark);
            if (r == null)
            {
                Program.Send(response, 404, "text/plain", "unknown ark " + ark);
                return;
            }
            var (w, h) = size(r);
            if (w <= 0 || h <= 0 || w > 4096 || h > 4096)
            {
                Program.Send(response, 400, "text/plain", "invalid image size");
                return;
            }
            // The record's colour comes from its ark; a lighter middle third marks the picture.
            int hash = ark.Aggregate(17, (a, c) => a * 31 + c) & 0xffffff;
            byte[] colour = { (byte)(hash >> 16), (byte)(hash >> 8), (byte)hash };
            var pixels = new byte[w * h * 3];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    bool middle = x * 3 / w == 1 && y * 3 / h == 1;
                    for (int c = 0; c < 3; c++)
                        pixels[(y * w + x) * 3 + c] = middle ? (byte)((colour[c] + 255) / 2) : colour[c];
                }
            }
            var jpeg = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, w, h, ColorComponents.RedGreenBlue, jpeg, 90);
            Program.Send(response, 200, "image/jpeg", jpeg.ToArray());
        }

        #endregion
    }
}
