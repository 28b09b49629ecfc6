/*
 * Holds fixed strings and numbers for the toolbar: display name, help text, identifier, width,
 * version strings, and the assembly name that ToolbarInstaller writes into the registry.
 */
using System;

namespace PRIVERIO.SD.Toolbar
{
    class Constants
    {
        public const string ToolbarName = "Barre de confiance Banque Exemple";
        public const string ToolbarHelpText = "Pour accéder à l'aide en ligne, cliquer sur l'icône de la toolbar";
        public const string ToolbarGUID = "4D02E7E6-5930-4b51-B9B0-9F21B3789401";
        public const int ToolBarWidth = 350;
        public const string Assembly = "Toolbar, Version=1.0.0.0, Culture=neutral, PublicKeyToken=76c2722d1ae1de9a";
        public const string Version = "5.0";
        public const string FullVersion = "5.0.0.0";
    }
}
