// Stand-in for the outside services the program calls, served beside the Valvovex backend:
// YouTube (watch page, player API, player script with its signature cipher, streams,
// thumbnails), Sketchfab (OAuth password grant, model search, download of a zipped .gltf), the
// IoT sensor service (readings per device that change over time) and, on the next port, an SMTP
// receiver that keeps each message it accepts.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Valvovex.Server
{
    public partial class BackendServer
    {
        /// <summary>
        /// Routes each request by its path, and for some routes its method, to a handler for the
        /// YouTube, Sketchfab or IoT imitation, writes the response and returns true; any other
        /// path returns false and writes nothing. Videos, accounts and models are read from shipped
        /// JSON files. Sketchfab tokens issued by the password grant are written to Store under
        /// gate, and a download is answered only for a bearer token found there. The SMTP listener
        /// started by StartSmtp runs on its own tasks beside this routing and saves each completed
        /// DATA as a numbered .eml file, which ReceivedMail reads back in name order.
        /// </summary>
        private bool ServeOutside(HttpListenerContext context, string path)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            if (path == "/watch" && request.HttpMethod == "GET")
            {
                WriteText(response, 200, "text/html; charset=utf-8", WatchPage(request.QueryString["v"] ?? ""));
            }
            else if (path == "/youtubei/v1/player" && request.HttpMethod == "POST")
            {
                JObject body = (JObject)Store.Parse(ReadText(request));
                WriteJson(response, 200, PlayerResponse((string)body["videoId"] ?? ""));
            }
            else if (path.StartsWith("/s/player/") && path.EndsWith("/base.js"))
            {
                WriteText(response, 200, "text/javascript", PlayerScript);
            }
            else if (path == "/videoplayback")
            {
                Stream(response, request.QueryString["id"] ?? "", request.QueryString["itag"] ?? "", request.QueryString["sig"]);
            }
            else if (path.StartsWith("/vi/") || path.StartsWith("/vi_webp/"))
            {
                // Both thumbnail paths serve the same PNG for every video, including /vi_webp/,
                // where YouTube itself serves WebP images.
                WriteBytes(response, 200, "image/png", ShippedBytes("files/preview.png"));
            }
            else if (path.StartsWith("/oauth2/token") && request.HttpMethod == "POST")
            {
                SketchfabToken(request, response);
            }
            else if (path == "/v3/search")
            {
                WriteJson(response, 200, SketchfabSearch(request.QueryString["q"] ?? "", request.QueryString["sort_by"] ?? ""));
            }
            else if (path.StartsWith("/v3/models/") && path.EndsWith("/download"))
            {
                SketchfabDownload(request, response, path.Split('/')[3]);
            }
            else if (path.StartsWith("/sketchfab/archives/"))
            {
                byte[] zip = SketchfabArchive(Path.GetFileNameWithoutExtension(path));
                if (zip == null)
                {
                    WriteText(response, 404, "text/plain", "not found");
                }
                else
                {
                    WriteBytes(response, 200, "application/zip", zip);
                }
            }
            else if (path.StartsWith("/sketchfab/thumbnails/"))
            {
                WriteBytes(response, 200, "image/png", ShippedBytes("files/preview.png"));
            }
            else if (path.StartsWith("/Prod/organization/"))
            {
                IotReading(request, response, path);
            }
            else
            {
                return false;
            }
            return true;
        }

        #region YouTube

        private static JObject Video(string id)
        {
            return Shipped("youtube.json").Cast<JObject>().FirstOrDefault(v => (string)v["id"] == id);
        }

        /// <summary>
        /// The signature a ciphered stream wants back: hex of a hash of its id and itag.
        /// </summary>
        private static string StreamSignature(string id, string itag)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("sig:" + id + ":" + itag)));
        }

        /// <summary>
        /// The player script's cipher is: swap the first character with the fourth, reverse, drop
        /// the first two. The ciphered signature handed out is that undone: two characters put
        /// before the signature, reversed, first and fourth swapped.
        /// </summary>
        private static string CipherSignature(string signature)
        {
            char[] chars = ("vv" + signature).Reverse().ToArray();
            char first = chars[0];
            chars[0] = chars[3];
            chars[3] = first;
            return new string(chars);
        }

        private const string PlayerScript =
            "var Qz={ab:function(a){a.reverse()},cd:function(a,b){a.splice(0,b)},ef:function(a,b){var c=a[0];a[0]=a[b%a.length];a[b%a.length]=c}};\n" +
            "Xy=function(a){a=a.split(\"\");Qz.ef(a,3);Qz.ab(a,0);Qz.cd(a,2);return a.join(\"\")};\n" +
            "var Rw=function(h){var c=Xy(decodeURIComponent(h.s));return c};\n";

        /// <summary>
        /// The player API's answer for a video the server holds: its details and formats, the
        /// ones marked "cipher" behind a signatureCipher the player script undoes.
        /// </summary>
        private JObject PlayerResponse(string id)
        {
            JObject video = Video(id);
            if (video == null)
            {
                return new JObject { { "playabilityStatus", new JObject { { "status", "ERROR" }, { "reason", "Video unavailable" } } } };
            }
            JArray formats = new JArray();
            JArray adaptive = new JArray();
            foreach (JObject format in video["formats"])
            {
                string itag = (string)format["itag"];
                string url = BaseUrl + "/videoplayback?id=" + id + "&itag=" + itag + "&dur=" + (int)video["lengthSeconds"] + ".000&mime=" + Uri.EscapeDataString(((string)format["mimeType"]).Split(';')[0]);
                JObject entry = new JObject
                {
                    { "itag", format["itag"] },
                    { "mimeType", format["mimeType"] },
                    { "quality", format["quality"] },
                    { "qualityLabel", format["qualityLabel"] },
                    { "width", format["width"] },
                    { "height", format["height"] },
                    { "approxDurationMs", ((int)video["lengthSeconds"] * 1000).ToString() }
                };
                if ((bool)format["cipher"])
                {
                    entry["signatureCipher"] = "s=" + CipherSignature(StreamSignature(id, itag)) + "&sp=sig&url=" + Uri.EscapeDataString(url);
                }
                else
                {
                    entry["url"] = url;
                }
                ((bool)format["adaptive"] ? adaptive : formats).Add(entry);
            }
            return new JObject
            {
                { "playabilityStatus", new JObject { { "status", "OK" }, { "playableInEmbed", true } } },
                { "videoDetails", new JObject { { "videoId", id }, { "title", video["title"] }, { "author", video["author"] }, { "lengthSeconds", ((int)video["lengthSeconds"]).ToString() } } },
                { "streamingData", new JObject { { "expiresInSeconds", "21540" }, { "formats", formats }, { "adaptiveFormats", adaptive } } }
            };
        }

        /// <summary>
        /// The watch page: the player script's tag and ytInitialPlayerResponse on one line.
        /// </summary>
        private string WatchPage(string id)
        {
            JObject player = PlayerResponse(id);
            return "<!DOCTYPE html>\n<html><head><title>" + WebUtility.HtmlEncode((string)player["videoDetails"]?["title"] ?? "YouTube") + " - YouTube</title>\n" +
                "<script src=\"/s/player/standin01/player_ias.vflset/en_US/base.js\"></script>\n" +
                "</head><body>\n<script>var ytInitialPlayerResponse = " + player.ToString(Newtonsoft.Json.Formatting.None) + ";</script>\n</body></html>\n";
        }

        /// <summary>
        /// A stream file (a plain stand-in, not a real video); a ciphered format is refused (403)
        /// without its signature.
        /// </summary>
        private void Stream(HttpListenerResponse response, string id, string itag, string sig)
        {
            JObject video = Video(id);
            JObject format = video?["formats"].Cast<JObject>().FirstOrDefault(f => (string)f["itag"] == itag);
            if (format == null)
            {
                WriteText(response, 404, "text/plain", "not found");
                return;
            }
            if ((bool)format["cipher"] && sig != StreamSignature(id, itag))
            {
                WriteText(response, 403, "text/plain", "forbidden");
                return;
            }
            WriteBytes(response, 200, ((string)format["mimeType"]).Split(';')[0], Encoding.ASCII.GetBytes("stand-in stream of " + id + " itag " + itag + " " + format["qualityLabel"] + "\n"));
        }

        #endregion

        #region Sketchfab

        /// <summary>
        /// The OAuth password grant (form fields username, password) against the accounts of
        /// sketchfab.json.
        /// </summary>
        private void SketchfabToken(HttpListenerRequest request, HttpListenerResponse response)
        {
            Dictionary<string, string> form = FormFields(request);
            string user = form.GetValueOrDefault("username", "");
            string password = form.GetValueOrDefault("password", "");
            JObject account = Shipped("sketchfab.json")["accounts"].Cast<JObject>().FirstOrDefault(a => (string)a["username"] == user && (string)a["password"] == password);
            if (account == null)
            {
                WriteJson(response, 400, new JObject { { "error", "invalid_grant" }, { "error_description", "Invalid credentials given." } });
                return;
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (gate)
            {
                Store.ThirdPartyTokens["sketchfab:" + token] = new JObject { { "email", user }, { "name", account["displayName"] } };
                Store.Save();
            }
            WriteJson(response, 200, new JObject
            {
                { "access_token", token },
                { "token_type", "Bearer" },
                { "expires_in", 2592000 },
                { "refresh_token", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() },
                { "scope", "read write" }
            });
        }

        /// <summary>
        /// Fields of a multipart or url-encoded form.
        /// </summary>
        private static Dictionary<string, string> FormFields(HttpListenerRequest request)
        {
            string body = ReadText(request);
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string type = request.ContentType ?? "";
            if (type.Contains("multipart/form-data"))
            {
                string boundary = "--" + type.Split("boundary=")[1].Trim('"');
                foreach (string part in body.Split(boundary))
                {
                    int nameAt = part.IndexOf("name=\"");
                    int valueAt = part.IndexOf("\r\n\r\n");
                    if (nameAt < 0 || valueAt < 0)
                    {
                        continue;
                    }
                    string name = part.Substring(nameAt + 6, part.IndexOf('"', nameAt + 6) - nameAt - 6);
                    fields[name] = part.Substring(valueAt + 4).TrimEnd('\r', '\n', '-');
                }
            }
            else
            {
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split('=', 2);
                    fields[WebUtility.UrlDecode(nameValue[0])] = nameValue.Length > 1 ? WebUtility.UrlDecode(nameValue[1]) : "";
                }
            }
            return fields;
        }

        private JObject SketchfabModel(JObject model)
        {
            string uid = (string)model["uid"];
            JArray images = new JArray();
            // Each of these widths points at a thumbnail URL that serves the same shipped image,
            // so the listed sizes do not match what is downloaded.
            foreach (int width in new[] { 1024, 256, 128 })
            {
                images.Add(new JObject { { "width", width }, { "height", width * 9 / 16 }, { "url", BaseUrl + "/sketchfab/thumbnails/" + uid + "/" + width + ".png" } });
            }
            // isDownloadable is always true here, whereas the public API marks some models as not
            // downloadable.
            return new JObject
            {
                { "uid", uid },
                { "name", model["name"] },
                { "description", model["description"] },
                { "publishedAt", model["publishedAt"] },
                { "user", new JObject { { "displayName", model["author"] }, { "username", ((string)model["author"]).ToLowerInvariant() } } },
                { "faceCount", model["faceCount"] },
                { "likeCount", model["likeCount"] },
                { "viewCount", model["viewCount"] },
                { "animationCount", model["animationCount"] },
                { "isDownloadable", true },
                { "archives", new JObject { { "gltf", new JObject { { "size", SketchfabArchive(uid).Length } } } } },
                { "thumbnails", new JObject { { "images", images } } }
            };
        }

        /// <summary>
        /// The held models whose name or description holds q, sorted by sort_by ("-likeCount",
        /// "-viewCount", "-publishedAt"; a leading '-' for descending), in one page.
        /// </summary>
        private JObject SketchfabSearch(string q, string sortBy)
        {
            IEnumerable<JObject> models = Shipped("sketchfab.json")["models"].Cast<JObject>()
                .Where(m => q == "" || ((string)m["name"] + " " + (string)m["description"]).Contains(q, StringComparison.OrdinalIgnoreCase));
            string key = sortBy.TrimStart('-');
            if (key != "")
            {
                models = sortBy.StartsWith("-") ? models.OrderByDescending(m => m[key]?.ToString().PadLeft(30, '0')) : models.OrderBy(m => m[key]?.ToString().PadLeft(30, '0'));
            }
            // Every match comes back in one page with null cursors, and query parameters other
            // than q and sort_by are ignored, whereas the public API pages its search results.
            return new JObject
            {
                { "results", new JArray(models.Select(SketchfabModel)) },
                { "cursors", new JObject { { "next", null }, { "previous", null } } },
                { "next", null },
                { "previous", null }
            };
        }

        private void SketchfabDownload(HttpListenerRequest request, HttpListenerResponse response, string uid)
        {
            string auth = request.Headers["Authorization"] ?? "";
            bool known;
            lock (gate)
            {
                known = auth.StartsWith("Bearer ") && Store.ThirdPartyTokens["sketchfab:" + auth.Substring(7)] != null;
            }
            if (!known)
            {
                WriteJson(response, 401, new JObject { { "detail", "Invalid token." } });
                return;
            }
            byte[] zip = SketchfabArchive(uid);
            if (zip == null)
            {
                WriteJson(response, 404, new JObject { { "detail", "Not found." } });
                return;
            }
            WriteJson(response, 200, new JObject
            {
                { "gltf", new JObject { { "url", BaseUrl + "/sketchfab/archives/" + uid + ".zip" }, { "expires", 300 }, { "size", zip.Length } } }
            });
        }

        /// <summary>
        /// A zip of scene.gltf (one triangle in the model's colour) and its scene.bin.
        /// </summary>
        private static byte[] SketchfabArchive(string uid)
        {
            JObject model = Shipped("sketchfab.json")["models"].Cast<JObject>().FirstOrDefault(m => (string)m["uid"] == uid);
            if (model == null)
            {
                return null;
            }
            float[] positions = { 0, 0, 0, 1, 0, 0, 0, 1, 0 };
            byte[] bin = new byte[positions.Length * 4];
            Buffer.BlockCopy(positions, 0, bin, 0, bin.Length);
            JObject gltf = new JObject
            {
                { "asset", new JObject { { "version", "2.0" }, { "generator", "Valvovex stand-in server" } } },
                { "scene", 0 },
                { "scenes", new JArray(new JObject { { "nodes", new JArray(0) } }) },
                { "nodes", new JArray(new JObject { { "mesh", 0 }, { "name", model["name"] } }) },
                { "materials", new JArray(new JObject { { "pbrMetallicRoughness", new JObject { { "baseColorFactor", model["color"] } } } }) },
                { "meshes", new JArray(new JObject { { "primitives", new JArray(new JObject { { "attributes", new JObject { { "POSITION", 0 } } }, { "material", 0 } }) } }) },
                { "buffers", new JArray(new JObject { { "uri", "scene.bin" }, { "byteLength", bin.Length } }) },
                { "bufferViews", new JArray(new JObject { { "buffer", 0 }, { "byteOffset", 0 }, { "byteLength", bin.Length }, { "target", 34962 } }) },
                { "accessors", new JArray(new JObject { { "bufferView", 0 }, { "componentType", 5126 }, { "count", 3 }, { "type", "VEC3" }, { "min", new JArray(0, 0, 0) }, { "max", new JArray(1, 1, 0) } }) }
            };
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> file in new Dictionary<string, byte[]> { { "scene.gltf", Encoding.UTF8.GetBytes(gltf.ToString()) }, { "scene.bin", bin } })
                {
                    ZipArchiveEntry entry = archive.CreateEntry(file.Key, CompressionLevel.NoCompression);
                    entry.LastWriteTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (Stream writer = entry.Open())
                    {
                        writer.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
            return zip.ToArray();
        }

        #endregion

        #region IoT sensor service

        /// <summary>
        /// GET /Prod/organization/&lt;org&gt;/devices/&lt;device&gt; with a userid header: the
        /// device's shadow, whose readings drift over time, each device on its own phase.
        /// </summary>
        private static void IotReading(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length < 6 || parts[4] != "devices" || string.IsNullOrEmpty(request.Headers["userid"]))
            {
                WriteJson(response, 401, new JObject { { "message", "Unauthorized" } });
                return;
            }
            string device = parts[3] + "/" + parts[5];
            double phase = BitConverter.ToUInt16(SHA1.HashData(Encoding.UTF8.GetBytes(device)), 0) / 1000.0;
            double t = (DateTime.UtcNow - new DateTime(2024, 1, 1)).TotalSeconds;
            JObject report = new JObject
            {
                { "Temperature", Math.Round(24 + 3 * Math.Sin(t / 60 + phase), 1) },
                { "Humidity", Math.Round(55 + 10 * Math.Sin(t / 90 + phase), 1) },
                { "Illumination", (int)(300 + 200 * Math.Sin(t / 45 + phase)) },
                { "CO2", (int)(550 + 100 * Math.Sin(t / 120 + phase)) },
                { "TVOC", (int)(120 + 40 * Math.Sin(t / 75 + phase)) },
                { "BatteryLevel", 100 - (int)(t / 3600 % 100) },
                { "WaterLevel", (int)(50 + 30 * Math.Sin(t / 30 + phase)) },
                { "WaterLeakage", Math.Sin(t / 300 + phase) > 0.95 }
            };
            JObject shadow = new JObject
            {
                { "state", new JObject { { "reported", new JObject { { "reportData", report }, { "deviceId", parts[5] } } } } },
                { "timestamp", (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds }
            };
            WriteJson(response, 200, new JObject { { "data", new JObject { { "deviceId", parts[5] }, { "shadow", shadow.ToString(Newtonsoft.Json.Formatting.None) } } } });
        }

        #endregion

        #region SMTP receiver

        public int SmtpPort;
        private TcpListener smtp;

        /// <summary>
        /// The SMTP receiver, on the port after the HTTP one (the one setting names only the HTTP
        /// address). No TLS and no authentication: it takes every message and keeps it as
        /// mail/&lt;n&gt;.eml in the data folder.
        /// </summary>
        private void StartSmtp()
        {
            SmtpPort = Port + 1;
            smtp = new TcpListener(IPAddress.Loopback, SmtpPort);
            smtp.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await smtp.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => SmtpSession(client));
                }
            });
        }

        private void StopServices()
        {
            smtp?.Stop();
        }

        /// <summary>
        /// The messages received so far, oldest first, as their raw text.
        /// </summary>
        public List<string> ReceivedMail()
        {
            string folder = Path.Combine(DataDir, "mail");
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }
            return Directory.GetFiles(folder, "*.eml").OrderBy(f => f).Select(File.ReadAllText).ToList();
        }

        private void SmtpSession(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost Valvovex stand-in SMTP ready");
                string from = "";
                List<string> to = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                            writer.WriteLine("250-localhost");
                            writer.WriteLine("250 8BITMIME");
                            break;
                        case "HELO":
                        // RSET answers 250 but keeps the sender and recipients, whereas RFC 5321
                        // has it clear the transaction. Command order is not checked either, so
                        // MAIL, RCPT or DATA before EHLO, or DATA with no recipient, is accepted
                        // where the standard answers 503.
                        case "RSET":
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        case "MAIL":
                            from = line.Substring(line.IndexOf(':') + 1).Trim();
                            writer.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            to.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder message = new StringBuilder();
                            message.Append("X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n");
                            while ((line = reader.ReadLine()) != null && line != ".")
                            {
                                message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            }
                            SaveMail(message.ToString());
                            to.Clear();
                            writer.WriteLine("250 OK: queued");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private void SaveMail(string text)
        {
            lock (gate)
            {
                string folder = Path.Combine(DataDir, "mail");
                Directory.CreateDirectory(folder);
                int n = Directory.GetFiles(folder, "*.eml").Length + 1;
                // Written whole, then named, so a reader never finds it half written.
                string file = Path.Combine(folder, n.ToString("D5") + ".eml");
                File.WriteAllText(file + ".part", text);
                File.Move(file + ".part", file);
            }
        }

        #endregion
    }
}
