/*
 * Supplies the two fixed choices, "ON" then "OFF", as a bindable collection.
 */
namespace Thorlabs.PDXC.Shell.Model
{
    public class AbnormalMoves : System.Collections.ObjectModel.ObservableCollection<string>
    {
        public AbnormalMoves()
        {
            Add("ON");
            Add("OFF");
        }
    }
}
