/*
 * XML user record: a name, an icon path and the user's avatar data.
 */
using System;
using System.Xml.Serialization;
using PELVOTIX.Avatar;

namespace PELVOTIX.Serialization
{
    [Serializable]
    [XmlRoot("User")]
    public class UserData
    {

        public string name;
        public string iconPath;
        public AvatarData avatarData;

    }
}
