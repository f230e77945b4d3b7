// Stand-in for the Valvovex backend: accounts, sessions, editor configuration, releases, plans,
// coupons and the licence commands (which always refuse: there is no licence server here).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Valvovex.Server
{
    public partial class BackendServer
    {
        #region accounts

        private JObject NewUser(string userId, string password, string email, string name)
        {
            JObject plan = PlanOf("Free");
            return new JObject
            {
                { "user_id", userId },
                { "password_hash", Hash(password ?? "") },
                { "email", email ?? "" },
                { "name", name ?? userId },
                { "shared_id", userId },
                { "update_shared_id", true },
                { "job", "" },
                { "birth", "" },
                { "gender", "" },
                { "cell_phone", "" },
                { "home_country", "" },
                { "head_pic", "" },
                { "editor_config", new JObject() },
                { "user_type", "Free" },
                { "user_type_expire_date", "" },
                { "plan_point_remaining", plan["plan_points"] },
                { "user_point_remaining", 0 },
                { "create_date", Now() }
            };
        }

        private static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

        private JObject UserOf(JToken userId)
        {
            return Store.Users[(string)userId ?? ""] as JObject;
        }

        private JObject FindUser(Func<JObject, bool> match)
        {
            return Store.Users.Properties().Select(p => (JObject)p.Value).FirstOrDefault(match);
        }

        private Reply RegisterByEmail(JObject data)
        {
            string email = (string)data["email"] ?? "";
            string userId = (string)data["user_id"] ?? "";
            // RegisterByEmail reads these texts from data.error.
            if (FindUser(u => (string)u["email"] == email && email != "") != null)
            {
                return Ok(new JObject { { "result", false }, { "error", "this email has been registered" } });
            }
            if (userId == "" || UserOf(userId) != null)
            {
                return Ok(new JObject { { "result", false }, { "error", "this user_id has been registered" } });
            }
            JObject user = NewUser(userId, (string)data["password"], email, (string)data["name"]);
            foreach (string field in new[] { "gender", "birth", "home_country", "job" })
            {
                if (data[field] != null)
                {
                    user[field] = data[field];
                }
            }
            Store.Users[userId] = user;
            return Ok(new JObject { { "result", true } });
        }

        private Reply IsEmailRegistered(JObject data)
        {
            string email = (string)data["email"] ?? "";
            return Ok(new JObject { { "result", email != "" && FindUser(u => (string)u["email"] == email) != null } });
        }

        private Reply IsUserIdRegistered(JObject data)
        {
            return Ok(new JObject { { "result", UserOf(data["user_id"]) != null } });
        }

        /// <summary>
        /// Opens a session for the user. Another live session (a key other than the one the
        /// client still holds) refuses with "account duplicate login" unless the login is forced,
        /// which ends the other session.
        /// </summary>
        private Reply OpenSession(JObject user, JObject data, bool forced)
        {
            string userId = (string)user["user_id"];
            JObject session = Store.Sessions[userId] as JObject;
            if (session != null && !forced && (string)session["session_key"] != ((string)data["session_key"] ?? ""))
            {
                return Fail("account duplicate login");
            }
            string key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            Store.Sessions[userId] = new JObject { { "session_key", key }, { "device_id", data["device_id"] ?? "" }, { "login_date", Now() } };
            JObject answer = new JObject { { "session_key", key } };
            foreach (string field in new[] { "user_id", "email", "name", "job", "birth", "gender", "cell_phone", "home_country", "shared_id", "head_pic", "update_shared_id", "editor_config" })
            {
                answer[field] = user[field];
            }
            return Ok(answer);
        }

        private Reply Login(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Fail("user_id not exist");
            }
            if ((string)user["password_hash"] != Hash((string)data["password"] ?? ""))
            {
                return Fail("password error");
            }
            return OpenSession(user, data, (bool?)data["forced_login"] ?? false);
        }

        /// <summary>
        /// Google sends an access token, which the server knows from its token table (tests add
        /// tokens); Apple sends an id_token, a JWT whose payload names the user (sub, email).
        /// </summary>
        private Reply LoginThirdParty(JObject data)
        {
            string party = (string)data["thirdparty"] ?? "";
            string subject;
            string email;
            string name;
            if (data["id_token"] != null)
            {
                JObject claims = JwtPayload((string)data["id_token"]);
                if (claims == null || claims["sub"] == null)
                {
                    return Fail("invalid_token");
                }
                subject = (string)claims["sub"];
                email = (string)claims["email"] ?? "";
                name = ((string)data["first_name"] + " " + (string)data["last_name"]).Trim();
            }
            else
            {
                JObject known = Store.ThirdPartyTokens[party + ":" + (string)data["access_token"]] as JObject;
                if (known == null)
                {
                    return Fail("invalid_token");
                }
                subject = (string)known["email"];
                email = (string)known["email"];
                name = (string)known["name"];
            }
            string userId = party + "_" + Hash(party + ":" + subject).Substring(0, 10).ToLowerInvariant();
            JObject user = UserOf(userId);
            if (user == null)
            {
                if (email != "" && FindUser(u => (string)u["email"] == email) != null)
                {
                    return Fail("thirdparty email duplicate");
                }
                user = NewUser(userId, null, email, name == "" ? userId : name);
                user["thirdparty"] = party;
                Store.Users[userId] = user;
            }
            return OpenSession(user, data, (bool?)data["forced_login"] ?? false);
        }

        private static JObject JwtPayload(string jwt)
        {
            try
            {
                string part = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
                part = part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=');
                return (JObject)Store.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The school portal's OpenID answer: the account is found or made from its guid.
        /// </summary>
        private Reply LoginOpenId(JObject data)
        {
            string guid = (string)data["guid"] ?? "";
            if (guid == "")
            {
                return Fail("login fail");
            }
            string userId = "openid_" + Hash(guid).Substring(0, 10).ToLowerInvariant();
            JObject user = UserOf(userId);
            if (user == null)
            {
                user = NewUser(userId, null, (string)data["email"], (string)data["fullname"]);
                user["gender"] = data["gender"] ?? "";
                user["birth"] = data["dob"] ?? "";
                user["school_code"] = data["school_id"] ?? "";
                Store.Users[userId] = user;
            }
            return OpenSession(user, data, true);
        }

        /// <summary>
        /// School accounts: the password comes as the hex of its base64 text.
        /// </summary>
        private Reply LoginEdu(JObject data)
        {
            string code = (string)data["code"] ?? "";
            if (!Shipped("schools.json").Any(s => (string)s["code"] == code))
            {
                return Fail("code error");
            }
            JObject user = UserOf(data["user_id"]);
            if (user == null || (string)user["school_code"] != code)
            {
                return Fail("user_id not exist");
            }
            string password;
            try
            {
                password = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(Convert.FromHexString((string)data["password"] ?? ""))));
            }
            catch (FormatException)
            {
                return Fail("password error");
            }
            if ((string)user["password_hash"] != Hash(password))
            {
                return Fail("password error");
            }
            return OpenSession(user, data, (bool?)data["force_login"] ?? false);
        }

        private bool SessionValid(JToken userId, JToken key)
        {
            JObject session = Store.Sessions[(string)userId ?? ""] as JObject;
            return session != null && (string)session["session_key"] == (string)key;
        }

        private Reply Logout(JObject data)
        {
            bool valid = SessionValid(data["user_id"], data["session_key"]);
            if (valid)
            {
                Store.Sessions.Remove((string)data["user_id"]);
            }
            return Ok(new JObject { { "result", valid } });
        }

        private Reply CheckSession(JObject data)
        {
            return Ok(new JObject { { "result", SessionValid(data["user_id"], data["session_key"]) } });
        }

        /// <summary>
        /// The account goes with everything it holds.
        /// </summary>
        private Reply DeleteUser(JObject data)
        {
            string userId = (string)data["user_id"] ?? "";
            if (UserOf(userId) == null)
            {
                return Ok(new JObject { { "result", false } });
            }
            Store.Users.Remove(userId);
            Store.Sessions.Remove(userId);
            Store.Sorts.Remove(userId);
            Store.UserOnlineResources.Remove(userId);
            foreach (JObject collection in new[] { Store.Projects, Store.Resources, Store.Targets, Store.Materials, Store.AiJobs })
            {
                foreach (JProperty item in collection.Properties().Where(p => (string)p.Value["user_id"] == userId).ToList())
                {
                    item.Remove();
                }
            }
            return Ok(new JObject { { "result", true } });
        }

        private Reply UpdateUserInfo(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Ok(new JObject { { "result", "user_id not exist" } });
            }
            string sharedId = (string)data["shared_id"];
            if (sharedId != null && sharedId != (string)user["shared_id"])
            {
                if (FindUser(u => (string)u["shared_id"] == sharedId) != null)
                {
                    return Ok(new JObject { { "result", "shared_id repeat" } });
                }
                user["update_shared_id"] = false;
            }
            foreach (string field in new[] { "shared_id", "job", "home_country", "name", "editor_config", "head_pic" })
            {
                if (data[field] != null)
                {
                    user[field] = data[field];
                }
            }
            return Ok(new JObject { { "result", "success" } });
        }

        /// <summary>
        /// Each entry names a user by user_id, shared_id or e-mail: "normal" when found, "delete"
        /// for a user id no longer there, "inviting" for an e-mail with no account yet, and
        /// "not exist" for a shared id nobody has.
        /// </summary>
        private Reply GetFriend(JObject data)
        {
            JArray list = new JArray();
            foreach (JObject entry in (JArray)data["friend_list"] ?? new JArray())
            {
                string userId = (string)entry["user_id"] ?? "";
                string sharedId = (string)entry["shared_id"] ?? "";
                string email = (string)entry["email"] ?? "";
                JObject user = userId != "" ? UserOf(userId)
                    : sharedId != "" ? FindUser(u => (string)u["shared_id"] == sharedId)
                    : FindUser(u => (string)u["email"] == email && email != "");
                string status = user != null ? "normal" : userId != "" ? "delete" : sharedId != "" ? "not exist" : "inviting";
                list.Add(new JObject
                {
                    { "index", entry["index"] },
                    { "user_id", user != null ? user["user_id"] : userId },
                    { "shared_id", user != null ? user["shared_id"] : sharedId },
                    { "email", user != null ? user["email"] : email },
                    { "status", status }
                });
            }
            return Ok(new JObject { { "friend_list", list } });
        }

        #endregion

        #region configuration, releases

        private Reply GetEditorConfig(JObject data)
        {
            return Ok((JObject)Shipped("editor_config.json"));
        }

        /// <summary>
        /// Versions compare part by part ("3.5.10.0" after "3.5.9.0").
        /// </summary>
        private static Version VersionOf(JToken text)
        {
            Version version;
            return Version.TryParse((string)text ?? "", out version) ? version : new Version(0, 0);
        }

        /// <summary>
        /// From the release list and the version the client sends: "maintain" when the newest
        /// release is marked so, "force_update" when a newer release is forced, "recommend_update"
        /// when one is newer, else "no_update"; recommend_version is the newest release.
        /// </summary>
        private Reply CheckUpdate(JObject data, string clientVersion)
        {
            Version client = VersionOf(clientVersion);
            JObject[] releases = Shipped("releases.json").Cast<JObject>().Where(r => (string)r["type"] == ((string)data["type"] ?? "editor")).OrderBy(r => VersionOf(r["version"])).ToArray();
            JObject newest = releases.LastOrDefault();
            JObject[] newer = releases.Where(r => VersionOf(r["version"]) > client).ToArray();
            string needUpdate = newest != null && ((bool?)newest["maintain"] ?? false) ? "maintain"
                : newer.Any(r => (bool?)r["force"] ?? false) ? "force_update"
                : newer.Length > 0 ? "recommend_update"
                : "no_update";
            return Ok(new JObject
            {
                { "need_update", needUpdate },
                { "recommend_version", newest != null ? newest["version"] : clientVersion }
            });
        }

        private Reply GetWhatsNew(JObject data)
        {
            JObject release = Shipped("releases.json").Cast<JObject>().FirstOrDefault(r => (string)r["version"] == (string)data["version"] && (string)r["type"] == ((string)data["app_type"] ?? "editor"));
            if (release == null)
            {
                return Fail("version not exist");
            }
            JObject notes = (JObject)release["whats_new"];
            return Ok(new JObject
            {
                { "version", release["version"] },
                { "whats_new", notes[(string)data["language"] ?? ""] ?? notes["en"] },
                { "installer_osx", release["installer_osx"] },
                { "installer_x64", release["installer_x64"] },
                { "installer_x86", release["installer_x86"] }
            });
        }

        #endregion

        #region plans, coupons, licences

        private JObject PlanOf(string userType)
        {
            return (JObject)((JObject)Shipped("plans.json"))[userType];
        }

        /// <summary>
        /// The user's plan: its type reverts to Free once its expiry date has passed.
        /// </summary>
        private string PlanTypeOf(JObject user)
        {
            string expire = (string)user["user_type_expire_date"] ?? "";
            DateTime end;
            if (expire != "" && DateTime.TryParse(expire, out end) && end < DateTime.Now)
            {
                return "Free";
            }
            return (string)user["user_type"];
        }

        /// <summary>
        /// Bytes the user stores: the sizes of their resources and materials.
        /// </summary>
        private long UsedBytes(string userId)
        {
            long total = 0;
            foreach (JObject collection in new[] { Store.Resources, Store.Materials })
            {
                foreach (JProperty item in collection.Properties().Where(p => (string)p.Value["user_id"] == userId))
                {
                    total += SizeInBytes((string)item.Value["size"]);
                }
            }
            return total;
        }

        /// <summary>
        /// "12345" (bytes) or "1.5 MB".
        /// </summary>
        public static long SizeInBytes(string size)
        {
            if (string.IsNullOrWhiteSpace(size))
            {
                return 0;
            }
            string[] parts = size.Trim().Split(' ');
            double number;
            double.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
            string unit = parts.Length > 1 ? parts[1].ToLowerInvariant() : "bytes";
            int power = unit == "kb" ? 1 : unit == "mb" ? 2 : unit == "gb" ? 3 : unit == "tb" ? 4 : 0;
            return (long)(number * Math.Pow(1024, power));
        }

        private Reply GetPayInfo(JObject data)
        {
            JObject user = UserOf(data["user_id"]);
            if (user == null)
            {
                return Fail("user_id not exist");
            }
            string userType = PlanTypeOf(user);
            JObject plan = PlanOf(userType);
            string userId = (string)user["user_id"];
            JObject answer = new JObject
            {
                { "user_type", userType },
                { "user_type_expire_date", userType == "Free" ? "" : user["user_type_expire_date"] },
                { "total_data_size", UsedBytes(userId) },
                { "total_targets", Store.Targets.Properties().Count(p => (string)p.Value["user_id"] == userId) },
                { "plan_point_remaining", user["plan_point_remaining"] },
                { "user_point_remaining", user["user_point_remaining"] }
            };
            foreach (string field in new[] { "max_proj_publish", "max_proj_saved", "max_vr_proj_scene", "max_targets", "max_fbx_size", "max_video_size", "max_image_size", "max_audio_size", "max_storage", "has_obj_behav", "web_ar" })
            {
                answer[field] = plan[field];
            }
            return Ok(answer);
        }

        /// <summary>
        /// Codes only a test adds (AddCoupon). A "points" coupon adds to the user's own points.
        /// </summary>
        private Reply RedeemCoupon(JObject data)
        {
            JObject coupon = Store.Coupons[(string)data["code"] ?? ""] as JObject;
            string userId = (string)data["user_id"] ?? "";
            JObject user = UserOf(userId);
            if (coupon == null || user == null)
            {
                return Fail("coupon not exist");
            }
            DateTime end;
            if (DateTime.TryParse((string)coupon["expire_date"] ?? "", out end) && end < DateTime.Now)
            {
                return Fail("coupon expired");
            }
            JArray redeemed = (JArray)coupon["redeemed_by"];
            if (redeemed.Any(u => (string)u == userId))
            {
                return Fail("coupon exchanged");
            }
            if (redeemed.Count >= (int)coupon["count"])
            {
                return Fail("coupon no more");
            }
            redeemed.Add(userId);
            user["user_point_remaining"] = (int)user["user_point_remaining"] + (int)coupon["points"];
            return Ok(new JObject { { "coupon_type", coupon["coupon_type"] } });
        }

        private Reply GetBindedLicense(JObject data)
        {
            return Ok((JObject)JObject.FromObject(new
            {
                license_key = "",
                result = "device_id not exist",
                expire_date = "",
                max_proj_publish = 0,
                max_proj_saved = 0,
                max_vr_proj_scene = 0,
                max_targets = 0,
                max_fbx_size = "0 MB",
                max_video_size = "0 MB",
                max_image_size = "0 MB",
                max_audio_size = "0 MB",
                max_storage = "0 MB",
                has_obj_behav = false,
                web_ar = false
            }));
        }

        private Reply BindLicense(JObject data)
        {
            return Ok(new JObject { { "result", "license_key not exist" } });
        }

        private Reply UnbindLicense(JObject data)
        {
            return Ok(new JObject { { "result", "license_key not exist" } });
        }

        #endregion

        #region test-only changes (the program never sends these)

        /// <summary>
        /// Puts a user on a plan of plans.json until the given date ("" for no end) and refills
        /// the plan's points.
        /// </summary>
        public void SetPlan(string userId, string userType, string expireDate)
        {
            lock (gate)
            {
                JObject user = UserOf(userId);
                user["user_type"] = userType;
                user["user_type_expire_date"] = expireDate ?? "";
                user["plan_point_remaining"] = PlanOf(userType)["plan_points"];
                Store.Save();
            }
        }

        public void AddCoupon(string code, string couponType, int points, string expireDate, int count)
        {
            lock (gate)
            {
                Store.Coupons[code] = new JObject
                {
                    { "coupon_type", couponType },
                    { "points", points },
                    { "expire_date", expireDate ?? "" },
                    { "count", count },
                    { "redeemed_by", new JArray() }
                };
                Store.Save();
            }
        }

        /// <summary>
        /// An access token the third-party login will take as the given person's.
        /// </summary>
        public void AddThirdPartyToken(string thirdParty, string token, string email, string name)
        {
            lock (gate)
            {
                Store.ThirdPartyTokens[thirdParty + ":" + token] = new JObject { { "email", email }, { "name", name } };
                Store.Save();
            }
        }

        #endregion
    }
}
