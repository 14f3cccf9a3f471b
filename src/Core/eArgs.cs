/*
 * Command-line switches as combinable flags; each carries an Arg attribute with help text and
 * accepted spellings.
 */
using System;

namespace SollaLin.Core
{
        [Flags()]
        public enum eArgs
        {
                None,
                [Core.Arg("Displays Help information", "--help", "-h", "/?")]
                Help = 1,
                [Core.Arg("Skips the settings dialogue", "--skip-settings", "-r", "/r")]
                SkipSettings = 2
        }
}
