/*
 * Holds values carried by an incoming deep link, set once through the constructors and read-only
 * to other code. DeepLinkData has only an action and a code. DeepLinkOpenIDData carries an action
 * plus profile fields, namely name, gender, birth, email, guid, claimed ID, school ID and unit,
 * all kept as strings.
 */
using Newtonsoft.Json;

namespace Garmetor.Data
{
    public class DeepLinkData : UnitData
    {
        public string action { get; private set; }
        public string code { get; private set; }

        public DeepLinkData(string action, string code)
        {
            this.action = action;
            this.code = code;
        }
    }

    public class DeepLinkOpenIDData : UnitData
    {
        public string action { get; private set; }
        public string name { get; private set; }
        public string gender { get; private set; }
        public string birth { get; private set; }
        public string email { get; private set; }
        public string guid { get; private set; }
        public string claimedId { get; private set; }
        public string schoolId { get; private set; }
        public string unit { get; private set; }

        public DeepLinkOpenIDData(string action, string name, string gender, string birth, string email, string guid, string claimedId, string schoolId, string unit)
        {
            this.action = action;
            this.name = name;
            this.gender = gender;
            this.birth = birth;
            this.email = email;
            this.guid = guid;
            this.claimedId = claimedId;
            this.schoolId = schoolId;
            this.unit = unit;
        }
    }
}
