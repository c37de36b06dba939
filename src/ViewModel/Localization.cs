/*
 * Loads the translated string dictionary for a culture into the application's merged resources and
 * reads strings from whichever dictionary is loaded. Creating an instance applies the current
 * culture, and SwitchLanguage changes the thread culture and applies again. Each apply replaces
 * the merged dictionary marked as a localization dictionary, or appends one if none is marked,
 * then raises the static LanguageChanged event.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace HRR.ViewModel
{
    public class Localization
    {
        #region Fields

        /// <summary>
        /// Returned in place of a translation when a lookup throws, so callers get a string instead
        /// of an exception.
        /// </summary>
        private const string InvalidResourceKey = "InvalidResourceKey";//無效的編碼

        #endregion Fields

        #region Constructors

        public Localization() => SetLanguageResourceDictionary(CultureInfo.CurrentCulture.Name);

        #endregion Constructors


        #region Events

        /// <summary>
        /// Static, so subscribers hear a change made through any Localization instance, including
        /// the one made by its constructor.
        /// </summary>
        public static event EventHandler<EventArgs> LanguageChanged;//語言已修改的事件

        #endregion Events


        public static string GetLocalizedValue(string dictionaryKey)
        {
            try
            {
                // FindResource throws for an unknown key, and the catch turns that into the
                // placeholder text.
                return Application.Current.FindResource(dictionaryKey).ToString();
            }
            catch
            {
                return InvalidResourceKey;
            }
        }

        /// <summary>
        /// 取得指定的字彙(包在word_底下)
        /// </summary>
        /// <param name="word">字彙</param>
        /// <returns>已在字典中翻譯好的單字</returns>
        public static string GetLocalizedWord(string word)
        {
            try
            {
                // Words are stored under a "word_" prefix, e.g. GetLocalizedWord("Save") reads the
                // key "word_Save".
                return Application.Current.FindResource("word_" + word).ToString();
            }
            catch
            {
                return InvalidResourceKey;
            }
        }


        #region 公開方法

        /// <summary>
        /// 切換語言
        /// </summary>
        /// <param name="languageIdentifier">語言文化碼</param>

        public void SwitchLanguage(string languageIdentifier)
        {
            //確認文化碼沒有被切換了
            if (CultureInfo.CurrentCulture.Name.Equals(languageIdentifier)) return;

            CultureInfo culture = new CultureInfo(languageIdentifier);

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            //Fire the propery changed event
            SetLanguageResourceDictionary(CultureInfo.CurrentCulture.Name);
        }

        #endregion


        #region 私有方法

        /// <summary>
        /// 設定語言的資源字典
        /// </summary>
        /// <param name="cultureCode">文化碼</param>
        private void SetLanguageResourceDictionary(string cultureCode)
        {
            ResourceDictionary langRd;

            try
            {
                // When the culture has no dictionary file, e.g. "fr-FR" without
                // LocalizationDictionary_fr-FR.xaml, the en-US dictionary is loaded instead.
                langRd = new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/Resources/LocalizationDictionary_" + cultureCode + ".xaml") };
            }
            catch
            {
                langRd = new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/Resources/LocalizationDictionary_en-US.xaml") };
            }

            int langRdIndex = -1;

            // Finds the current language dictionary by a ResourceDictionaryName entry starting
            // with "Localization-". A loaded dictionary without that entry is never found again,
            // so a later switch would append beside it.
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                if (Application.Current.Resources.MergedDictionaries[i].Contains(@"ResourceDictionaryName"))
                {
                    if (Application.Current.Resources.MergedDictionaries[i][@"ResourceDictionaryName"].ToString().StartsWith(@"Localization-"))
                    {
                        langRdIndex = i;
                        break;
                    }
                }
            }

            if (langRdIndex == -1)
            {
                Application.Current.Resources.MergedDictionaries.Add(langRd);
            }
            else
            {
                // Replacing in place keeps the dictionary's position and thus its precedence among
                // the merged dictionaries.
                Application.Current.Resources.MergedDictionaries[langRdIndex] = langRd;
            }

            LanguageChanged?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
