using Newtonsoft.Json;

namespace Garmetor.Data
{
    /// <summary>
    /// The remembered sign-in of the login page, read from and written to the encrypted record file
    /// at filePath. The file's keys are the fields below.
    /// </summary>
    public class LoginData : UnitData
    {
        /// <summary>
        /// The id of the account the record belongs to, when the record names one (the Sketchfab
        /// sign-in record does, under this key); declared first because DataAgent looks records
        /// up by their first field.
        /// </summary>
        public string user_id = "";
        public string account = "";
        public string password = "";
        public bool is_remember_password = true;
        /// <summary>
        /// Index of the server location chosen on the login page.
        /// </summary>
        public int server_location = 0;
        public string license = "";
        public string session_key = "";
        /// <summary>
        /// Whether the editor starts with the simulated VR camera.
        /// </summary>
        public bool vr_mode;
        public string edu_school = "";
        public string edu_account = "";
        public string edu_password = "";

        /// <summary>
        /// Where the record is kept: the login record file of SettingData.
        /// </summary>
        [JsonIgnore]
        public string filePath
        {
            get { return SettingData.LOGIN_DATA_PATH; }
        }
    }
}
