using System.Windows.Forms;

namespace Password_Reset
{
    static class Program
    {
        [System.STAThread]
        static void Main() => Application.Run(new Main());
    }
}
