/*
 * Copies text to the system clipboard through the Windows Forms clipboard API and returns false
 * instead of throwing when that fails.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Controls
{
    class ClipboardHelper
    {
        public static bool Copy(string str)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(str);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }   
}
