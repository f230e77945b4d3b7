namespace Garmetor.Data
{
    /// <summary>
    /// The editor licence bound to this device, from get_binded_e_lice and bind_e_lice. Its quotas
    /// add to the plan's (PaymentData): the larger of the two counts.
    /// </summary>
    public class LicenseData : UnitData
    {
        public string license_key = "";
        /// <summary>
        /// Date and time the licence ends; empty for none.
        /// </summary>
        public string expire_date = "";
        public long max_proj_publish;
        public long max_proj_saved;
        public long max_vr_proj_scene;
        public long max_targets;
        public string max_fbx_size = "0 MB";
        public string max_video_size = "0 MB";
        public string max_image_size = "0 MB";
        public string max_audio_size = "0 MB";
        public string max_storage = "0 MB";
        public bool has_obj_behav;
        public bool web_ar;
    }
}
