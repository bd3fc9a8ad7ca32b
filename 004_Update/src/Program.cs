using System;
using System.Windows.Forms;

namespace Update
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Update());
        }
    }
}
