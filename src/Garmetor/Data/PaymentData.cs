namespace Garmetor.Data
{
    /// <summary>
    /// The user's plan and quota, the data of get_pay_info. Sizes are text with a unit, e.g.
    /// "100 MB", as MeasuresTools.ConverSizeToByte reads them; counts are plain numbers.
    /// </summary>
    public class PaymentData : UnitData
    {
        /// <summary>
        /// A UserType name (Free, ProA, ...), parsed without regard to case.
        /// </summary>
        public string user_type = "Free";
        /// <summary>
        /// Date and time the plan ends, e.g. "2025-12-31 23:59:59"; empty for no end.
        /// </summary>
        public string user_type_expire_date = "";
        public int max_proj_publish;
        public int max_proj_saved;
        public int max_vr_proj_scene;
        public int max_targets;
        public string max_fbx_size = "0 MB";
        public string max_video_size = "0 MB";
        public string max_image_size = "0 MB";
        public string max_audio_size = "0 MB";
        public string max_storage = "0 MB";
        /// <summary>
        /// Bytes already stored by the user.
        /// </summary>
        public long total_data_size;
        public int total_targets;
        /// <summary>
        /// Points left in the plan; spent before the user's own points.
        /// </summary>
        public int plan_point_remaining;
        public int user_point_remaining;
        public bool has_obj_behav;
        public bool web_ar;
    }
}
