/*
 * Stores the user's preference choices as integer codes, mostly zero by default. Quality and
 * screen mode default to 1, which means windowed for screen mode.
 */
using Newtonsoft.Json;

namespace Garmetor.Data
{
    public class PreferenceData : UnitData
    {
        public int language_type = 0;
        public int theme_type = 0;
        public int generate_position_type = 0;
        public int axis_type = 0;
        public int vr_mode_type = 0;
        public int quallity_type = 1;
        public int send_log = 0;
        public int aspect_ratio_type = 0;
        public int resolution_type = 0;
        public int screen_mode_type = 1; //0: fullscreen, 1: windows
    }
}
