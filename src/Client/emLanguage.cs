namespace Client
{
    /// <summary>
    /// 界面语言
    /// </summary>
    public enum emLanguage
    {
        /// <summary>
        /// LOGSettingWnd.LanguageChange shows any value other than Chinese in English.
        /// </summary>
        Chinese = 0,
        English = 1,
    }
}
