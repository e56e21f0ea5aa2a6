using System;
using System.Windows.Forms;

partial class MainClass
{
    /// <summary>
    /// Shows an exception that nothing caught to the user.
    /// </summary>
    private static void HandleException(object sender, UnhandledExceptionEventArgs e)
    {
        MessageBox.Show(e.ExceptionObject.ToString());
    }
}
