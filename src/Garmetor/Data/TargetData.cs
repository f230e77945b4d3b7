/*
 * Describes one recognition target image with its owner, image and data URLs, and scan counters,
 * as a plain serializable record.
 */
using Newtonsoft.Json;

namespace Garmetor.Data
{
    public class TargetData : UnitData
    {
        public string target_id = "";
        public string user_id = "";
        public string target_name = "";
        public string image_url = "";
        public string gcss_url = "";
        public string create_date = "";

        //#(Need to set by development)
        public long scanned_times;
        public long scannable;
        public long reco_score;
        public bool isUse;
    }
}
