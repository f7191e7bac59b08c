using IxroRia;

namespace WelvaLio
{
    // PLACEHOLDER - being written by the challenge-mode developer
    public class PJMPDialog : PJBaseDialog
    {
        public PJMPDialog(string playerName, JCMultiPlayer mpData)
        {
        }
    }
}
