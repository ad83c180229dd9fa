using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CLog.Example
{
  /// <summary>
  /// The library's example: a window whose text box shows what CLog logs.
  /// </summary>
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      TextBox box = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
      Form form = new Form { Text = "CLog example", Width = 600, Height = 300 };
      form.Controls.Add(box);
      CLog.Instance.Init(box, "example");

      // Log from a background task once the window is shown, so the lines reach the box through
      // BeginInvoke.
      form.Shown += (sender, e) => Task.Run(() =>
      {
        foreach ( string arg in args )
        {
          CLog.Instance.Log(arg);
          CLog.Instance.WriteData(arg);
        }
        try
        {
          throw new InvalidOperationException("example error");
        }
        catch ( Exception err )
        {
          CLog.Instance.Log("example", err);
        }
      });
      Application.Run(form);
    }
  }
}
