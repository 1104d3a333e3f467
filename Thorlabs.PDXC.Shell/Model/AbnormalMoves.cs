/*
 * Provides the fixed choices "ON" then "OFF", so index 0 means ON.
 */
using System.Collections.ObjectModel;

namespace Thorlabs.PDXC.Shell.Model
{
    public class AbnormalMoves : ObservableCollection<string>
    {
        public AbnormalMoves()
        {
            Add("ON");
            Add("OFF");
        }
    }
}
