using System.Collections.Generic;

namespace DorroVan.Fup
{
    /// <summary>
    /// Facts about the loaded update package shared by the FUP classes. Models_Flexable holds the
    /// models whose package entry carries flex options; the MUP import (FWCheckManager) fills it, and
    /// Configuration.SetPollingMode keeps those models under FULL polling in PROTECTED mode.
    /// </summary>
    public static class FupInfo
    {
        public static List<string> Models_Flexable { get; } = new List<string>();
    }
}
