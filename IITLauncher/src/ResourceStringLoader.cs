/*
 * Adds one private static string field, holding a fixed hex digest, to the partial
 * ResourceStringLoader class.
 */
using FensaRa.Uptk;
using USharpShared;
using System.Windows.Forms;
using FensaRa;
using IITShared;

namespace IITLauncher
{
    public partial class ResourceStringLoader
    {
        private static string sourceMD5 = "891a30c21c9dbfdcedc6cfa3208273b0";
    }

}
