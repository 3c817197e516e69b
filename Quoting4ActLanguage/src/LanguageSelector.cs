/*
 * Picks the UI language once, from the keyboard layout of the foreground window, and serves
 * localized strings from the LangStrings resources in this assembly. One lazily created instance
 * sets the culture and resource manager, which are held in static fields. A French layout selects
 * fr-FR and sets IsFrench; any other layout sets IsEnglish. GetString first looks up the chosen
 * culture, then falls back as described below.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;

namespace Quoting4ActLanguage
{
    public class LanguageSelector
    {
        private static LanguageSelector langSelect;
        private static CultureInfo culture;
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hwnd,IntPtr proccess);
        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint thread);
        private static ResourceManager rm;
        
        public bool IsEnglish { get; private set; }
        
        public bool IsFrench { get; private set; }
        
        /// <summary>
        /// The first call runs the constructor, so the language is fixed by whichever window is in
        /// front at that moment.
        /// </summary>
        public static LanguageSelector GetInstance()
        {
            if (langSelect == null)
            {
                langSelect = new LanguageSelector();
            }
            return langSelect;
        }

        private CultureInfo GetCurrentKeyboardLayout()
        {
            try
            {
                IntPtr foregroundWindow = GetForegroundWindow();
                uint foregroundThread = GetWindowThreadProcessId(foregroundWindow, IntPtr.Zero);
                // The low 16 bits of the layout handle hold the input language identifier, which
                // CultureInfo takes as an LCID.
                int keyboardLayout = GetKeyboardLayout(foregroundThread).ToInt32() & 0xFFFF;
                return new CultureInfo(keyboardLayout);
            }
            catch (Exception)
            {
                // Fallback to English
                return new CultureInfo(1033);
            }
        }
       
        private LanguageSelector()
        {
            rm = new ResourceManager("Quoting4ActLanguage.LangStrings", Assembly.GetExecutingAssembly());
            culture = new CultureInfo("");
            CultureInfo keyboard = GetCurrentKeyboardLayout();
            // Any French variant counts; a fr-CA layout, for example, still selects fr-FR.
            if (keyboard.Name.ToLower().StartsWith("fr"))
            {
                culture = CultureInfo.CreateSpecificCulture("fr-FR");
                IsFrench = true;
                return;
            }
            IsEnglish = true;
        }
        public string GetString(String Name)
        {
            try
            {
                // A missing key returns null rather than throwing; the catches only handle
                // exceptions from the lookup itself.
                return rm.GetString(Name, culture);

            }
            catch
            {
                try
                {
                    return rm.GetString(Name, new CultureInfo(""));
                }
                catch
                {
                    // When both lookups throw, callers get an empty string, not an exception.
                    return "";
                }
            }
        }
        ~LanguageSelector()
        { 
        }
    }
}
