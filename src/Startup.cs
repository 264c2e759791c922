using System;
using System.Windows.Forms;
using SecondLanguage;

namespace Chatter
{
    sealed class Startup
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Translator translator = Translator.Default;

            // The .po file for the current culture comes from the Languages folder, and en.po is
            // registered as well.
            translator.RegisterTranslationsByCulture(@"Languages\{0}.po");
            translator.RegisterTranslation(@"Languages\en.po");

            //start form
            Application.Run(new ChatterMDI());

            //clean up
            Logic.Settings.Instance.Save();
        }
    }
}
