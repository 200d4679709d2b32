/*
 * Pairs a switch position with a fuel value, both passed to the constructor and kept as public
 * fields.
 */
using System.Windows.Forms;

namespace NorriZo
{
    public class CurveSetTag
    {
        public int SwitchPosition;
        public int Fuel;

        public CurveSetTag(int switchPos, int fuel)
        {
            this.SwitchPosition = switchPos;
            this.Fuel = fuel;
        }
    }
}
