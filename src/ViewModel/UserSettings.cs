/*
 * Creates one UserSetting per name in UserSettingType, keyed by that name, and shares the
 * dictionary through a static field here and on UserSetting; each new instance replaces it.
 */
using static HRR.Model.Chiller.HrrConstants;
using System.Collections.Generic;

namespace HRR.ViewModel
{
    class UserSettings
    {
        public static Dictionary<string, UserSetting> UserSettingsDictionary;
        public UserSettings(ViewModel viewModel)
        {
            UserSettingsDictionary = new Dictionary<string, UserSetting>();
            foreach (string sName in System.Enum.GetNames(typeof(UserSettingConstants.UserSettingType)))
            {
                UserSettingsDictionary.Add(sName, new UserSetting(viewModel, sName));
            }
            UserSetting.UserSettingsDictionary = UserSettingsDictionary;
        }
        public UserSetting this[string name]
        {
            // An unknown name throws KeyNotFoundException.
            get { return UserSettingsDictionary[name]; }
        }
    }
}
