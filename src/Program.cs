using System.Windows.Forms;

namespace Password_Reset
{
    static class Program
    {
        static void Main() => Application.Run(new Main());
    }
}
